/*
 * Checks the System Details page. After Refresh, its private Source table holds name and value
 * rows, with the system parts first and then one row per drive. A second Refresh must keep the
 * same number of rows.
 */
using System.Data;
using System.Linq;
using CysaVex._0;
using Xunit;

namespace FlashMonitor.Tests
{
    public class SystemDetailsTests
    {
        [Fact]
        public void SystemInfo_ShowsTheDescribedSystemAndDrives()
        {
            Machine.Use();
            SystemInfo systemInfo = new SystemInfo(Machine.Page(), new SystemDetails(), Machine.Rules());
            systemInfo.Refresh();
            DataTable rows = Machine.Field<DataTable>(systemInfo, "Source");
            // Values are trimmed before comparing; drive rows after the first carry an empty name
            // and so read as =value.
            string[] items = rows.Rows.Cast<DataRow>().Select(r => r[0] + "=" + r[1].ToString().Trim()).ToArray();
            Assert.Equal(new[]
            {
                "Motherboard=Pelvanex Labs PLX-B660M Pro",
                "BIOS=American Megatrends Inc. 2.10.1208",
                "Processor=Intel(R) Core(TM) i5-12400 CPU @ 2.50GHz",
                "OS=Microsoft Windows 10 Pro",
                "Physical memory=16.00 GB",
                "SATA Driver=Standard SATA AHCI Controller",
                "SSD=Pelvanex PX500 M512",
                "=Pelvanex PN700 T1024",
                "=Pelvanex PX300 M128",
                "=ACME Portable SSD 240G",
            }, items.Take(10));
            // A second refresh lists the drives once, not twice.
            systemInfo.Refresh();
            Assert.Equal(items.Length, rows.Rows.Count);
        }
    }
}
