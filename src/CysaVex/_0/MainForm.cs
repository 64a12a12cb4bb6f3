using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CysaVex._0
{
    /// <summary>
    /// The main window: the five views on the pages of a TabControl. SMART, Health and Tools show
    /// the drive chosen in Disk Information; a timer refreshes once a minute and sends the alerts.
    /// The alerts have a Tools of their own, never shown, that reads the settings saved for the
    /// chosen drive at each tick, so what is being typed on the Tools page is left alone.
    /// </summary>
    class MainForm : Form
    {
        public DiskInfo diskInfo;
        public SMART smart;
        public Health health;
        public Tools tools;
        public SystemInfo systemInfo;
        Tools alerts = new Tools(new Panel());
        public TabControl Tabs = new TabControl();
        Timer RefreshTimer = new Timer();

        public MainForm()
        {
            Text = "Pelvanex FlashMonitor v3.0";
            ClientSize = new Size(781, 475);
            Tabs.Dock = DockStyle.Fill;
            Controls.Add(Tabs);

            Pelvanex rules = Pelvanex.Load(Path.Combine(Application.StartupPath, "Pelvanex.xml"));
            diskInfo = new DiskInfo(AddPage("Disk Information"), rules);
            smart = new SMART(AddPage("S.M.A.R.T."), rules);
            health = new Health(AddPage("Health"));
            tools = new Tools(AddPage("Tools"));
            systemInfo = new SystemInfo(AddPage("System Details"), new SystemDetails(), rules);

            diskInfo.Refresh();
            systemInfo.Refresh();
            smart.Refresh(diskInfo.SelectDisk);
            RefreshHealth();
            tools.Refresh(diskInfo.SelectDisk);
            Tabs.SelectedIndexChanged += new EventHandler(Tabs_SelectedIndexChanged);

            RefreshTimer.Interval = 60 * 1000;
            RefreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            RefreshTimer.Start();
        }

        /// <summary>
        /// A page of the size the views lay themselves out for.
        /// </summary>
        Panel AddPage(string strTitle)
        {
            TabPage page = new TabPage(strTitle);
            Tabs.TabPages.Add(page);
            page.Size = new Size(773, 445);
            page.BackColor = Color.White;
            return page;
        }

        /// <summary>
        /// Health, then the lifespan from the erase count per day since recording started: the
        /// drive's Erase less the recorded one over the whole days since, 0 while none has passed.
        /// </summary>
        void RefreshHealth()
        {
            health.Refresh(diskInfo.SelectDisk);
            int iErase = 0;
            long lDays = new TimeSpan(DateTime.Now.Ticks - health.DateTicks).Days;
            int iNow, iRecorded;
            if (health.DateTicks != 0 && lDays > 0 && int.TryParse(diskInfo.SelectDisk.Erase, out iNow) && int.TryParse(health.gErase, out iRecorded))
            {
                iErase = (int)((iNow - iRecorded) / lDays);
            }
            health.ShowLife(iErase);
        }

        void RefreshShown()
        {
            if (Tabs.SelectedIndex == 1)
                smart.Refresh(diskInfo.SelectDisk);
            else if (Tabs.SelectedIndex == 2)
                RefreshHealth();
            else if (Tabs.SelectedIndex == 3)
                tools.Refresh(diskInfo.SelectDisk);
            else if (Tabs.SelectedIndex == 4)
                systemInfo.Refresh();
        }

        void Tabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshShown();
        }

        internal void RefreshTimer_Tick(object sender, EventArgs e)
        {
            diskInfo.Refresh();
            RefreshHealth();
            if (Tabs.SelectedIndex != 2 && Tabs.SelectedIndex != 3)
                RefreshShown();
            alerts.Refresh(diskInfo.SelectDisk);
            if (diskInfo.SelectDisk.IsPelvanexDisk)
            {
                string msg = alerts.CheckValue(diskInfo.SelectDisk, diskInfo.CB_PartitionList, health.Value_Year.Text, health.Value_Day.Text);
                if (msg != "")
                {
                    alerts.SendEmail(false, msg);
                }
            }
        }
    }
}
