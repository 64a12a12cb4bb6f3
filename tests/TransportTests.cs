/*
 * Reads drives that sit behind a storage controller or a bridge, and checks that each one reports
 * its own identity and readings through the same ATACommand fields.
 */
using System.Linq;
using CysaVex._0;
using Xunit;

namespace FlashMonitor.Tests
{
    public class TransportTests
    {
        /// <summary>
        /// Returns nine fields in a fixed order: model, interface, standard, transfer mode,
        /// temperature, health, power-on hours, power cycles and erase count. The serial is checked
        /// first, after trimming.
        /// </summary>
        static string[] Read(string serial)
        {
            ATACommand disk = Machine.DiskInfoOn(serial).SelectDisk;
            Assert.Equal(serial, disk.SN.Trim());
            return new[] { disk.Model.Trim(), disk.Interface, disk.Standard, disk.TransferMode, disk.C_Temperature, disk.Health, disk.PowerHours, disk.PowerCycle, disk.Erase };
        }

        [Fact]
        public void IntelRst_ListsEachRaidMemberAsItsOwnDrive()
        {
            Machine.Use();
            // Both members share a model yet report their own readings, so each is listed as a
            // separate drive.
            Assert.Equal(new[] { "Pelvanex PX500 M256", "Serial ATA", "ACS-3", "SATA Gen3 (6.0 Gb/s)", "36", "90.00", "700", "88", "300" }, Read("PLX5R0000005"));
            Assert.Equal(new[] { "Pelvanex PX500 M256", "Serial ATA", "ACS-3", "SATA Gen3 (6.0 Gb/s)", "37", "80.00", "710", "89", "600" }, Read("PLX5R0000006"));
        }

        [Fact]
        public void IntelRst_ReadsAnNvmeDriveBehindItAsNvme()
        {
            Machine.Use();
            Assert.Equal(new[] { "Pelvanex PN500 T512", "NVM Expres", "NVM Express 1.4", "PCIe 4.0 x4 | PCIe 4.0 x4", "44", "88", "4000", "150", "180" }, Read("PLX5N0000007"));
        }

        [Fact]
        public void JMicronBridge_ReadsTheNvmeDriveBehindIt()
        {
            Machine.Use();
            Assert.Equal(new[] { "Pelvanex PN300 T256", "NVM Expres", "NVM Express 1.3", "---- | ----", "33", "95", "500", "60", "75" }, Read("PLX3N0000008"));
        }
    }
}
