/*
 * Covers the files the monitor writes: CSV exports of the SMART and Identify tables, the per-drive
 * health recording, the lifespan figures computed from that recording, and the per-drive alert
 * settings. The health recording is kept as a _Health.csv log plus a _Health.ini state file. Files
 * sit in the data folder beside the executable and are named from the drive's model and serial, so
 * each test first deletes what earlier runs left. Save dialogs are answered ahead of each button
 * click through Machine.AnswerSaveDialogs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CysaVex._0;
using Xunit;

namespace FlashMonitor.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Builds data/&lt;Model&gt;_&lt;SN&gt;&lt;end&gt;, deletes any copy from an earlier run so
        /// the test starts without a record, and returns the path for the asserts.
        /// </summary>
        static string Record(ATACommand disk, string end)
        {
            string path = Path.Combine(Application.StartupPath, "data", disk.Model + "_" + disk.SN + end);
            File.Delete(path);
            return path;
        }

        [Fact]
        public void Export_WritesTheSmartAndIdentifyTablesAsCsvWithoutExcel()
        {
            Machine.Use();
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            SMART smart = new SMART(Machine.Page(), Machine.Rules());
            smart.Refresh(Machine.DiskInfoOn("PLX5A0000001").SelectDisk);

            // Two answers are queued for each click, an .xls path and then a .csv path, and only
            // the CSV is read back.
            Machine.AnswerSaveDialogs(Path.Combine(folder, "SMART.xls"), Path.Combine(folder, "SMART.csv"));
            Machine.Click(smart, "PB_SMART_Click");
            Machine.AnswerSaveDialogs(Path.Combine(folder, "Identify.xls"), Path.Combine(folder, "Identify.csv"));
            Machine.Click(smart, "PB_Identify_Click");

            string[] table = File.ReadAllLines(Path.Combine(folder, "SMART.csv"));
            Assert.Equal("ID,Attribute name,Threshold,Value,Worst,Status,Raw Data,Raw Hex", table[0]);
            // Raw Hex holds the same raw value as Raw Data, written in hexadecimal: 1520 is 0x5F0.
            Assert.Contains("09,Power On Hours,0,1520,100,OK,00001520,000005F0", table);
            string[] identify = File.ReadAllLines(Path.Combine(folder, "Identify.csv"));
            Assert.Equal(new[] { "Item,Description", "Word 0: General configuration,0x0040" }, identify.Take(2));
        }

        [Fact]
        public void Recording_WritesReadingsResumesAtTheNextStartAndExports()
        {
            Machine.Use();
            ATACommand disk = Machine.DiskInfoOn("PLX5A0000001").SelectDisk;
            string csv = Record(disk, "_Health.csv"), ini = Record(disk, "_Health.ini");
            // The feature list is copied before recording starts so it can be compared after the
            // checkbox triggers a reading.
            string[] features = disk.Features.ToArray();
            Health health = new Health(Machine.Page());
            health.Refresh(disk);
            // Checking the box starts recording at once, because the CSV and INI are read right
            // after this line.
            health.CK_HMDB.Checked = true;
            // The reading re-reads the drive, which lists its features once, as before.
            Assert.Equal(features, disk.Features);

            string[] lines = File.ReadAllLines(csv);
            Assert.Equal("year,month,day,time,health,erase", lines[0]);
            Assert.EndsWith(",95.00,150", lines[1]);
            // The Today line holds the start time in ticks and changes with every run, so it is
            // filtered out; what remains is the on flag 1 and the erase count.
            Assert.Equal(new[] { "1", "Erase= 150" }, File.ReadAllLines(ini).Where(l => !l.StartsWith("Today= ")));

            Health next = new Health(Machine.Page());
            // A new Health page reads the INI on Refresh, restores the checked state and appends a
            // second reading, giving the header plus two rows.
            next.Refresh(disk);
            Assert.True(next.CK_HMDB.Checked);
            Assert.Equal(3, File.ReadAllLines(csv).Length);

            string export = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            Machine.AnswerSaveDialogs(export);
            Machine.Click(next, "PB_HMDB_Click");
            // The export keeps the chosen name but writes CSV beside it, so the .xls answer yields
            // a .csv file identical to the log.
            Assert.Equal(File.ReadAllLines(csv), File.ReadAllLines(Path.ChangeExtension(export, ".csv")));

            // Another disk, whose recording is off, shows the box cleared and records nothing.
            ATACommand other = Machine.DiskInfoOn("PLX3A0000003").SelectDisk;
            string otherCsv = Record(other, "_Health.csv");
            // An INI whose first line is 0 marks recording as off for that drive.
            File.WriteAllLines(Record(other, "_Health.ini"), new[] { "0" });
            next.Refresh(other);
            Assert.False(next.CK_HMDB.Checked);
            Assert.False(File.Exists(otherCsv));
        }

        [Fact]
        public void Lifespan_IsTheEraseCountPerDaySinceRecordingStarted()
        {
            Machine.Use();
            using (MainForm main = new MainForm())
            {
                main.Show();
                ATACommand disk = main.diskInfo.SelectDisk;
                string ini = Record(disk, "_Health.ini");
                Record(disk, "_Health.csv");
                // Tab index 2 is the Health page, and with no record yet the yearly figure shows
                // dashes.
                main.Tabs.SelectedIndex = 2;
                Assert.Equal("----", main.health.Value_Year.Text);

                // Recording started ten days ago at 100 erases; the drive is at 150 now: 5 a day.
                main.health.CK_HMDB.Checked = true;
                File.WriteAllLines(ini, new[] { "1", "Today= " + DateTime.Now.AddDays(-10).Ticks, "Erase= 100" });
                // Switching away and back makes the Health page read the rewritten INI.
                main.Tabs.SelectedIndex = 0;
                main.Tabs.SelectedIndex = 2;
                Assert.Equal(new[] { "1", "235" }, new[] { main.health.Value_Year.Text, main.health.Value_Day.Text });
            }
        }

        [Fact]
        public void AlertSettings_AreSavedPerDriveAndReadBack()
        {
            Machine.Use();
            ATACommand disk = Machine.DiskInfoOn("PLX5A0000001").SelectDisk;
            // Alert settings use their own INI in the data folder, keyed by model and serial like
            // the health record.
            string settings = Path.Combine(Application.StartupPath, "data", "Pelvanex_" + disk.Model + "_" + disk.SN + ".ini");
            File.Delete(settings);
            Tools tools = new Tools(Machine.Page());
            tools.Refresh(disk);
            // The fields stay read-only until Edit is clicked, and Save locks them again, as the
            // Enabled check after it shows.
            Machine.Click(tools, "PB_Edit_Click");
            tools.Enable_Alert.Checked = true;
            tools.Value_TempAbove.Text = "158";
            // The unit button switches the limit to Fahrenheit, which the reload shows as
            // bUseTempC being false.
            Machine.Click(tools, "PB_TempF_Click");
            // The password box is private, so it is reached through Machine.Field.
            Machine.Field<TextBox>(tools, "Value_Password").Text = "mail pass 7";
            Machine.Click(tools, "PB_Save_Click");
            Assert.False(tools.Value_TempAbove.Enabled);

            Tools next = new Tools(Machine.Page());
            next.Refresh(disk);
            Assert.True(next.Enable_Alert.Checked);
            Assert.Equal("158", next.Value_TempAbove.Text);
            Assert.False(next.bUseTempC);

            // The password is saved protected, and a file saved with it as typed still reads.
            Assert.Equal("mail pass 7", Machine.Text(next, "Value_Password"));
            Assert.DoesNotContain("mail pass 7", File.ReadAllText(settings));
            File.WriteAllLines(settings, new[] { "Password= typed pass" });
            next.Refresh(disk);
            Assert.Equal("typed pass", Machine.Text(next, "Value_Password"));
        }
    }
}
