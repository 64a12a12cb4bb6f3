/*
 * These tests check the Disk Information, S.M.A.R.T. and Health views against a sample machine
 * file. Each test first calls Machine.Use, which writes a fresh copy of that file to a temporary
 * path, edited by any "SECTION.Key=value" changes, and points FLASHMONITOR_MACHINE at it.
 * DiskInfoOn builds a DiskInfo on a shown page, refreshes it and steps through the disk list until
 * the drive with the wanted serial is selected. Assertions read the views' private labels and grid
 * tables by reflection, so the tests depend on those field names. Tests in this assembly run one
 * at a time because they share the environment variable and Machine.Path.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CysaVex._0;
using Xunit;

namespace FlashMonitor.Tests
{
    public class DriveTests
    {
        /// <summary>
        /// Gathers what the view displays in a fixed order: the nine value labels, then the texts
        /// of the feature label array. Empty feature labels are skipped, so each expected array
        /// lists only the features that drive reports.
        /// </summary>
        static string[] Shown(DiskInfo diskInfo)
        {
            string[] names = { "Value_ModelName", "Value_SN", "Value_FW", "Value_LBA", "Value_TransferMode", "Value_Interface", "Value_Standard", "Value_Celsius", "Value_Fahrenheit" };
            // Trimming drops leading and trailing spaces, so expected values are written without
            // them.
            return names.Select(n => Machine.Text(diskInfo, n).Trim())
                .Concat(Machine.Field<Label[]>(diskInfo, "LB_FeatureA").Select(l => l.Text).Where(t => t != "")).ToArray();
        }

        [Fact]
        public void DiskInformation_ShowsEachDrivesIdentityAndItsPartition()
        {
            // With no changes, the temporary copy matches the sample file as it is.
            Machine.Use();
            Assert.Equal(new[] { "Pelvanex PX500 M512", "PLX5A0000001", "P0602A1", "512110190592", "SATA Gen3 (6.0 Gb/s)", "Serial ATA", "ACS-3", "41", "105.8",
                "Host Initiated Power Management (HIPM)", "Native Command Queuing (NCQ)", "Initiating Power Management (DIPM)", "Read Look-Ahead", "Write Cache",
                "ATA Security", "S.M.A.R.T.", "48-bit Address", "Security Erase", "TRIM" }, Shown(Machine.DiskInfoOn("PLX5A0000001")));
            Assert.Equal(new[] { "Pelvanex PN700 T1024", "PLX7N0000002", "N1.0.4", "1024209543168", "PCIe 3.0 x4 | PCIe 3.0 x4", "NVM Expres", "NVM Express 1.3", "38", "100.4",
                "S.M.A.R.T." }, Shown(Machine.DiskInfoOn("PLX7N0000002")));
            Assert.Equal(new[] { "Pelvanex PX300 M128", "PLX3A0000003", "SBFM61.3", "128035676160", "SATA Gen3 (6.0 Gb/s)", "Serial ATA", "ACS-2", "35", "95",
                "Host Initiated Power Management (HIPM)", "Native Command Queuing (NCQ)", "Initiating Power Management (DIPM)", "Write Cache",
                "ATA Security", "S.M.A.R.T.", "48-bit Address", "Security Erase", "TRIM" }, Shown(Machine.DiskInfoOn("PLX3A0000003")));
            // The fourth drive is kept in a variable so its partition can be checked below.
            DiskInfo usb = Machine.DiskInfoOn("ACM000000004");
            Assert.Equal(new[] { "ACME Portable SSD 240G", "ACM000000004", "AC10", "240057409536", "SATA Gen2 (3.0 Gb/s)", "Serial ATA", "ACS-2", "30", "86",
                "Native Command Queuing (NCQ)", "S.M.A.R.T.", "48-bit Address" }, Shown(usb));

            // F: is /usr of this machine: its live figures.
            Assert.Equal("F:", usb.CB_PartitionList.Text);
            // Finds the mount holding /usr by taking the longest drive name that is a prefix of
            // "/usr/". The trailing slash keeps a name like "/usrx" from matching. With "/" and
            // "/usr" both mounted, both match and "/usr" wins because it is longer.
            DriveInfo usr = DriveInfo.GetDrives().Where(d => "/usr/".StartsWith(d.Name.TrimEnd('/') + "/")).OrderBy(d => d.Name.Length).Last();
            // The expected text is the size in bytes divided by 1024 three times as a float,
            // formatted "F". For example, exactly 512 GiB gives "512.00".
            Assert.Equal(((float)usr.TotalSize / 1024 / 1024 / 1024).ToString("F"), Machine.Text(usb, "Value_Total"));

            // The drive shown is removed: the first drive left is shown, with its partition.
            DiskInfo removed = Machine.DiskInfoOn("PLX7N0000002");
            // Renames the drive's section header in the temporary copy, so the next Refresh no
            // longer finds that drive. The sample file itself is left unchanged.
            File.WriteAllText(Machine.Path, File.ReadAllText(Machine.Path).Replace("[PHYSICALDRIVE1]", "[REMOVED]"));
            removed.Refresh();
            Assert.Equal("PLX5A0000001", removed.SelectDisk.SN.Trim());
            Assert.Equal(Shown(Machine.DiskInfoOn("PLX5A0000001")), Shown(removed));
            // Only the remaining drive's C: partition is listed, so the removed drive's partitions
            // are not carried over.
            Assert.Equal(new object[] { "C:" }, removed.CB_PartitionList.Items.Cast<object>());
            Assert.Equal("C:", removed.CB_PartitionList.Text);
        }

        [Fact]
        public void SMART_ShowsAttributesOfPelvanexDrivesAndTheNoticeForOthers()
        {
            Machine.Use();
            SMART smart = new SMART(Machine.Page(), Machine.Rules());
            // Joins a S.M.A.R.T. row's cells with spaces, picking the row whose first cell is the
            // given ID.
            Func<string, string> row = id => string.Join(" ", ((DataTable)Machine.Field<DataGridView>(smart, "DGV_SMART").DataSource).Rows.Cast<DataRow>()
                .First(r => (string)r[0] == id).ItemArray);

            smart.Refresh(Machine.DiskInfoOn("PLX5A0000001").SelectDisk);
            // The last two cells give the raw value in hex: 0x5F0 is 1520.
            Assert.Equal("09 Power On Hours 0 1520 100 OK 00001520 000005F0", row("09"));
            Assert.Equal("01 Raw Read Error Rate 50 0 100 OK 00000000 00000000", row("01"));
            DataRow[] identify = ((DataTable)Machine.Field<DataGridView>(smart, "DGV_Identify").DataSource).Rows.Cast<DataRow>().ToArray();
            Assert.Equal("Word 0: General configuration 0x0040", string.Join(" ", identify[0].ItemArray));
            // Both words of the 28-bit sector count, the lower first: 0x0FFFFFFF for a larger drive.
            Assert.Equal("0xFFFF0FFF", identify.First(r => ((string)r[0]).StartsWith("Word (60:61)"))[1]);

            smart.Refresh(Machine.DiskInfoOn("PLX7N0000002").SelectDisk);
            Assert.Equal("05 Percentage Used N/A 3 N/A N/A 00000003 00000003", row("05"));
            // Here too the hex raw value matches the hours: 0x708 is 1800.
            Assert.Equal("0C Power On Hours N/A 1800 N/A N/A 00001800 00000000000000000000000000000708", row("0C"));
            // The notice panel stays hidden for drives the rules match and appears for the other
            // drive below.
            Assert.False(Machine.Field<Panel>(smart, "NotCervozdisk").Visible);

            smart.Refresh(Machine.DiskInfoOn("ACM000000004").SelectDisk);
            Assert.True(Machine.Field<Panel>(smart, "NotCervozdisk").Visible);

            // Rules without an entry for the NVMe controller: no attributes, the identify table all the same.
            Pelvanex rules = Machine.Rules();
            // Rules() loads the file anew on every call, so removing the NVMe controller entries
            // here affects only this SMART instance.
            rules.Controllers.RemoveAll(c => c.Value == "NVMe");
            SMART unmatched = new SMART(Machine.Page(), rules);
            unmatched.Refresh(Machine.DiskInfoOn("PLX7N0000002").SelectDisk);
            Assert.Empty(((DataTable)Machine.Field<DataGridView>(unmatched, "DGV_SMART").DataSource).Rows);
            // Row 2 of the identify table carries the serial, which shows the table is filled
            // without a matching controller rule.
            Assert.Equal("PLX7N0000002", ((DataTable)Machine.Field<DataGridView>(unmatched, "DGV_Identify").DataSource).Rows[2][1].ToString().Trim());
        }

        [Fact]
        public void Health_ShowsTheReadingsOfPelvanexDrives()
        {
            Machine.Use();
            Health health = new Health(Machine.Page());
            string[] names = { "Value_Health", "Value_PowerOnHours", "Value_PowerCycleCount", "Value_EraseCount" };
            health.Refresh(Machine.DiskInfoOn("PLX5A0000001").SelectDisk);
            Assert.Equal(new[] { "95.00", "1520", "412", "150" }, names.Select(n => Machine.Text(health, n)));
            health.Refresh(Machine.DiskInfoOn("PLX7N0000002").SelectDisk);
            // "---" marks an erase count the NVMe drive does not provide.
            Assert.Equal(new[] { "97", "1800", "233", "---" }, names.Select(n => Machine.Text(health, n)));
        }

        [Fact]
        public void Temperature_ShowsDashesForADriveWithoutTheAttribute()
        {
            // An empty value removes the Temperature key from that drive's section.
            Machine.Use("PHYSICALDRIVE0.Temperature=");
            DiskInfo diskInfo = Machine.DiskInfoOn("PLX5A0000001");
            Assert.Equal("--", Machine.Text(diskInfo, "Value_Celsius"));
            Assert.Equal("--.-", Machine.Text(diskInfo, "Value_Fahrenheit"));
        }

        [Fact]
        public void Health_ComesFromTheAverageEraseCountAndTheRatingOfTheNand()
        {
            // TLC rates 1500 cycles: 150 erases leave 90 %; MLC worn past its 3000 shows 0.
            Machine.Use("PHYSICALDRIVE0.IdentifyModel=Pelvanex PX500 T512",
                "PHYSICALDRIVE2.Attributes=09:100:100:10:0 0C:100:100:5:0 AD:100:100:3600:0");
            Assert.Equal("90.00", Machine.DiskInfoOn("PLX5A0000001").SelectDisk.Health);
            ATACommand worn = Machine.DiskInfoOn("PLX3A0000003").SelectDisk;
            Assert.Equal("0", worn.Health);
            // Erase returns the attribute's raw count, 3600, even though Health has fallen to
            // zero.
            Assert.Equal("3600", worn.Erase);
        }

        [Fact]
        public void NVMe_StandardAndPcieLinkShowCurrentThenMaximum()
        {
            // The version override appears after "NVM Express", and the link overrides change the
            // current width and the maximum speed independently.
            Machine.Use("PHYSICALDRIVE1.Version=1.4.2", "NVME.LinkWidth=2", "NVME.MaxLinkSpeed=4");
            ATACommand nvme = Machine.DiskInfoOn("PLX7N0000002").SelectDisk;
            Assert.Equal("NVM Express 1.4.2", nvme.Standard);
            Assert.Equal("PCIe 3.0 x2 | PCIe 4.0 x4", nvme.TransferMode);

            // A link property the controller lacks shows dashes, not the one read before it.
            Machine.Use("NVME.MaxLinkSpeed=");
            Assert.Equal("PCIe 3.0 x4 | ----", Machine.DiskInfoOn("PLX7N0000002").SelectDisk.TransferMode);
        }
    }
}
