/*
 * Drives MainForm as a whole. The first test checks the title, the five tabs, the drive list, and
 * that the Health tab follows the drive chosen on the Disk Information tab. The second test saves
 * alert settings for two drives, points them at a local SmtpListener and fires the refresh timer
 * by hand. The mail must reflect only the drive selected at tick time, and unsaved edits on the
 * Tools tab must survive a tick.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CysaVex._0;
using Xunit;

namespace FlashMonitor.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheFiveViewsAndTheDriveChosenInDiskInformation()
        {
            Machine.Use();
            using (MainForm main = new MainForm())
            {
                main.Show();
                Assert.Equal("Pelvanex FlashMonitor v3.0", main.Text);
                Assert.Equal(new[] { "Disk Information", "S.M.A.R.T.", "Health", "Tools", "System Details" }, main.Tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                // The disk list is a private combo box, and after Use it lists eight drives.
                Assert.Equal(8, Machine.Field<ComboBox>(main.diskInfo, "CB_DiskList").Items.Count);
                Assert.Equal("95.00", Machine.Text(main.health, "Value_Health"));

                Machine.Field<ComboBox>(main.diskInfo, "CB_DiskList").SelectedIndex = 1;
                // The Health tab is shown after the new selection and must show the second drive's
                // value.
                main.Tabs.SelectedIndex = 2;
                Assert.Equal("97", Machine.Text(main.health, "Value_Health"));
            }
        }

        [Fact]
        public void Alert_MailsByTheLimitsOfTheDriveChosenAndLeavesUnsavedSettingsAlone()
        {
            Machine.Use();
            using (SmtpListener smtp = new SmtpListener())
            using (MainForm main = new MainForm())
            {
                main.Show();
                ComboBox disks = Machine.Field<ComboBox>(main.diskInfo, "CB_DiskList");
                string first = SaveSettings(main.diskInfo.SelectDisk, smtp.Port, "TempAbove= 30");
                disks.SelectedIndex = 1;
                string second = SaveSettings(main.diskInfo.SelectDisk, smtp.Port, "TempUnder= 99");
                disks.SelectedIndex = 0;
                // The Tools tab is visited while the first drive is selected, then the second
                // drive is chosen, so the tick must use the second drive's limits rather than the
                // ones shown earlier.
                main.Tabs.SelectedIndex = 3;
                main.Tabs.SelectedIndex = 0;
                disks.SelectedIndex = 1;
                main.RefreshTimer_Tick(null, EventArgs.Empty);

                Assert.True(smtp.Received.WaitOne(20000));
                string mail = smtp.Data.ToString();
                Assert.Contains("Subject: Pelvanex FlashMonitor v3.0 Alert", mail);
                // SmtpListener joins lines with \n, so the first blank line ends the headers; a
                // base64 body is decoded before the checks.
                string body = mail.Substring(mail.IndexOf("\n\n") + 2).Trim();
                if (mail.Contains("Content-Transfer-Encoding: base64"))
                    body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
                Assert.Contains("DUT's temperature is under 99", body);
                Assert.DoesNotContain("above", body);

                // With the listener stopped, the next tick can deliver no mail, and the unsaved 45
                // typed after Edit must still be in the box afterwards.
                smtp.Dispose();
                main.Tabs.SelectedIndex = 3;
                Machine.Click(main.tools, "PB_Edit_Click");
                main.tools.Value_TempAbove.Text = "45";
                main.RefreshTimer_Tick(null, EventArgs.Empty);
                File.Delete(first);
                File.Delete(second);
                Assert.Equal("45", main.tools.Value_TempAbove.Text);

                // A limit that is no number is passed over; the others still alert.
                main.tools.Value_TempAbove.Text = "4O";
                Assert.Contains("DUT's temperature is under 99", main.tools.CheckValue(main.diskInfo.SelectDisk, main.diskInfo.CB_PartitionList, "----", "---"));
            }
        }

        /// <summary>
        /// Writes an alert INI for the drive with Celsius units, one limit line and an SMTP server
        /// on the listener's loopback port without SMTPS, and returns the path so the test can
        /// delete it.
        /// </summary>
        static string SaveSettings(ATACommand disk, int port, string limit)
        {
            string settings = Path.Combine(Application.StartupPath, "data", "Pelvanex_" + disk.Model + "_" + disk.SN + ".ini");
            File.WriteAllLines(settings, new[]
            {
                "Alert= 1", "bUseTmpC= 1", limit, "From= monitor@example.com", "To= admin@example.com",
                "Host= 127.0.0.1", "Port= " + port, "SMTPS= 0"
            });
            return settings;
        }
    }
}
