using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CysaVex._0;

namespace FlashMonitor.Tests
{
    /// <summary>
    /// A fresh copy of the sample machine for each test (the stand-ins read it through
    /// FLASHMONITOR_MACHINE), the shipped rules, and the views' private controls.
    /// </summary>
    static class Machine
    {
        public static string Path;

        public static void Use(params string[] changes)
        {
            string text = File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.ini"));
            // Each change is "SECTION.Key=value"; an empty value removes the key.
            foreach (string change in changes)
            {
                Match m = Regex.Match(change, @"^([^.]+)\.([^=]+)=(.*)$");
                string section = @"(\[" + Regex.Escape(m.Groups[1].Value) + @"\][^\[]*?)";
                Regex key = new Regex(section + "^" + Regex.Escape(m.Groups[2].Value) + "=[^\n]*\n", RegexOptions.Multiline);
                string line = m.Groups[3].Value == "" ? "" : m.Groups[2].Value + "=" + m.Groups[3].Value + "\n";
                text = key.IsMatch(text) ? key.Replace(text, "$1" + line, 1) : text.Replace("[" + m.Groups[1].Value + "]\n", "[" + m.Groups[1].Value + "]\n" + line);
            }
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flashmonitor-" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(Path, text);
            Environment.SetEnvironmentVariable("FLASHMONITOR_MACHINE", Path);
        }

        public static Pelvanex Rules()
        {
            return Pelvanex.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pelvanex.xml"));
        }

        /// <summary>
        /// A shown page of the size the views lay themselves out for.
        /// </summary>
        public static Panel Page()
        {
            Form form = new Form();
            form.ClientSize = new Size(773, 445);
            Panel page = new Panel();
            page.Size = form.ClientSize;
            form.Controls.Add(page);
            form.Show();
            return page;
        }

        public static T Field<T>(object view, string name)
        {
            return (T)view.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(view);
        }

        public static string Text(object view, string name)
        {
            return Field<Control>(view, name).Text;
        }

        /// <summary>
        /// Calls a view's private event handler, as a click on its control does.
        /// </summary>
        public static void Click(object view, string handler)
        {
            view.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Answers the next save dialogs with these paths, in order, as a user types and saves.
        /// </summary>
        public static void AnswerSaveDialogs(params string[] paths)
        {
            Queue<string> answers = new Queue<string>(paths);
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "DialogForm").ToArray())
                {
                    dialog.Controls.OfType<ComboBox>().Last(c => c.Text != "" && c.GetType() == typeof(ComboBox)).Text = answers.Dequeue();
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                    if (answers.Count == 0)
                        timer.Stop();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Disk Information over the machine, with the drive of the given serial chosen.
        /// </summary>
        public static DiskInfo DiskInfoOn(string serial)
        {
            DiskInfo diskInfo = new DiskInfo(Page(), Rules());
            diskInfo.Refresh();
            ComboBox list = Field<ComboBox>(diskInfo, "CB_DiskList");
            for (int i = 0; i < list.Items.Count && diskInfo.SelectDisk.SN.Trim() != serial; i++)
            {
                list.SelectedIndex = i;
            }
            return diskInfo;
        }
    }
}
