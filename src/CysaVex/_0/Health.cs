/*
 * Disk readings arrive through Refresh, which points the CSV and ini paths at the given disk,
 * fills the labels and health bar, then loads the ini and redraws the chart. Refresh and the
 * drawing methods work on controls the constructor creates, so the constructor runs first. The
 * recording check box ties the ini and the CSV together: checking it rewrites the ini and appends
 * a reading, and DrawHMDB reads the CSV only while the box is checked. ReadHealthData and GetData
 * fold CSV rows into a window of at most MaxPoint points, grouped by the day, month or year picked
 * in the combo box, and DrawHMDB plots that window. The file icon exports the CSV to an Excel
 * workbook, falling back to a plain CSV copy when that fails, and ShowLife turns an erase count
 * into the years and days labels.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

using Excel = Microsoft.Office.Interop.Excel;


namespace CysaVex._0
{
    /// <summary>
    /// Builds the health panel inside the host panel, shows one disk's readings through Refresh,
    /// and keeps a per-disk CSV of health readings and an ini of recording settings.
    /// </summary>
    class Health
    {
        /// <summary>
        /// Both paths stay empty until Refresh gets a disk that passes its disk check, and are
        /// emptied again for one that fails it. The CSV and ini reads and writes in this class all
        /// use them, so Refresh must have set them first.
        /// </summary>
        string strHealthCSVPath = "";
        string strHealthIniPath = "";
        /// <summary>
        /// Erase value taken with the last reading recorded by RW_Health_Value(true), or read back
        /// from the ini's Erase line. It is emptied at the start of each ini read and for a disk
        /// that fails the disk check.
        /// </summary>
        public string gErase = "";

        /// <summary>
        /// Chart window of up to MaxPoint health values with their two-part grouping keys. Indices
        /// 0 to DataCount - 1 are in use, oldest first.
        /// </summary>
        string[] strHealthPoint=new string[MaxPoint];
        /// <summary>
        /// Columns 0 and 1 hold the two CSV fields a point is grouped by: month and day in Day
        /// mode, year and month in Month mode, and the year in both columns in Year mode.
        /// </summary>
        string[,] strDate=new string[MaxPoint,2];

        /// <summary>
        /// Being static, it is already 7 when the instance initializers above size both arrays.
        /// Those arrays are sized once per instance, and DrawHMDB's spacing and GetData's window
        /// both rely on them matching this value.
        /// </summary>
        static int MaxPoint=7;
        PictureBox Bar;
        Label Value_Health; public Label Value_Year, Value_Day; Label Value_PowerCycleCount, Value_EraseCount, Value_PowerOnHours;
        Panel NotCervozdisk;
        ComboBox CB_HMDB; public CheckBox  CK_HMDB;
        PictureBox PB_HMDB, PB_Health;
        ATACommand SelectDisk;
        /// <summary>
        /// DateTime ticks of the moment recording was last switched on, as written to and read from
        /// the ini's Today line. It is 0 when the ini has no such line and for a disk that fails
        /// the disk check.
        /// </summary>
        public long DateTicks;

        /// <summary>
        /// While true, RW_Health_Value(true) returns without touching the ini. It is set for the
        /// length of a write, and around the programmatic uncheck in RW_Health_Value.
        /// </summary>
        bool bIniBusy;
        /// <summary>
        /// Number of chart points in use, from 0 to MaxPoint. ReadHealthData resets it, GetData
        /// grows it, and DrawHMDB reads it to choose the layout.
        /// </summary>
        int DataCount;
        /// <summary>
        /// Places every control at fixed pixel offsets from tmpPanel's size or from a control
        /// placed earlier, so moving or resizing one control shifts every control laid out relative
        /// to it. tmpPanel should already have its final size, since widths such as the chart's are
        /// taken from it once, here.
        /// </summary>
        public Health(Panel tmpPanel)
        {
            #region //Unsupported disk notice
            // Added to tmpPanel first, this panel sits at the front of the z-order. Being
            // tmpPanel's size, it covers every control added after it whenever Refresh makes it
            // visible.
            NotCervozdisk = new Panel(); tmpPanel.Controls.Add(NotCervozdisk); NotCervozdisk.Size = tmpPanel.Size;
            NotCervozdisk.BackColor = Color.White; NotCervozdisk.Visible = false;
            Label lbltmpHealth = new Label();NotCervozdisk.Controls.Add(lbltmpHealth);
            lbltmpHealth.ForeColor = Color.FromArgb(193, 32, 0);
            lbltmpHealth.Text = "This function is only valid for Pelvanex disk";
            lbltmpHealth.Font = new Font("", 12, FontStyle.Regular);
            lbltmpHealth.TextAlign = ContentAlignment.MiddleCenter; lbltmpHealth.Width = NotCervozdisk.Width;
            lbltmpHealth.Location = new Point(0, 8);
            #endregion

            #region //Health status
            PictureBox Pic_Health = new PictureBox(); tmpPanel.Controls.Add(Pic_Health);
            Pic_Health.BackgroundImage = CysaVex._0.Properties.Resources.icon_Health_Status;
            Pic_Health.Size = CysaVex._0.Properties.Resources.icon_Health_Status.Size;
            Pic_Health.Location = new Point(63, 36);
            Label lbl_tmpHealth = new Label(); tmpPanel.Controls.Add(lbl_tmpHealth);
            lbl_tmpHealth.Text = "Health Status"; lbl_tmpHealth.Width *= 2; lbl_tmpHealth.Height = 16;
            lbl_tmpHealth.Font = new Font("Arial", 12, FontStyle.Bold);
            lbl_tmpHealth.ForeColor = Color.FromArgb(3, 80, 141);
            lbl_tmpHealth.Location = new Point(Pic_Health.Location.X + Pic_Health.Width + 7, Pic_Health.Location.Y + 7);

            // The bar and the figure start at this fixed reading; the first Refresh for a passing
            // disk redraws both from that disk's Health.
            float f_Health = 96.12f;
            Bar = new PictureBox(); tmpPanel.Controls.Add(Bar);
            Bar.Size = new Size(370, 10);
            Bar.Location = new Point(Pic_Health.Location.X, Pic_Health.Location.Y + Pic_Health.Height + 42);
            Bar.BackColor = Color.FromArgb(223, 223, 223);
            Bitmap bmp_tmp = new Bitmap(Bar.ClientRectangle.Width, Bar.ClientRectangle.Height);
            Graphics gfx_tmp = Graphics.FromImage(bmp_tmp);
            // A pen as wide as the bar turns the rectangle's outline into a solid strip. The
            // rectangle's width is the reading's share of the bar: 370 * 96.12 / 100 gives about
            // 356 pixels.
            gfx_tmp.DrawRectangle(new Pen(Color.FromArgb(3, 80, 141), Bar.Height), 0, 0, Bar.Width * f_Health / 100.0f, Bar.Height);
            Bar.Image = bmp_tmp;

            Value_Health = new Label(); tmpPanel.Controls.Add(Value_Health);
            Value_Health.Text = f_Health.ToString();
            Value_Health.TextAlign = ContentAlignment.BottomRight;
            Value_Health.Font = new Font("Arial", 22, FontStyle.Regular);
            Value_Health.Height = 34;Value_Health.Width *= 2;
            Value_Health.ForeColor = Color.FromArgb(3, 80, 141);
            // Sets the figure's bottom edge 11 pixels above the bar, with its right part reaching
            // past the bar's right end.
            Value_Health.Location = new Point(Bar.Location.X + Bar.Width - 190, Bar.Location.Y - 11 - Value_Health.Height);
            Label lbl_tmpPoint = new Label(); tmpPanel.Controls.Add(lbl_tmpPoint);
            lbl_tmpPoint.Text = "%";lbl_tmpPoint.Height = 34;lbl_tmpPoint.Width = 34;
            lbl_tmpPoint.Font = new Font("Arial", 8, FontStyle.Regular);
            lbl_tmpPoint.TextAlign = ContentAlignment.BottomLeft;
            lbl_tmpPoint.Location = new Point(Value_Health.Location.X + Value_Health.Width, Value_Health.Location.Y - 2);
            lbl_tmpPoint.ForeColor = Color.FromArgb(121, 121, 121);
            #endregion

            #region //Lifespan estimation
            Label lbl_tmpLifeSpan = new Label(); tmpPanel.Controls.Add(lbl_tmpLifeSpan);
            lbl_tmpLifeSpan.Text = "Lifespan Estimation"; lbl_tmpLifeSpan.TextAlign= ContentAlignment.MiddleLeft;
            lbl_tmpLifeSpan.Font = new Font("Arial", 12, FontStyle.Bold);
            lbl_tmpLifeSpan.Height = 20; lbl_tmpLifeSpan.Width += 70;
            lbl_tmpLifeSpan.ForeColor = Color.FromArgb(3, 80, 141);
            lbl_tmpLifeSpan.Location = new Point(Bar.Location.X, Bar.Location.Y + Bar.Height + 20);

            PictureBox Pic_LifeSpan = new PictureBox(); tmpPanel.Controls.Add(Pic_LifeSpan);
            Pic_LifeSpan.BackgroundImage = CysaVex._0.Properties.Resources.icon_clock;
            Pic_LifeSpan.Size = CysaVex._0.Properties.Resources.icon_clock.Size;
            Pic_LifeSpan.Location = new Point(lbl_tmpLifeSpan.Location.X + lbl_tmpLifeSpan.Width, lbl_tmpLifeSpan.Location.Y);

            PictureBox Pic_Split1 = new PictureBox(); tmpPanel.Controls.Add(Pic_Split1);
            Pic_Split1.Size = new Size(tmpPanel.Width - 100, 1);
            Pic_Split1.Location = new Point(50, lbl_tmpLifeSpan.Location.Y + lbl_tmpLifeSpan.Height + 22);
            Pic_Split1.BackColor = Color.FromArgb(223, 223, 223);

            Value_Year = new Label(); tmpPanel.Controls.Add(Value_Year);
            Value_Year.Text = "1234";Value_Year.Height = 24;Value_Year.Width -= 36;
            Value_Year.Font = new Font("Arial", 18, FontStyle.Regular);
            Value_Year.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Year.Location = new Point(Pic_LifeSpan.Location.X + Pic_LifeSpan.Width + 5, Pic_LifeSpan.Location.Y - 6);
            Value_Year.TextAlign = ContentAlignment.MiddleRight;
            Label lbl_tmpYear = new Label(); tmpPanel.Controls.Add(lbl_tmpYear);
            lbl_tmpYear.Text = "Years"; lbl_tmpYear.Height = 15; lbl_tmpYear.Width -= 64;
            lbl_tmpYear.Font = new Font("Arial", 8, FontStyle.Regular);
            lbl_tmpYear.ForeColor = Color.FromArgb(121, 121, 121);
            lbl_tmpYear.Location = new Point(Value_Year.Location.X + Value_Year.Width + 4, Value_Year.Location.Y + 10);

            Value_Day = new Label(); tmpPanel.Controls.Add(Value_Day);
            Value_Day.Text = "123"; Value_Day.Height = 24; Value_Day.Width -= 49;
            Value_Day.Font = new Font("Arial", 18, FontStyle.Regular);
            Value_Day.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Day.Location = new Point(lbl_tmpYear.Location.X + lbl_tmpYear.Width + 9, Value_Year.Location.Y);
            Value_Day.TextAlign = ContentAlignment.MiddleRight;
            Label lbl_tmpDay = new Label(); tmpPanel.Controls.Add(lbl_tmpDay);
            lbl_tmpDay.Text = "Days"; lbl_tmpDay.Height = 15; lbl_tmpDay.Width -= 64;
            lbl_tmpDay.Font = new Font("Arial", 8, FontStyle.Regular);
            lbl_tmpDay.ForeColor = Color.FromArgb(121, 121, 121);
            lbl_tmpDay.Location = new Point(Value_Day.Location.X + Value_Day.Width + 4, Value_Day.Location.Y + 10);
            #endregion

            #region //Counters
            Label lbl_tmpPowerOnHours = new Label(); tmpPanel.Controls.Add(lbl_tmpPowerOnHours);
            lbl_tmpPowerOnHours.Text = "Power On Hours"; lbl_tmpPowerOnHours.TextAlign = ContentAlignment.BottomRight;
            lbl_tmpPowerOnHours.Size = new Size(135, 32);
            lbl_tmpPowerOnHours.Font = new Font("Arial", 11, FontStyle.Regular);
            lbl_tmpPowerOnHours.ForeColor = Color.FromArgb(121, 121, 121);
            // Puts the 135-pixel caption and the 80-pixel value side by side, so the value ends 27
            // pixels short of tmpPanel's right edge W: W - 32 - 75 - 135 + 135 + 80 = W - 27. The
            // three rows stack 32 pixels apart, starting level with the health figure.
            lbl_tmpPowerOnHours.Location = new Point(tmpPanel.Width - 32 - 75 - 135, Value_Health.Location.Y);
            Value_PowerOnHours = new Label(); tmpPanel.Controls.Add(Value_PowerOnHours);
            Value_PowerOnHours.Text = "666666"; Value_PowerOnHours.TextAlign = ContentAlignment.BottomRight;
            Value_PowerOnHours.Size = new Size(80, 32);
            Value_PowerOnHours.Font = new Font("Arial", 14, FontStyle.Regular);
            Value_PowerOnHours.ForeColor = Color.FromArgb(0, 0, 0);
            Value_PowerOnHours.Location = new Point(lbl_tmpPowerOnHours.Location.X + lbl_tmpPowerOnHours.Width, lbl_tmpPowerOnHours.Location.Y);

            Label lbl_tmpPowerCycleCount = new Label(); tmpPanel.Controls.Add(lbl_tmpPowerCycleCount);
            lbl_tmpPowerCycleCount.Text = "Power Cycle Count"; lbl_tmpPowerCycleCount.TextAlign = ContentAlignment.BottomRight;
            lbl_tmpPowerCycleCount.Size = new Size(135, 32);
            lbl_tmpPowerCycleCount.Font = new Font("Arial", 11, FontStyle.Regular);
            lbl_tmpPowerCycleCount.ForeColor = Color.FromArgb(121, 121, 121);
            lbl_tmpPowerCycleCount.Location = new Point(lbl_tmpPowerOnHours.Location.X, lbl_tmpPowerOnHours.Location.Y + lbl_tmpPowerOnHours.Height);
            Value_PowerCycleCount = new Label(); tmpPanel.Controls.Add(Value_PowerCycleCount);
            Value_PowerCycleCount.Text = "666666"; Value_PowerCycleCount.TextAlign = ContentAlignment.BottomRight;
            Value_PowerCycleCount.Size = new Size(80, 32);
            Value_PowerCycleCount.Font = new Font("Arial", 14, FontStyle.Regular);
            Value_PowerCycleCount.ForeColor = Color.FromArgb(0, 0, 0);
            Value_PowerCycleCount.Location = new Point(lbl_tmpPowerCycleCount.Location.X + lbl_tmpPowerCycleCount.Width, lbl_tmpPowerCycleCount.Location.Y);

            Label lbl_tmpEraseCount = new Label(); tmpPanel.Controls.Add(lbl_tmpEraseCount);
            lbl_tmpEraseCount.Text = "Erase Count"; lbl_tmpEraseCount.TextAlign = ContentAlignment.BottomRight;
            lbl_tmpEraseCount.Size = new Size(135, 32);
            lbl_tmpEraseCount.Font = new Font("Arial", 11, FontStyle.Regular);
            lbl_tmpEraseCount.ForeColor = Color.FromArgb(121, 121, 121);
            lbl_tmpEraseCount.Location = new Point(lbl_tmpPowerOnHours.Location.X, lbl_tmpPowerCycleCount.Location.Y + lbl_tmpPowerCycleCount.Height);
            Value_EraseCount = new Label(); tmpPanel.Controls.Add(Value_EraseCount);
            Value_EraseCount.Text = "666666"; Value_EraseCount.TextAlign = ContentAlignment.BottomRight;
            Value_EraseCount.Size = new Size(80, 32);
            Value_EraseCount.Font = new Font("Arial", 14, FontStyle.Regular);
            Value_EraseCount.ForeColor = Color.FromArgb(0, 0, 0);
            Value_EraseCount.Location = new Point(lbl_tmpEraseCount.Location.X + lbl_tmpEraseCount.Width, lbl_tmpEraseCount.Location.Y);
            #endregion

            #region //Health monitor display
            Label lbl_tmpDisplay = new Label(); tmpPanel.Controls.Add(lbl_tmpDisplay);
            lbl_tmpDisplay.Text = "Health Monitor Display by"; lbl_tmpDisplay.TextAlign = ContentAlignment.MiddleLeft;
            lbl_tmpDisplay.Font = new Font("Arial", 12, FontStyle.Bold);
            lbl_tmpDisplay.Height = 24; lbl_tmpDisplay.Width += 104;
            lbl_tmpDisplay.ForeColor = Color.FromArgb(3, 80, 141);
            lbl_tmpDisplay.Location = new Point(63, Pic_Split1.Location.Y + Pic_Split1.Height + 19);
            CB_HMDB = new ComboBox(); tmpPanel.Controls.Add(CB_HMDB);
            CB_HMDB.Height = 24; CB_HMDB.Width = 100;
            CB_HMDB.Location = new Point(lbl_tmpDisplay.Location.X + lbl_tmpDisplay.Width + 15, lbl_tmpDisplay.Location.Y + 2);
            // The handler is attached before the items exist; it first runs when SelectedIndex is
            // set at the end of the constructor.
            CB_HMDB.SelectedIndexChanged += new EventHandler(CB_HMDB_SelectedIndexChanged);
            CB_HMDB.Font = new Font("Arial", 7, FontStyle.Regular);
            CB_HMDB.Items.Add("Day");CB_HMDB.Items.Add("Month");CB_HMDB.Items.Add("Year");

            CK_HMDB = new CheckBox(); tmpPanel.Controls.Add(CK_HMDB);
            CK_HMDB.Location = new Point(CB_HMDB.Location.X + CB_HMDB.Width + 15, lbl_tmpDisplay.Location.Y);
            CK_HMDB.Size = new Size(24, 24);
            CK_HMDB.CheckedChanged += new EventHandler(CK_HMDB_CheckedChanged);
            Label lbl_tmpKeepRecording = new Label(); tmpPanel.Controls.Add(lbl_tmpKeepRecording);
            lbl_tmpKeepRecording.Text = "Activate Recording"; lbl_tmpKeepRecording.TextAlign = ContentAlignment.MiddleLeft;
            lbl_tmpKeepRecording.Font = new Font("Arial", 8, FontStyle.Bold);
            lbl_tmpKeepRecording.Height = 24; lbl_tmpKeepRecording.Width += 104;
            lbl_tmpKeepRecording.ForeColor = Color.FromArgb(0, 0, 0);
            lbl_tmpKeepRecording.Location = new Point(CK_HMDB.Location.X + CK_HMDB.Width, CK_HMDB.Location.Y);

            PB_HMDB = new PictureBox(); tmpPanel.Controls.Add(PB_HMDB);
            PB_HMDB.BackgroundImage = CysaVex._0.Properties.Resources.icon_file;
            PB_HMDB.Size = CysaVex._0.Properties.Resources.icon_file.Size;
            PB_HMDB.Location = new Point(tmpPanel.Width - 50 - PB_HMDB.Width, lbl_tmpKeepRecording.Location.Y);
            PB_HMDB.Click += new EventHandler(PB_HMDB_Click);

            PB_Health = new PictureBox(); tmpPanel.Controls.Add(PB_Health);
            // The chart takes the panel's remaining height below the caption, less 10 pixels.
            // DrawHMDB draws at fixed heights down to the date labels at 180, so a shorter box
            // cuts them off.
            PB_Health.Size = new Size(tmpPanel.Width - 100, tmpPanel.Height - lbl_tmpDisplay.Location.Y - lbl_tmpDisplay.Height - 10);
            PB_Health.Location = new Point(lbl_tmpDisplay.Location.X, lbl_tmpDisplay.Location.Y + lbl_tmpDisplay.Height + 5);
            #endregion

            // Drawn while the box is unchecked, so only the axes appear. Setting SelectedIndex
            // below then raises SelectedIndexChanged and draws again with "Day" selected.
            DrawHMDB();
            // The lifespan shows dashes until ShowLife sets it.
            Value_Year.Text = "----"; Value_Day.Text = "---";
            CB_HMDB.SelectedIndex = 0;
        }
        /// <summary>
        /// Ends the first process named EXCEL that shows no window, as an export's hidden Excel,
        /// and no others, whichever workbook it holds; a user's Excel is left alone.
        /// </summary>
        void KillExcel()
        {
            foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
            {
                if (p.ProcessName == "EXCEL" && p.MainWindowHandle == IntPtr.Zero)
                {
                    p.Kill(); break;
                }
            }
        }
        /// <summary>
        /// Exports the CSV as an .xls through a hidden Excel instance, one CSV line per worksheet
        /// row; when any step of that throws, the CSV is copied instead. With no record for the
        /// current disk, including a disk that fails the check and so has an empty path, only a
        /// message box appears.
        /// </summary>
        void PB_HMDB_Click(object sender, EventArgs e)
        {
            if (File.Exists(strHealthCSVPath))
            {
                SaveFileDialog st = new SaveFileDialog();
                st.Title = "Select file"; st.InitialDirectory = ".\\"; st.Filter = "xls files (*.*)|*.xls";
                st.FileName = "Health.xls";
                if (st.ShowDialog() == DialogResult.OK)
                {
                    Excel.Application excelApp = null;
                    StreamReader sr = null;
                    try
                    {
                        // Ends one windowless Excel before starting another. It also removes an
                        // existing target file, so the save never meets the old one.
                        KillExcel();
                        if (File.Exists(st.FileName)) File.Delete(st.FileName);

                        excelApp = new Excel.Application();
                        // Hidden and with alerts off, Excel shows no window and no prompts while
                        // it builds and saves the workbook.
                        excelApp.Visible = false;excelApp.DisplayAlerts = false;

                        Excel._Workbook workbookData = excelApp.Workbooks.Add(System.Type.Missing);
                        Excel._Worksheet worksheetData = (Excel._Worksheet)workbookData.Worksheets[1];
                        worksheetData.Name = "Health";
                        sr = new StreamReader(File.Open(strHealthCSVPath, FileMode.Open));
                        int i = 0;
                        while (!sr.EndOfStream)
                        {
                            // Each CSV line becomes worksheet row i + 1 and each comma field a
                            // cell, since Excel cells start at 1. The header
                            // "year,month,day,time,health,erase" fills A1 to F1, and the first
                            // reading fills row 2.
                            string[] data = sr.ReadLine().Split(',');
                            for (int j = 0; j < data.Length; j++)
                            {
                                worksheetData.Cells[i + 1, j + 1] = data[j];
                            }
                            i++;
                        }
                        sr.Close();
                        // Only the file name and access mode are given; Type.Missing leaves every
                        // other SaveAs argument at Excel's default.
                        workbookData.SaveAs(st.FileName, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                        workbookData.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);
                        excelApp.Quit();
                    }
                    catch
                    {
                        // A failure part way leaves the record open and Excel running: both are let
                        // go before the record is copied.
                        if (sr != null) sr.Close();
                        if (excelApp != null) excelApp.Quit();
                        string m_strEx=st.FileName;
                        // Only a lowercase ".xls" ending is swapped: Health.xls becomes Health.csv
                        // by dropping four characters. Any other name, Health.XLS included,
                        // receives the CSV under the chosen name.
                        if (Path.GetExtension(st.FileName)==".xls")
                        {
                            m_strEx = m_strEx.Substring(0, m_strEx.Length - 4) + ".csv";
                        }
                        if (File.Exists(m_strEx)) File.Delete(m_strEx);
                        File.Copy(strHealthCSVPath, m_strEx, true);
                    }

                }
            }
            else MessageBox.Show("Did not make a record !", "Health");
        }

        #region //HealthPoint
        /// <summary>
        /// Appends one reading, stamped with the local time, as a CSV row; the header is written
        /// only when the file is created. Nothing here escapes commas, so iHealth and Erase must
        /// not contain one, or the later fields shift.
        /// </summary>
        public void AddHealthToCSV(string iHealth, string Erase)
        {
            DateTime o_tmpDate = DateTime.Now;
            // Fields are year, month, day, HH:mm, health and erase. GetData keys on fields 0 to 2
            // and takes the value from field 4.
            string strLine = o_tmpDate.ToString("yyyy") + "," + o_tmpDate.ToString("MM") + "," + o_tmpDate.ToString("dd") + "," + o_tmpDate.ToString("HH:mm") + "," + iHealth + "," + Erase;
            if (!File.Exists(strHealthCSVPath))
            {
                StreamWriter sw = new StreamWriter(File.Open(strHealthCSVPath, FileMode.OpenOrCreate));
                sw.WriteLine("year,month,day,time,health,erase");
                sw.WriteLine(strLine);
                sw.Close();
            }
            else
            {
                StreamWriter sw = new StreamWriter(File.Open(strHealthCSVPath, FileMode.Append));
                sw.WriteLine(strLine);
                sw.Close();
            }
        }
        /// <summary>
        /// Shows the readings of the given disk. For a Pelvanex disk, the record files are named
        /// after model and serial in the data folder beside the executable, so each disk keeps its
        /// own CSV and ini. For any other disk, both paths are cleared and the notice panel is
        /// shown.
        /// </summary>
        public void Refresh(ATACommand tmpCommand)
        {
            // Kept for RW_Health_Value(true), which refreshes this disk and reads its Health and
            // Erase when recording is switched on.
            this.SelectDisk = tmpCommand;
            if (SelectDisk.IsPelvanexDisk)
            {
                #region //CSV and INI paths
                if (!Directory.Exists(Application.StartupPath + "\\data"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\data");
                }
                // A disk with model M and serial S gets data\M_S_Health.csv and
                // data\M_S_Health.ini under the executable's folder, so the same disk finds its
                // record again on later runs.
                strHealthCSVPath = Application.StartupPath + "\\data\\" +
                        tmpCommand.Model + "_" + tmpCommand.SN + "_Health.csv";
                strHealthIniPath = Application.StartupPath + "\\data\\" +
                         tmpCommand.Model + "_" + tmpCommand.SN + "_Health.ini";
                #endregion

                NotCervozdisk.Visible = false;
                Value_Health.Text = tmpCommand.Health;
                #region //Health bar
                // Health must parse as a float under the current culture; a value that does not
                // throws here, before the bar and counters change.
                float f_tmpValue = float.Parse(tmpCommand.Health);
                Bitmap bmp_tmp = new Bitmap(Bar.ClientRectangle.Width, Bar.ClientRectangle.Height);
                Graphics gfx_tmp = Graphics.FromImage(bmp_tmp);
                // Bands by lower bound are 81 and up, 61, 41, 21, and below 21, each with its own
                // bar and figure colour. A reading of 72.5 lands in the 61 band and draws 370 *
                // 72.5 / 100 = 268.25 pixels; 80.9 lands there too.
                if (f_tmpValue >= 81)
                {
                    gfx_tmp.DrawRectangle(new Pen(Color.FromArgb(3, 80, 141), Bar.Height), 0, 0, Bar.Width * f_tmpValue / 100.0f, Bar.Height);
                    Value_Health.ForeColor = Color.FromArgb(3, 80, 141);
                }
                else if (f_tmpValue >= 61)
                {
                    gfx_tmp.DrawRectangle(new Pen(Color.FromArgb(95, 161, 206), Bar.Height), 0, 0, Bar.Width * f_tmpValue / 100.0f, Bar.Height);
                    Value_Health.ForeColor = Color.FromArgb(95, 161, 206);
                }
                else if (f_tmpValue >= 41)
                {
                    gfx_tmp.DrawRectangle(new Pen(Color.FromArgb(170, 198, 223), Bar.Height), 0, 0, Bar.Width * f_tmpValue / 100.0f, Bar.Height);
                    Value_Health.ForeColor = Color.FromArgb(170, 198, 223);
                }
                else if (f_tmpValue >= 21)
                {
                    gfx_tmp.DrawRectangle(new Pen(Color.FromArgb(218, 162, 164), Bar.Height), 0, 0, Bar.Width * f_tmpValue / 100.0f, Bar.Height);
                    Value_Health.ForeColor = Color.FromArgb(218, 162, 164);
                }
                else
                {
                    gfx_tmp.DrawRectangle(new Pen(Color.FromArgb(193, 32, 0), Bar.Height), 0, 0, Bar.Width * f_tmpValue / 100.0f, Bar.Height);
                    Value_Health.ForeColor = Color.FromArgb(193, 32, 0);
                }
                Bar.Image = bmp_tmp;
                #endregion
                Value_PowerCycleCount.Text = tmpCommand.PowerCycle;
                Value_PowerOnHours.Text = tmpCommand.PowerHours;
                if (tmpCommand.iInterFace == ATACommand.INTERFACE_NVMe)
                {
                    Value_EraseCount.Text = "---";
                }
                else
                {
                    Value_EraseCount.Text = tmpCommand.Erase;
                }
                // The ini is loaded last, so a stored "1" can switch recording on and, through
                // CK_HMDB_CheckedChanged, append a reading for this disk. The chart is then drawn
                // from this disk's record, also when the box stayed checked.
                RW_Health_Value(false);
                DrawHMDB();
            }
            else
            {
                // The value labels keep the previous disk's readings, out of sight behind the
                // notice panel, and the box keeps its state. Emptying the paths makes the export
                // report no record.
                strHealthCSVPath = strHealthIniPath = "";
                NotCervozdisk.Visible = true;
                DateTicks = 0; gErase = "";
            }
                
        }
        #endregion

        /// <summary>
        /// Raised by user clicks and by RW_Health_Value(false) setting Checked. Either way the ini
        /// is rewritten unless bIniBusy is set, and the chart is redrawn.
        /// </summary>
        private void CK_HMDB_CheckedChanged(object sender, EventArgs e)
        {
            RW_Health_Value(true);
            DrawHMDB();
        }

        /// <summary>
        /// Changing the grouping only redraws the chart; the CSV and ini are untouched.
        /// </summary>
        private void CB_HMDB_SelectedIndexChanged(object sender, EventArgs e)
        {
            DrawHMDB();
        }

        #region //HMDB
        /// <summary>
        /// Draws a fresh bitmap each call and swaps it into PB_Health. When the box is checked, it
        /// first rebuilds the point window from the CSV, so a checked chart reflects the file's
        /// current contents and the selected grouping.
        /// </summary>
        public void DrawHMDB()
        {
            Bitmap bmp_tmp = new Bitmap(PB_Health.Width, PB_Health.Height);
            Graphics gfx_tmp = Graphics.FromImage(bmp_tmp);

            Font fon_tmp = new Font("Arial", 8, FontStyle.Bold);
            gfx_tmp.Clear(Color.White);

            Brush b_tmp = new SolidBrush(Color.Gray);
            // The scale labels and grid lines sit at fixed heights: 100, 50 and 0 at 27, 97 and
            // 167. The lines run from x 40 to 15 pixels short of the right edge.
            gfx_tmp.DrawString("100", fon_tmp, b_tmp, new PointF(0, 20));
            gfx_tmp.DrawString("50", fon_tmp, b_tmp, new PointF(5, 90));
            gfx_tmp.DrawString("0", fon_tmp, b_tmp, new PointF(11, 160));
            Pen p_tmp = new Pen(b_tmp, 2);
            gfx_tmp.DrawLine(p_tmp, 40, 27, PB_Health.Width - 15, 27);
            gfx_tmp.DrawLine(p_tmp, 40, 97, PB_Health.Width - 15, 97);
            gfx_tmp.DrawLine(p_tmp, 40, 167, PB_Health.Width - 15, 167);
            if (CK_HMDB.Checked)
            {
                #region //Health points

                ReadHealthData();
                b_tmp = new SolidBrush(Color.FromArgb(3, 80, 141));
                // Each health point is 1.4 pixels of height: (160 - 20) / 100. A dot is 13 pixels
                // and drawn from f_tmpStart + y, so 100 puts its centre near 26.5, 50 near 96.5
                // and 0 near 166.5, on the three grid lines.
                float f_tmpStart = 20, f_tmpUnitH = (160 - f_tmpStart) / 100.0f;
                // Horizontal spacing is worked out in two steps with MaxPoint 7. For a 500-pixel
                // chart, (500 - 28) / 6 = 78, so i_tmpStartX = 234. Then (234 - 40) / 3 = 64 and
                // i_tmpEndX = 234 - 192 = 42, giving slots at 42, 106, 170, 234, 298, 362 and 426.
                int i_tmpUnitW = (PB_Health.Width - 28) / (MaxPoint - 1), i_tmpStartX = i_tmpUnitW * (MaxPoint / 2);
                i_tmpUnitW = (i_tmpStartX - 40) / (MaxPoint / 2); int i_tmpEndX = i_tmpStartX - i_tmpUnitW * (MaxPoint / 2);
                Point pPrevious = new Point(0, 0);
                p_tmp = new Pen(b_tmp, 2);
                // Under five points, the newest is drawn at i_tmpStartX, mid-chart, and older ones
                // step left. Three points fall at 234, 170 and 106 in the example above.
                if (DataCount < 5)
                {
                    for (int i = 0; i < DataCount; i++)
                    {
                        int index = DataCount - 1 - i;
                        float y = (100 - float.Parse(strHealthPoint[index])) * f_tmpUnitH;
                        gfx_tmp.FillEllipse(b_tmp, i_tmpStartX - i_tmpUnitW * i, f_tmpStart + y, 13, 13);
                        // Year mode labels a point with its year; Month and Day modes show both
                        // key parts, year/month or month/day, as GetData stored them.
                        if (CB_HMDB.Text == "Year")
                            gfx_tmp.DrawString(strDate[index, 0], fon_tmp, b_tmp, new PointF(i_tmpStartX - i_tmpUnitW * i - 10, 180));
                        else if (CB_HMDB.Text == "Month")
                            gfx_tmp.DrawString(strDate[index, 0] + "/" + strDate[index, 1], fon_tmp, b_tmp, new PointF(i_tmpStartX - i_tmpUnitW * i - 10, 180));
                        else
                            gfx_tmp.DrawString(strDate[index, 0] + "/" + strDate[index, 1], fon_tmp, b_tmp, new PointF(i_tmpStartX - i_tmpUnitW * i - 10, 180));

                        // Links each dot to the previous one through points 7 pixels in, near the
                        // centres of the 13-pixel dots.
                        if (i != 0)
                            gfx_tmp.DrawLine(p_tmp, pPrevious.X + 7, pPrevious.Y + 7, i_tmpStartX - i_tmpUnitW * i + 7, f_tmpStart + y + 7);
                        pPrevious = new Point(i_tmpStartX - i_tmpUnitW * i, (int)Math.Round(f_tmpStart + y));
                    }
                }
                else
                {
                    // From five points on, the oldest sits at i_tmpEndX and newer ones step right,
                    // so a full window of seven ends six steps past i_tmpEndX.
                    for (int i = 0; i < DataCount; i++)
                    {
                        float y = (100 - float.Parse(strHealthPoint[i])) * f_tmpUnitH;
                        gfx_tmp.FillEllipse(b_tmp, i_tmpEndX + i_tmpUnitW * i, f_tmpStart + y, 13, 13);
                        if (CB_HMDB.Text == "Year")
                            gfx_tmp.DrawString(strDate[i, 0], fon_tmp, b_tmp, new PointF(i_tmpEndX + i_tmpUnitW * i - 10, 180));
                        else if (CB_HMDB.Text == "Month")
                            gfx_tmp.DrawString(strDate[i, 0] + "/" + strDate[i, 1], fon_tmp, b_tmp, new PointF(i_tmpEndX + i_tmpUnitW * i - 10, 180));
                        else//Day
                            gfx_tmp.DrawString(strDate[i, 0] + "/" + strDate[i, 1], fon_tmp, b_tmp, new PointF(i_tmpEndX + i_tmpUnitW * i - 10, 180));
                        if (i != 0)
                            gfx_tmp.DrawLine(p_tmp, i_tmpEndX + i_tmpUnitW * i + 7, f_tmpStart + y + 7, pPrevious.X + 7, pPrevious.Y + 7);
                        pPrevious = new Point(i_tmpEndX + i_tmpUnitW * i, (int)Math.Round(f_tmpStart + y));
                    }                    
                }
                #endregion
            }
            PB_Health.Image = bmp_tmp;
        }
        /// <summary>
        /// Rebuilds the point window from the whole CSV on each call, clearing it first and reading
        /// from the top. The window therefore ends with the last groups in file order.
        /// </summary>
        void ReadHealthData()
        {
            if (File.Exists(strHealthCSVPath))
            {
                for (int i = 0; i < MaxPoint; i++)
                {
                    strHealthPoint[i] = "";strDate[i, 0] = ""; strDate[i, 1] = ""; 
                }                
                DataCount = 0;
                StreamReader sr = new StreamReader(strHealthCSVPath);
                while (!sr.EndOfStream)
                {
                    string strTmpLine = sr.ReadLine();
                    // Skips the header, the only line AddHealthToCSV writes starting with "year".
                    // Every other line needs at least five comma fields, since GetData reads field
                    // 4.
                    if (strTmpLine.IndexOf("year") != 0)
                    {
                        string[] strTmpA = strTmpLine.Split(',');                  
                        // Day keys on month and day, Month on year and month, and any other
                        // selection on the year alone. Day mode therefore puts readings from the
                        // same month and day of different years into one point.
                        if (CB_HMDB.Text == "Day")
                        {
                            GetData(strTmpA,1,2,4);
                        }
                        else if (CB_HMDB.Text == "Month")
                        {
                            GetData(strTmpA,0, 1,4);
                        }
                        else//Year
                        {
                            GetData(strTmpA,0, 0,4);
                        }                        
                    }
                }
                sr.Close();
            }
            else
            {
                // No record yet: no points, rather than those of the disk shown before.
                DataCount = 0;
            }
        }
        /// <summary>
        /// Folds one CSV row into the window under the key (row[iIndex1], row[iIndex2]), with
        /// row[iValueIndex] as its value.
        /// </summary>
        void GetData(string[] strTmpA,int iIndex1,int iIndex2,int iValueIndex)
        {
            bool blCheckData = false;
            if (DataCount < MaxPoint)
            {
                // blCheckData ends up as the comparison with the last point alone. A row therefore
                // merges only when its key equals the newest point's key, which then takes the
                // row's value, so later rows of a group win. Any earlier point with the same key
                // also takes the value, yet the row is still appended: keys A, A, B, A with values
                // 90, 89, 88, 87 give (A, 87), (B, 88), (A, 87).
                for (int i = 0; i < DataCount; i++)
                {
                    if (strDate[i, 0] != strTmpA[iIndex1] || strDate[i, 1] != strTmpA[iIndex2])
                    {
                        blCheckData = true;
                    }
                    else
                    {
                        if (strTmpA[iValueIndex] != strHealthPoint[i])
                        {
                            strHealthPoint[i] = strTmpA[iValueIndex];
                        }
                        blCheckData = false;
                    }
                }
                // With no points the loop never runs, so the first row is added here.
                if (DataCount == 0) blCheckData = true;
                if (blCheckData)
                {
                    strDate[DataCount, 0] = strTmpA[iIndex1];
                    strDate[DataCount, 1] = strTmpA[iIndex2];

                    strHealthPoint[DataCount] = strTmpA[iValueIndex];
                    DataCount++;
                }
            }
            else
            {
                // The same check runs with a full window. A new key drops index 0, shifts the rest
                // down one and goes in at MaxPoint - 1, leaving DataCount at MaxPoint.
                for (int i = 0; i < DataCount; i++)
                {
                    if (strDate[i, 0] != strTmpA[iIndex1] || strDate[i, 1] != strTmpA[iIndex2])
                    {
                        blCheckData = true;
                    }
                    else
                    {
                        if (strTmpA[iValueIndex] != strHealthPoint[i])
                        {
                            strHealthPoint[i] = strTmpA[iValueIndex];
                        }
                        blCheckData = false;
                    }
                }
                if (blCheckData)
                {
                    for (int i = 1; i < DataCount; i++)
                    {
                        strDate[i - 1, 0] = strDate[i, 0]; strDate[i - 1, 1] = strDate[i, 1];

                        strHealthPoint[i - 1] = strHealthPoint[i];
                    }
                    strDate[MaxPoint - 1, 0] = strTmpA[iIndex1];
                    strDate[MaxPoint - 1, 1] = strTmpA[iIndex2];

                    strHealthPoint[MaxPoint - 1] = strTmpA[iValueIndex];
                }
            }
        }
        #endregion

        #region //HmdbMenu
        /// <summary>
        /// Reads or writes the health recording settings
        /// </summary>
        /// <param name="IsWrite">true to write the settings, false to read them</param>
        public void RW_Health_Value(bool IsWrite)
        {
            if (IsWrite)
            {

                if (bIniBusy == false)
                {
                    bIniBusy = true;
                    // FileMode.Create truncates the ini first, so switching recording off leaves a
                    // file holding only "0", without the Today and Erase lines. DateTicks and
                    // gErase in memory keep their values until the next read.
                    StreamWriter sw = new StreamWriter(File.Open(strHealthIniPath, FileMode.Create));
                    if (CK_HMDB.Checked)
                    {
                        // Turning recording on takes a fresh reading: SelectDisk.Refresh() runs
                        // before Health and Erase are read, the row goes to the CSV, and the same
                        // Erase value is kept in gErase and in the ini.
                        DateTicks = DateTime.Now.Ticks;
                        SelectDisk.Refresh();
                        AddHealthToCSV(SelectDisk.Health, SelectDisk.Erase); gErase = SelectDisk.Erase;
                        sw.WriteLine("1");

                        sw.WriteLine("Today= " + DateTicks.ToString());
                        sw.WriteLine("Erase= " + gErase);
                    }
                    else
                    {
                        sw.WriteLine("0");
                    }
                    sw.Close(); bIniBusy = false;
                }
            }
            else
            {
                // Starts from no recording, zero ticks and an empty erase, so a missing ini, or
                // one lacking a line, leaves those defaults.
                bool blRecording = false; DateTicks = 0;gErase="";
                if (File.Exists(strHealthIniPath))
                {
                    StreamReader sr = new StreamReader(File.Open(strHealthIniPath, FileMode.Open));
                    while (!sr.EndOfStream)
                    {
                        string strTmpLine = sr.ReadLine();
                        // Any line starting with "1" turns recording on, which matches the first
                        // line the write branch writes when recording. "0" matches nothing and
                        // leaves recording off.
                        if (strTmpLine.IndexOf("1") == 0)
                        {
                            blRecording = true;
                        }
                        else
                        {
                            // Other lines are split at the first "= ", with the key before it and
                            // the text after. Convert.ToInt64 throws when the Today text is not a
                            // whole number.
                            int iSplitIndex = strTmpLine.IndexOf("= ");
                            if (iSplitIndex != -1)
                            {
                                string strKey = strTmpLine.Substring(0, iSplitIndex);
                                string strData = strTmpLine.Substring(iSplitIndex + 2);
                                if (strKey == "Today")
                                {
                                    DateTicks = Convert.ToInt64(strData);
                                }
                                else if (strKey == "Erase")
                                {
                                    gErase = strData;
                                }
                            }
                        }
                    }
                    sr.Close();
                }
                // Setting Checked raises CheckedChanged only when the state changes. From
                // unchecked, the write branch runs: the DateTicks and gErase just read are
                // replaced by a fresh reading, and a new CSV row is appended. When the box was
                // already checked, the ini's values stay and nothing is written.
                if (blRecording)
                {
                    CK_HMDB.Checked = true;
                }
                else
                {
                    // A disk not recording, or never recorded, clears the box that another disk
                    // left checked; bIniBusy keeps that from writing this disk's ini.
                    bIniBusy = true; CK_HMDB.Checked = false; bIniBusy = false;
                }
            }
        }
        #endregion
        /// <summary>
        /// Shows an estimated lifespan of 3000 / iErase days, split into 365-day years and
        /// remaining days. Zero, and any result above 1826 days, show dashes instead.
        /// </summary>
        public void ShowLife(int iErase)
        {
            if (iErase==0)
            {
                Value_Year.Text = "----"; Value_Day.Text = "---";
            }
            else
            {
                // Integer division: iErase 2 gives 1500 days, shown as 4 years and 40 days. iErase
                // 1 gives 3000, over the 1826 limit, so among positive counts only 1 shows dashes.
                // A count above 3000 gives 0 years and 0 days.
                int LifeD = 3000 / iErase;
                if(LifeD>365*5+1)
                {
                    Value_Year.Text = "----"; Value_Day.Text = "---";
                }
                else
                {
                    int year,day;
                    day = LifeD % 365;
                    year = LifeD / 365;
                    Value_Year.Text = year.ToString();
                    Value_Day.Text = day.ToString();
                }                
            }
        }
    }
}
