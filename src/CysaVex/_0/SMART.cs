/*
 * Builds a WinForms view of a disk's SMART attributes and identify data, and exports either grid
 * to a file. The constructor places a notice overlay, two read-only grids and two clickable icons
 * on a host panel. Refresh then either raises the overlay or calls ShowSMART. ShowSMART picks a
 * Controller rule from PelvanexRules and fills both grids from the ATACommand's raw buffers, using
 * the NVMe or ATA layout. Each icon click writes the grid that ShowSMART last bound to an .xls
 * file through Excel COM, and offers a CSV save when that path throws. The two grid fields are the
 * only state that the display and export paths share.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Data;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;


namespace CysaVex._0
{
    class SMART
    {
        /// <summary>
        /// Row count of pIdentifyAA that ShowSMART walks. The table holds exactly 95 rows, covering
        /// words 0 through 255 without gaps, so every row is shown.
        /// </summary>
        const Int32 MAX_Identify = 95;


        /// <summary>
        /// Row count of pNVMe_IdentifyAA. The array is declared with this first dimension, so the
        /// compiler requires exactly 97 rows in its initializer, and ShowSMART's loop reads every
        /// one of them.
        /// </summary>
        const Int32 MAX_NVMe_Identify = 97;

        /// <summary>
        /// Grid of SMART attributes. ShowSMART rebinds it on every call, and PB_SMART_Click exports
        /// whatever it holds at that moment; before the first ShowSMART call it has no columns, so
        /// an export writes nothing but an empty sheet or file.
        /// </summary>
        DataGridView DGV_SMART;
        /// <summary>
        /// Grid of identify fields. ShowSMART binds it and PB_Identify_Click exports it, reading
        /// columns and rows by index.
        /// </summary>
        DataGridView DGV_Identify;

        /// <summary>
        /// White overlay that Refresh shows for disks that are not Pelvanex disks. It is added to
        /// the host panel before every other control, and WinForms draws earlier-added controls
        /// above later ones, so while visible it covers the grids and icons.
        /// </summary>
        Panel NotCervozdisk;
        /// <summary>
        /// Rule set whose Controllers list ShowSMART searches to decide which SMART attributes to
        /// list and where in the buffers to read them.
        /// </summary>
        Pelvanex PelvanexRules;


        /// <summary>
        /// Creates and lays out every control once; afterwards only ShowSMART changes them, by
        /// rebinding data and resizing columns. Positions are fixed pixel values chained from the
        /// SMART title: title at y 21, its grid 38 pixels lower at y 59, the identify title 35
        /// pixels below that grid's bottom at y 238, and the identify grid at y 276.
        /// </summary>
        public SMART(Panel tmpPanel, Pelvanex tmpRules)
        {
            PelvanexRules = tmpRules;

            NotCervozdisk = new Panel();
            tmpPanel.Controls.Add(NotCervozdisk);
            // The overlay takes the host panel's size at this moment only; later resizing of the
            // host is not followed.
            NotCervozdisk.Size = tmpPanel.Size;
            NotCervozdisk.BackColor = Color.White;
            NotCervozdisk.Visible = false;

            Label NotCervozdiskLabel = new Label();
            NotCervozdisk.Controls.Add(NotCervozdiskLabel);
            NotCervozdiskLabel.ForeColor = Color.FromArgb(193, 32, 0);
            NotCervozdiskLabel.Text = "This function is only valid for Pelvanex disk";
            NotCervozdiskLabel.Font = new Font("", 12, FontStyle.Regular);
            // Height comes from the font so the one-line notice fits; the label spans the
            // overlay's full width, so centred text lands in the overlay's middle.
            NotCervozdiskLabel.Height = NotCervozdiskLabel.Font.Height;
            NotCervozdiskLabel.TextAlign = ContentAlignment.MiddleCenter;
            NotCervozdiskLabel.Width = NotCervozdisk.Width;
            NotCervozdiskLabel.Location = new Point(0, 8);


            Label L_SMART = new Label();
            tmpPanel.Controls.Add(L_SMART);
            L_SMART.Text = "SMART Information";
            // Doubles the label's default width. The 16-pixel height set next is replaced by the
            // font height once the font is assigned.
            L_SMART.Width = L_SMART.Width * 2;
            L_SMART.Height = 16;
            L_SMART.Font = new Font("Arial", 12, FontStyle.Bold);
            L_SMART.Height = L_SMART.Font.Height;
            L_SMART.ForeColor = Color.FromArgb(3, 80, 141);
            L_SMART.Location = new Point(63, 21);

            DGV_SMART = new DataGridView();
            tmpPanel.Controls.Add(DGV_SMART);
            DGV_SMART.Size = new Size(647, 144);
            // The grid sits 38 pixels below the title's top edge. The icon and the whole identify
            // section are positioned from this grid's location and height, so moving or resizing
            // it shifts everything after it.
            DGV_SMART.Location = new Point(63, L_SMART.Location.Y + 38);
            DGV_SMART.BackgroundColor = Color.White;
            DGV_SMART.AllowDrop = true;
            DGV_SMART.RowHeadersVisible = false;
            DGV_SMART.AllowUserToResizeRows = false;
            DGV_SMART.AllowUserToResizeColumns = false;
            DGV_SMART.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DGV_SMART.ReadOnly = true;
            DGV_SMART.MultiSelect = false;
            DGV_SMART.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            DGV_SMART.AllowUserToAddRows = false;
            DGV_SMART.BorderStyle = BorderStyle.None;
            DGV_SMART.DefaultCellStyle.Font = new Font("Arial", 8);
            // Rows are four pixels taller than the 8-point cell font.
            DGV_SMART.RowTemplate.Height = DGV_SMART.DefaultCellStyle.Font.Height + 4;

            PictureBox PB_SMART = new PictureBox();
            tmpPanel.Controls.Add(PB_SMART);
            PB_SMART.BackgroundImage = CysaVex._0.Properties.Resources.icon_file;
            PB_SMART.Size = CysaVex._0.Properties.Resources.icon_file.Size;
            // Right-aligns the icon with the grid's right edge and puts the icon's bottom 14
            // pixels above the grid's top edge.
            PB_SMART.Location = new Point(DGV_SMART.Location.X + DGV_SMART.Width - PB_SMART.Width, DGV_SMART.Location.Y - 14 - PB_SMART.Height);
            // Clicking this icon exports DGV_SMART.
            PB_SMART.Click += new EventHandler(PB_SMART_Click);



            Label L_IDENTIFY = new Label();
            tmpPanel.Controls.Add(L_IDENTIFY);
            L_IDENTIFY.Text = "Identify Disk Information";
            L_IDENTIFY.Width = L_IDENTIFY.Width * 2;
            L_IDENTIFY.Height = 16;
            L_IDENTIFY.Font = new Font("Arial", 12, FontStyle.Bold);
            L_IDENTIFY.Height = L_IDENTIFY.Font.Height;
            L_IDENTIFY.ForeColor = Color.FromArgb(3, 80, 141);
            // Placed 35 pixels below the SMART grid's bottom edge: 59 + 144 + 35 gives y 238.
            L_IDENTIFY.Location = new Point(63, DGV_SMART.Location.Y + DGV_SMART.Height + 35);

            DGV_Identify = new DataGridView();
            tmpPanel.Controls.Add(DGV_Identify);
            DGV_Identify.Size = new Size(647, 144);
            DGV_Identify.Location = new Point(63, L_IDENTIFY.Location.Y + 38);
            DGV_Identify.BackgroundColor = Color.White;
            DGV_Identify.AllowDrop = true;
            DGV_Identify.RowHeadersVisible = false;
            DGV_Identify.AllowUserToResizeRows = false;
            DGV_Identify.AllowUserToResizeColumns = false;
            DGV_Identify.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DGV_Identify.ReadOnly = true;
            DGV_Identify.MultiSelect = false;
            DGV_Identify.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            DGV_Identify.AllowUserToAddRows = false;
            DGV_Identify.BorderStyle = BorderStyle.None;
            DGV_Identify.DefaultCellStyle.Font = new Font("Arial", 8);
            DGV_Identify.RowTemplate.Height = DGV_Identify.DefaultCellStyle.Font.Height + 4;

            PictureBox PB_Identify = new PictureBox();
            tmpPanel.Controls.Add(PB_Identify);
            PB_Identify.BackgroundImage = CysaVex._0.Properties.Resources.icon_file;
            PB_Identify.Size = CysaVex._0.Properties.Resources.icon_file.Size;
            PB_Identify.Location = new Point(DGV_Identify.Location.X + DGV_Identify.Width - PB_Identify.Width, DGV_Identify.Location.Y - 14 - PB_Identify.Height);
            // Clicking this icon exports DGV_Identify.
            PB_Identify.Click += new EventHandler(PB_Identify_Click);
        }

        /// <summary>
        /// Exports DGV_Identify to a workbook, doing all the Excel work inline instead of through a
        /// helper as the SMART export does. Any exception in the try moves control to the catch,
        /// which quits any Excel started here and offers a CSV save instead. That includes
        /// exceptions from the file dialog, from deleting the old file, from creating Excel and
        /// from writing cells. Cancelling the first dialog writes nothing and offers no CSV.
        /// </summary>
        private void PB_Identify_Click(object sender, EventArgs e)
        {
            Excel.Application xlApp = null;
            try
            {
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Title = "Select file";
                saveDialog.InitialDirectory = ".\\";
                saveDialog.Filter = "xls files (*.*)|*.xls";
                saveDialog.FileName = "Identify.xls";

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    // This runs before the new Excel instance is created and ends at most one
                    // hidden Excel process.
                    KillExcel();
                    //存在，先刪除舊檔
                    if (System.IO.File.Exists(saveDialog.FileName))
                    {
                        // The existing file is removed before Excel is started, so SaveAs writes a
                        // new file. If the delete throws, for example because the file is open
                        // elsewhere, the CSV path runs.
                        System.IO.File.Delete(saveDialog.FileName);
                    }

                    // Creates the Excel COM object from its class ID and casts it to
                    // Excel.Application. If no such server can be created, the exception sends
                    // control to the CSV fallback with xlApp still null.
                    xlApp = (Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

                    // Hidden and with alerts off, Excel shows no window or prompt during the
                    // export. This also leaves it a windowless EXCEL process of the kind KillExcel
                    // matches.
                    xlApp.Visible = false;
                    xlApp.DisplayAlerts = false;
                    var xlWorkBook = xlApp.Workbooks.Add();

                    // Excel collections are 1-based, so index 1 is the new workbook's first sheet.
                    var xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkBook.Worksheets[1];
                    xlWorkSheet.Name = "Identify";

                    //將data內容寫入Excel檔內
                    for (int i = 0; i < DGV_Identify.ColumnCount; i++)
                    {
                        // Headers fill sheet row 1. Grid column i goes to sheet column i + 1
                        // because Excel cells are 1-based.
                        xlWorkSheet.Cells[1, i + 1] = DGV_Identify.Columns[i].HeaderText;


                    }
                    for (int j = 0; j < DGV_Identify.RowCount; j++)
                    {
                        for (int k = 0; k < DGV_Identify.ColumnCount; k++)
                        {
                            // Grid row j lands on sheet row j + 2, below the header, so grid row 0
                            // goes to row 2. Each cell receives the ToString text of its value.
                            xlWorkSheet.Cells[j + 2, k + 1] = DGV_Identify.Rows[j].Cells[k].Value.ToString();
                        }
                    }

                    // Only the file name and the access mode are passed. System.Type.Missing
                    // leaves every other SaveAs option at Excel's own choice.
                    xlWorkBook.SaveAs(saveDialog.FileName, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    // The workbook is closed and Excel quit here when every step above succeeded,
                    // else the catch quits Excel.
                    xlWorkBook.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);
                    xlApp.Quit();
                }

            }
            catch
            {
                // This handles any failure in the Excel path, including one after the workbook was
                // partly written, so a hidden Excel started here is quit first.
                if (xlApp != null) xlApp.Quit();
                // The CSV fallback runs inside the catch, so the exception itself is dropped and
                // the user sees only this second dialog. Cancelling it ends the export with
                // nothing written.
                SaveFileDialog saveDialog2 = new SaveFileDialog();
                saveDialog2.Title = "Select file";
                saveDialog2.InitialDirectory = ".\\";
                saveDialog2.Filter = "csv files (*.*)|*.csv";
                saveDialog2.FileName = "Identify.csv";

                if (saveDialog2.ShowDialog() == DialogResult.OK)
                {
                    //存在，先刪除舊檔
                    if (System.IO.File.Exists(saveDialog2.FileName))
                    {
                        // The old file must go first because FileMode.CreateNew below throws when
                        // the file already exists.
                        System.IO.File.Delete(saveDialog2.FileName);
                    }

                    // A StreamWriter built over a stream without an encoding argument writes
                    // UTF-8.
                    System.IO.StreamWriter objWriter = new System.IO.StreamWriter(System.IO.File.Open(saveDialog2.FileName, System.IO.FileMode.CreateNew));
                    string strLine = "";
                    // Builds the header line with a comma after every name except the last:
                    // columns Item and Description give Item,Description.
                    for (int i = 0; i < DGV_Identify.ColumnCount; i++)
                    {
                        if (i != DGV_Identify.ColumnCount - 1)
                        {
                            strLine = strLine + DGV_Identify.Columns[i].HeaderText + ",";
                        }
                        else
                        {
                            strLine = strLine + DGV_Identify.Columns[i].HeaderText;
                        }
                    }
                    objWriter.WriteLine(strLine);

                    // Writes one line per grid row, joined the same way as the header line.
                    for (int j = 0; j < DGV_Identify.RowCount; j++)
                    {
                        strLine = "";
                        for (int k = 0; k < DGV_Identify.ColumnCount; k++)
                        {
                            if (k != DGV_Identify.ColumnCount - 1)
                            {
                                strLine = strLine + DGV_Identify.Rows[j].Cells[k].Value.ToString() + ",";
                            }
                            else
                            {
                                strLine = strLine + DGV_Identify.Rows[j].Cells[k].Value.ToString();
                            }
                        }
                        objWriter.WriteLine(strLine);
                    }
                    // Closing flushes the buffered text to the file and releases the file handle.
                    objWriter.Close();

                }


            }

        }

        /// <summary>
        /// Ends the first process named exactly "EXCEL" (a case-sensitive match) that shows no
        /// window, as an export's hidden Excel, and stops; a user's Excel is left alone. Kill does
        /// not let that process save its work.
        /// </summary>
        private void KillExcel()
        {
            foreach (Process P in Process.GetProcesses())
            {
                if (P.ProcessName == "EXCEL" && P.MainWindowHandle == IntPtr.Zero)
                {
                    P.Kill();
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the SMART grid to a new workbook at FileName. Exceptions are not caught here and
        /// reach PB_SMART_Click; Excel, once started, is quit either way.
        /// </summary>
        void SMARTSaveExcelVer(string FileName)
        {
            // Runs before this method's own Excel is created, so it can only end an older hidden
            // instance.
            KillExcel();
            //存在，先刪除舊檔
            if (System.IO.File.Exists(FileName))
            {
                // Removed so that SaveAs creates a fresh file. If the delete throws, the exception
                // reaches PB_SMART_Click, which then offers CSV.
                System.IO.File.Delete(FileName);
            }

            Excel.Application xlApp;
            // Created outside the try. If creation throws, there is no instance to quit and the
            // exception goes straight to the caller's catch.
            xlApp = (Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

            try
            {
                xlApp.Visible = false;
                xlApp.DisplayAlerts = false;
                var xlWorkBook = xlApp.Workbooks.Add();

                var xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkBook.Worksheets[1];
                // Sheet name written into the saved SMART workbook.
                xlWorkSheet.Name = "S.M.A.R.T.";

                //將data內容寫入Excel檔內
                for (int i = 0; i < DGV_SMART.ColumnCount; i++)
                {
                    xlWorkSheet.Cells[1, i + 1] = DGV_SMART.Columns[i].HeaderText;

                }
                for (int j = 0; j < DGV_SMART.RowCount; j++)
                {
                    for (int k = 0; k < DGV_SMART.ColumnCount; k++)
                    {
                        // Same layout as the identify export: headers on row 1 and grid row j on
                        // sheet row j + 2.
                        xlWorkSheet.Cells[j + 2, k + 1] = DGV_SMART.Rows[j].Cells[k].Value.ToString();
                    }
                }

                xlWorkBook.SaveAs(FileName, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                xlWorkBook.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);
            }
            finally
            {
                // Quits Excel whether the writing and saving succeeded or threw, so no hidden
                // instance from this export stays running.
                xlApp.Quit();
            }
        }

        /// <summary>
        /// Exports DGV_SMART, first as an Excel workbook through SMARTSaveExcelVer. Any exception
        /// from the first dialog or from that helper leads to the CSV dialog in the catch. Excel
        /// cleanup happens in the helper's finally block, not here.
        /// </summary>
        private void PB_SMART_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Title = "Select file";
                saveDialog.InitialDirectory = ".\\";
                saveDialog.Filter = "xls files (*.*)|*.xls";
                saveDialog.FileName = "SMART.xls";

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    SMARTSaveExcelVer(saveDialog.FileName);
                }

            }
            catch
            {
                // This CSV fallback writes the same format as the identify export: a comma-joined
                // header line, then one comma-joined line per grid row.
                SaveFileDialog saveDialog2 = new SaveFileDialog();
                saveDialog2.Title = "Select file";
                saveDialog2.InitialDirectory = ".\\";
                saveDialog2.Filter = "csv files (*.*)|*.csv";
                saveDialog2.FileName = "SMART.csv";

                if (saveDialog2.ShowDialog() == DialogResult.OK)
                {
                    //存在，先刪除舊檔
                    if (System.IO.File.Exists(saveDialog2.FileName))
                    {
                        // Required because FileMode.CreateNew below throws if the file exists.
                        System.IO.File.Delete(saveDialog2.FileName);
                    }

                    // The file is created fresh and written as UTF-8 through the StreamWriter,
                    // which the Close call after the loops flushes and releases.
                    System.IO.StreamWriter objWriter = new System.IO.StreamWriter(System.IO.File.Open(saveDialog2.FileName, System.IO.FileMode.CreateNew));
                    string strLine = "";
                    for (int i = 0; i < DGV_SMART.ColumnCount; i++)
                    {
                        if (i != DGV_SMART.ColumnCount - 1)
                        {
                            strLine = strLine + DGV_SMART.Columns[i].HeaderText + ",";
                        }
                        else
                        {
                            strLine = strLine + DGV_SMART.Columns[i].HeaderText;
                        }
                    }
                    objWriter.WriteLine(strLine);

                    for (int j = 0; j < DGV_SMART.RowCount; j++)
                    {
                        strLine = "";
                        for (int k = 0; k < DGV_SMART.ColumnCount; k++)
                        {
                            if (k != DGV_SMART.ColumnCount - 1)
                            {
                                strLine = strLine + DGV_SMART.Rows[j].Cells[k].Value.ToString() + ",";
                            }
                            else
                            {
                                strLine = strLine + DGV_SMART.Rows[j].Cells[k].Value.ToString();
                            }
                        }
                        objWriter.WriteLine(strLine);
                    }
                    objWriter.Close();

                }

            }
        }

        #region Identify

        /// <summary>
        /// ATA identify layout. Each row holds the first word index, the label shown in the Item
        /// column and the field length in words. Rows are contiguous, since each start plus its
        /// length gives the next start (10 + 10 = 20), and they end at word 255. ShowSMART
        /// therefore reads 256 words, which are bytes 0 to 511 of the identify buffer. Unlike the
        /// NVMe table, this is an instance field.
        /// </summary>
        string[,] pIdentifyAA = new string[,] {
                        {"0" , "Word 0: General configuration", "1"  },            {"1" , "Word 1: Obsolete", "1"  },
            {"2" , "Word 2: Specific configuration", "1"  },            {"3" , "Word 3:  Word 3: Obsolete", "1"  },

            {"4" , "Word (4:5): Retired", "2"  },            {"6" , "Word 6: Obsolete", "1"  },
            {"7" , "Word (7:8): Reserved for CFA", "2"  },            {"9" , "Word 9: Retired", "1"  },

            {"10" , "Word (10:19): Serial number", "10" },            {"20" , "Word (20:21): Retired", "2"   },
            {"22" , "Word 22: Obsolete", "1"  },             {"23" , "Word (23:26): Firmware revision", "4"   },

            {"27" , "Word (27:46): Model number", "20"  },            {"47" , "Word 47: R/W Multiple Sector Count", "1"  },
            {"48" , "Word 48: Trusted Computing Feature Set", "1"  },            {"49" , "Word 49: LBA and MWDMA modes supported", "1"  },
            {"50" , "Word 50: Capabilities", "1"  },            {"51" , "Word (51:52): Obsolete", "2"  },
            {"53" , "Word 53: Field Validity", "1"  },            {"54" , "Word (54:58): Obsolete", "5"  },
            {"59" , "Word 59: Sanitize and Multiple sectors setting", "1"  },            {"60" , "Word (60:61): ATA-Total number of sectors addressable in LBA mode", "2"  },
            {"62" , "Word 62: Obsolete", "1"  },            {"63" , "Word 63: MW-DMA Transfer Modes", "1"  },

            {"64" , "Word 64: Advanced PIO Transfer Modes supported", "1"  },            {"65" , "Word 65: Minimum MDMA Transfer Cycle Time", "1"  },
            {"66" , "Word 66: Recommended MDMA Transfer Cycle Time", "1"  },            {"67" , "Word 67: Minimum PIO transfer cycle time without flow control", "1"  },
            {"68" , "Word 68: Minimum PIO transfer cycle time with IORDY", "1"  },            {"69" , "Word 69: Additional Supported", "1"  },
            {"70" , "Word (70:74): Reserved", "5"  },

            {"75" , "Word 75: Queue Depth", "1"  },            {"76" , "Word 76: SATA Capabilities", "1"  },
            {"77" , "Word 77: Serial ATA Additional Capabilities", "1"  },            {"78" , "Word 78: SATA Features Supported", "1"  },
            {"79" , "Word 79: SATA Features Enabled", "1"  },            {"80" , "Word 80: Major version number", "1"  },
            {"81" , "Word 81: Minor version number", "1"  },            {"82" , "Word 82: Commands and feature sets supported #1", "1"  },
            {"83" , "Word 83: Commands and feature sets supported #2", "1"  },            {"84" , "Word 84: Commands and feature sets supported #3", "1"  },
            {"85" , "Word 85: Commands and feature sets enabled #1", "1"  },            {"86" , "Word 86: Commands and feature sets enabled #2", "1"  },
            {"87" , "Word 87: Commands and feature sets enabled #3", "1"  },            {"88" , "Word 88: ATA - UDMA modes supported and selected", "1"  },

            {"89" , "Word 89: Time required for Security Erase Unit completion", "1"  },            {"90" , "Word 90: Time required to Enhanced Security Erase Unit completion", "1"  },
            {"91" , "Word 91: Current Advanced power management value (APM)", "1"  },            {"92" , "Word 92: Master Password Identifier", "1"  },
            {"93" , "Word 93: COMRESET Result", "1"  },            {"94" , "Word 94: Obsolete", "1"  },
            {"95" , "Word 95: Stream Min Request Size", "1"  },            {"96" , "Word 96: Streaming Xfer Time-DMA", "1"  },
            {"97" , "Word 97: Streaming Access Latency", "1"  },            {"98" , "Word (98:99): Streaming Perf Granularity", "2"  },

            {"100" , "Word (100:103): 48-bit # of LBA's", "4"  },            {"104" , "Word 104: Streaming Xfer Time-PIO", "1"  },
            {"105" , "Word 105: Max # 512-byte blocks in LBA Range Entries", "1"  },            {"106" , "Word 106: Physical Sector Size/Logical", "1"  },
            {"107" , "Word 107: Inter-Seek Delay for ISO7779", "1"  },            {"108" , "Word (108:111): World wide name", "4"  },
            {"112" , "Word (112:115): Reserved", "4"  },            {"116" , "Word 116: Obsolete", "1"  },
            {"117" , "Word (117:118): Logical Sector Size", "2"  },            {"119" , "Word 119: Commands and feature sets supported #4", "1"  },

            {"120" , "Word 120: Commands and feature sets enabled", "1"  },            {"121" , "Word (121:126): Reserved", "6"  },
            {"127" , "Word 127: Obsolete", "1"  },            {"128" , "Word 128: Security status", "1"  },
            {"129" , "Word (129:159): Vendor specific", "31"  },            {"160" , "Word (160:167): CFA-Reserved for assignment by the CFA", "8"  },
            {"168" , "Word 168: Device Nominal Form Factor", "1"  },            {"169" , "Word 169: DATA SET MANAGEMENT", "1"  },
            {"170" , "Word (170:173): Additional Product Identifier String", "4"  },            {"174" , "Word (174:175): Reserved", "2"  },
            {"176" , "Word (176:205): Current Media Serial Number", "30"  },            {"206" , "Word 206: SCT Command Transport", "1"  },

            {"207" , "Word (207:208): Reserved for CE-ATA", "2"  },            {"209" , "Word 209: Alignment-Logical within Physical Block", "1"  },
            {"210" , "Word (210:211): Wr/Rd/Vfy Sector Count Mode 3", "2"  },            {"212" , "Word (212:213): Wr/Rd/Vfy Sector Count Mode 2", "2"  },
            {"214" , "Word (214:216): Obsolete", "3"  },            {"217" , "Word 217: Nominal Media Rotation Rate", "1"  },
            {"218" , "Word 218: Reserved", "1"  },            {"219" , "Word 219: Obsolete", "1"  },
            {"220" , "Word 220: Wr/Rd/Vfy Feature Set-Current Mode", "1"  },            {"221" , "Word 221: Reserved", "1"  },
            {"222" , "Word 222: Transport Major Version Number", "1"  },            {"223" , "Word 223: Transport Minor Version Number", "1"  },

            {"224" , "Word (224:229): Reserved", "6"  },
            {"230" , "Word (230:233): Extended number of User Addressable Sectors (Qword)", "4"  },            {"234" , "Word 234: Min Sector Count for DL Microcode Mode 3", "1"  },
            {"235" , "Word 235: Max Sector Count for DL Microcode Mode 3", "1"  },            {"236" , "Word (236:254): Reserved", "19"  },
            {"255" , " Word 255: Integrity Word-Checksum", "1"  }
        };
        #endregion

        #region NVMe

        /// <summary>
        /// NVMe identify layout in bytes, with start offset, label and length in each row. Rows run
        /// contiguously from 0 and end with 3072 + 1024, so every row can be read only if the
        /// identify buffer holds at least 4096 bytes.
        /// </summary>
        static string[,] pNVMe_IdentifyAA = new string[MAX_NVMe_Identify, 3] {
                        {"0" , "PCI Vendor ID(VID)", "2"  },            {"2" , "PCI Subsystem Vendor ID (SSVID)", "2"  },
            {"4" , "Serial Number(SN)", "20"  },            {"24" , "Model Number (MN)", "40"  },

            {"64" , "Firmware Revision (FR)", "8"  },            {"72" , "Recommended Arbitration Burst (RAB)", "1"  },
            {"73" , "IEEE OUI Identifer (IEEE)", "3"  },            {"76" , "Controller Muti-Path I/O and Namespace Sharing Capabilities (CMIC)", "1"  },
            {"77" , "Maximum Data Transfer Size (MDTS)", "1"  },            {"78" , "Controller ID (CNTLID)", "2"  },
            {"80" , "Version (VER)", "4"  },

            {"84" , "RTD3 Resume Latency", "4"  },            {"88" , "RTD3 Entry Latency (RTD3E)", "4"  },
            {"92" , "Optional Asynchronous Events Supported (OAES)", "4"  },            {"96" , "Controller Attributes (CTRATT)", "4"  },

            {"100" , "Reserved", "12"  },            {"112" , "FRU Globally Unique Identifer (FGUID)", "16"  },

            {"128" , "Reserved", "112"  },            {"240" , "Refer to the NVMe Management Interface Specification for definition", "16"  },

            {"256" , "Optional Admin Command Support (OACS)", "2"  },            {"258" , "Abort Command Limit (ACL)", "1"  },
            {"259" , "Asynchronous Event Request Limit (AERL)", "1"  },            {"260" , "Firmware Updates (FRMW)", "1"  },
            {"261" , "Log Page Attributes (LPA)", "1"  },            {"262" , "Error Log Page Entries (ELPE)", "1"  },
            {"263" , "Number of Power States Support (NPSS)", "1"  },            {"264" , "Admin Vendor Specific Command Configuration (AVSCC)", "1"  },
            {"265" , "Autonomous Power State Transition Attributes (APSTA)", "1"  },            {"266" , "Warning Composite Temperature Threshold (WCTEMP)", "2"  },
            {"268" , "Critical Composite Temperature Threshold (CCTEMP)", "2"  },            {"270" , "Maxinum Time for Firmware Activation (MTFA)", "2"  },
            {"272" , "Host Memory Buffer Preferred Size (HMPRE)", "4"  },            {"276" , "Host Memory Buffer Minimum Size (HMMIN)", "4"  },
            {"280" , "Total NVM Capacity (TNVMCAP)", "16"  },            {"296" , "Unallocated NVM Capacity (UNVMCAP)", "16"  },
            {"312" , "Replay Protected Memory Block Support (RPMBS)", "4"  },            {"316" , "Extended Device Self-test Time (EDSIT)", "2"  },
            {"318" , "Device Self-test Options (DSTO)", "1"  },            {"319" , "Firmware Update Granularity (FWUG)", "1"  },
            {"320" , "Keep Alive Support (KAS)", "2"  },            {"322" , "Host Controlled Thermal Management Attributes (HCTMA)", "2"  },
            {"324" , "Minimum Thermal Management Temperature (MNTMT)", "2"  },            {"326" , "Maximum Thermal Management Temperature (MXTMT)", "2"  },
            {"328" , "Sanitize Capabilities (SANICAP)", "4"  },            {"332" , "Reserved", "180"  },

            {"512" , "Submission Queue Enty Size (SQES)", "1"  },            {"513" , "Completion Queue Entry Size (CQES)", "1"  },
            {"514" , "Maximum Qutstanding Commands (MAXCMD)", "2"  },            {"516" , "Number of Namespaces (NN)", "4"  },
            {"520" , "Optional NVM Command Support (ONCS)", "2"  },            {"522" , "Fused Operation Support(FUSES)", "2"  },
            {"524" , "Format NVM Attributes (FNA)", "1"  },            {"525" , "Volatile Write Cache (VWC)", "1"  },
            {"526" , "Atomic Write Unit Normal (AWUN)", "2"  },            {"528" , "Atomic Write Unit Power Fail (AWUPF)", "2"  },
            {"530" , "NVM Vendor Specific Command Configuration (NVSCC)", "1"  },            {"531" , "Reserved", "1"  },
            {"532" , "Atomic Compare & Write Unit (ACWU)", "2"  },            {"534" , "Reserved", "2"  },
            {"536" , "SGL Support (SGLS)", "4"  },            {"540" , "Reserved", "228"  },

            {"768" , "NVM Subsystem NVMe Qualified Name (SUBNQN)", "256"  },            {"1024" , "Reserved", "768"  },

            {"1792" , "Refer to the NVMe over Fabrics specification", "256"  },

            {"2048" , "Power State 0 Descriptor (PSD0)", "32"  },            {"2080" , "Power State 1 Descriptor (PSD1)", "32"  },
            {"2112" , "Power State 2 Descriptor (PSD2)", "32"  },            {"2144" , "Power State 3 Descriptor (PSD3)", "32"  },
            {"2176" , "Power State 4 Descriptor (PSD4)", "32"  },            {"2208" , "Power State 5 Descriptor (PSD5)", "32"  },
            {"2240" , "Power State 6 Descriptor (PSD6)", "32"  },            {"2272" , "Power State 7 Descriptor (PSD7)", "32"  },
            {"2304" , "Power State 8 Descriptor (PSD8)", "32"  },            {"2336" , "Power State 9 Descriptor (PSD9)", "32"  },
            {"2368" , "Power State 10 Descriptor (PSD10)", "32"  },            {"2400" , "Power State 11 Descriptor (PSD11)", "32"  },

            {"2432" , "Power State 12 Descriptor (PSD12)", "32"  },            {"2464" , "Power State 13 Descriptor (PSD13)", "32"  },
            {"2496" , "Power State 14 Descriptor (PSD14)", "32"  },            {"2528" , "Power State 15 Descriptor (PSD15)", "32"  },
            {"2560" , "Power State 16 Descriptor (PSD16)", "32"  },            {"2592" , "Power State 17 Descriptor (PSD17)", "32"  },
            {"2624" , "Power State 18 Descriptor (PSD18)", "32"  },            {"2656" , "Power State 19 Descriptor (PSD19)", "32"  },
            {"2688" , "Power State 20 Descriptor (PSD20)", "32"  },            {"2720" , "Power State 21 Descriptor (PSD21)", "32"  },
            {"2752" , "Power State 22 Descriptor (PSD22)", "32"  },            {"2784" , "Power State 23 Descriptor (PSD23)", "32"  },

            {"2816" , "Power State 24 Descriptor (PSD24)", "32"  },            {"2848" , "Power State 25 Descriptor (PSD25)", "32"  },
            {"2880" , "Power State 26 Descriptor (PSD26)", "32"  },            {"2912" , "Power State 27 Descriptor (PSD27)", "32"  },
            {"2944" , "Power State 28 Descriptor (PSD28)", "32"  },            {"2976" , "Power State 29 Descriptor (PSD29)", "32"  },
            {"3008" , "Power State 30 Descriptor (PSD30)", "32"  },            {"3040" , "Power State 31 Descriptor (PSD31)", "32"  },

            {"3072" , "Vendor Specific", "1024"  }
        };
        #endregion

        #region Show

        /// <summary>
        /// Only Pelvanex disks are read. For any other disk, the grids keep their previous content
        /// behind the notice.
        /// </summary>
        public void Refresh(ATACommand tmpDisk)
        {
            if (tmpDisk.IsPelvanexDisk)
            {
                NotCervozdisk.Visible = false;
                // The overlay is hidden before ShowSMART refills the grids that it had been
                // covering.
                ShowSMART(tmpDisk);

            }
            else
            {
                NotCervozdisk.Visible = true;

            }
        }

        /// <summary>
        /// Rebuilds both grids from the disk's buffers on each call. It first picks a Controller
        /// rule. It then builds an eight-column SMART table, from bNVMeSMART for the NVMe interface
        /// or from bSMART and bTHRESHOLDS otherwise, binds it and sizes its columns. Last it builds
        /// the identify table from the NVMe or ATA layout table. Binding a new DataTable discards
        /// the old rows and regenerates the columns, so widths and styles are applied again after
        /// each binding.
        /// </summary>
        public void ShowSMART(ATACommand tmpCommand)
        {

            // Column order is fixed and later code writes by index: 0 ID, 1 name, 2 threshold, 3
            // value, 4 worst, 5 status, 6 raw decimal, 7 raw hex.
            DataTable DT = new DataTable();
            DT.Columns.Add("ID");
            DT.Columns.Add("Attribute name");
            DT.Columns.Add("Threshold");
            DT.Columns.Add("Value");
            DT.Columns.Add("Worst");
            DT.Columns.Add("Status");
            DT.Columns.Add("Raw Data");
            DT.Columns.Add("Raw Hex");


            // If no entry matches, this default Controller is used. Neither branch then adds rows,
            // as its SMARTS list is null.
            Controller Ctrler = new Controller();

            // Rules are tried in list order. A rule with a FW string matches by firmware prefix
            // and ends the search; a rule with only a controller Value matches by controller-name
            // prefix.
            foreach (Controller tmpCtrler in PelvanexRules.Controllers)
            {

                if (tmpCtrler.FW != "")
                {
                    // Skips this rule unless the disk firmware starts with the rule's FW, meaning
                    // IndexOf returns 0. A rule whose FW is exactly SBF has one more condition.
                    // The attribute ID held in its Erase field, looked up in bSMART with length 6
                    // at offset 2, must not come back empty. An empty result is also what the ATA
                    // branch below uses to drop an attribute.
                    if (!((tmpCommand.FW.IndexOf(tmpCtrler.FW) == 0) && !((tmpCtrler.FW == "SBF" && ATACommand.GetSMARTInfoEx(tmpCommand.bSMART, tmpCtrler.Erase, 6, 2) == ""))))
                    {
                        continue;

                    }
                    Ctrler = tmpCtrler;
                    break;
                }
                else if (tmpCtrler.Value != null && tmpCtrler.Value != "")
                {
                    // Controller-name matches do not break, so a later name match replaces an
                    // earlier one. A later FW match still takes over and stops the loop, which
                    // makes the order of PelvanexRules.Controllers significant.
                    if ((tmpCommand.Controller.IndexOf(tmpCtrler.Value) == 0) && tmpCommand.Controller != "")
                    {
                        Ctrler = tmpCtrler;
                    }
                }
            }

            {

                // The NVMe path reads each attribute straight from bNVMeSMART by position. It uses
                // no threshold or worst data.
                if (tmpCommand.iInterFace == ATACommand.INTERFACE_NVMe && Ctrler.SMARTS != null)
                {
                    for (int i = 0; i < Ctrler.SMARTS.Count; i++)
                    {
                        SMARTInfo tmpSmartInfo = Ctrler.SMARTS[i];
                        // Entries with ID F are left out of the NVMe table; the ATA branch below
                        // does not filter them.
                        if (tmpSmartInfo.ID != "F")
                        {
                            DataRow Row = DT.NewRow();

                            string strID = tmpSmartInfo.ID;
                            string strAttributeName = tmpSmartInfo.Name;
                            // StartBit is used here as the first position passed to GetIndexValue,
                            // with no default. The ATA branch instead replaces a zero StartBit
                            // with 4.
                            int iSt = tmpSmartInfo.StartBit;
                            int iLen = tmpSmartInfo.Length;

                            Row[0] = strID;
                            Row[1] = strAttributeName;

                            try
                            {
                                string strRawHex = "";
                                // Reads positions from iSt + iLen - 1 down to iSt, so the highest
                                // position's text comes first: with iSt 2 and iLen 2 the order is
                                // 3, then 2. The joined text is then parsed as hex.
                                for (int j = 0; j < iLen; j++)
                                {
                                    strRawHex += ATACommand.GetIndexValue(tmpCommand.bNVMeSMART, iSt + iLen - 1 - j, 1, 1, "0");
                                }
                                // The Value column holds the number in decimal, and Raw Data holds
                                // it padded to at least eight digits: hex 012C gives 300 and
                                // 00000300. Empty text (iLen 0), non-hex text or more than 16 hex
                                // digits makes Parse throw, and control lands in the catch.
                                Row[3] = UInt64.Parse(strRawHex, System.Globalization.NumberStyles.AllowHexSpecifier);
                                Row[6] = UInt64.Parse(strRawHex, System.Globalization.NumberStyles.AllowHexSpecifier).ToString().PadLeft(8, '0');
                                // Raw hex is padded to eight digits unless it is already longer,
                                // so 012C shows as 0000012C.
                                if (strRawHex.Length > 8)
                                {
                                    Row[7] = strRawHex;
                                }
                                else
                                {
                                    Row[7] = strRawHex.PadLeft(8, '0');
                                }
                            }
                            catch
                            {
                                // On a parse failure only the Value cell is set; Raw Data and Raw
                                // Hex stay unset for this row.
                                Row[3] = "ERR";
                            }
                            // NVMe rows carry no threshold, worst or status data, so these three
                            // columns always read N/A.
                            Row[2] = "N/A";
                            Row[4] = "N/A";
                            Row[5] = "N/A";

                            DT.Rows.Add(Row);

                        }
                    }
                }
                else if (Ctrler.SMARTS != null)
                {
                    // ATA path. Every rule entry, ID F included, is looked up in bSMART, and only
                    // entries that the lookup returns become rows.
                    for (int i = 0; i < Ctrler.SMARTS.Count; i++)
                    {

                        SMARTInfo tmpSmartInfo = Ctrler.SMARTS[i];

                        DataRow Row = DT.NewRow();
                        string strID = tmpSmartInfo.ID;
                        string strAttributeName = tmpSmartInfo.Name;
                        int iLen = tmpSmartInfo.Length;

                        // A StartBit of 0 is treated as unset, and offset 4 is used instead.
                        int iSt = 4;
                        if (tmpSmartInfo.StartBit != 0)
                        {
                            iSt = tmpSmartInfo.StartBit;
                        }

                        Row[0] = strID;
                        Row[1] = strAttributeName;
                        // An empty result leaves this entry out of the table, and nothing else is
                        // read for it.
                        string strTargetCurrent = ATACommand.GetSMARTInfoEx(tmpCommand.bSMART, strID, iLen, iSt);

                        if (strTargetCurrent != "")
                        {

                            UInt64 s4TargetValue_current = UInt64.Parse(strTargetCurrent, System.Globalization.NumberStyles.AllowHexSpecifier);

                            // Firmware starting with A00 gets special handling for attributes A7
                            // and AF. All other firmware, and all other IDs, show the parsed value
                            // with status OK.
                            if (tmpCommand.FW.IndexOf("A00") == 0)
                            {
                                if (strID == "A7")
                                {
                                    // For A7, a value of exactly 3 gives status Read Only and any
                                    // other value gives Normal. The Value column holds the same
                                    // number either way.
                                    if (s4TargetValue_current == 3)
                                    {
                                        Row[3] = s4TargetValue_current.ToString();
                                        Row[5] = "Read Only";
                                    }
                                    else 
                                    {
                                        Row[3] = s4TargetValue_current.ToString();
                                        Row[5] = "Normal";
                                    }
                                }
                                else if (strID == "AF")
                                {
                                    // For AF the value is re-read as one byte at offset 2,
                                    // replacing the longer read. Because strTargetCurrent and
                                    // s4TargetValue_current are overwritten, Raw Data and Raw Hex
                                    // below also show this one-byte value.
                                    strTargetCurrent = ATACommand.GetSMARTInfoEx(tmpCommand.bSMART, strID, 1, 2);
                                    s4TargetValue_current = UInt32.Parse(strTargetCurrent, System.Globalization.NumberStyles.AllowHexSpecifier);
                                    Row[3] = s4TargetValue_current.ToString();
                                    Row[5] = "OK";
                                }
                                else
                                {
                                    Row[3] = s4TargetValue_current.ToString();
                                    Row[5] = "OK";
                                }
                            }
                            else
                            {
                                Row[3] = s4TargetValue_current.ToString();
                                Row[5] = "OK";
                            }

                            // Raw Data is the decimal value padded to at least eight digits: 300
                            // becomes 00000300.
                            Row[6] = s4TargetValue_current.ToString().PadLeft(8, '0');
                            // Raw Hex is the looked-up hex text, padded to eight digits unless it
                            // is already longer.
                            if (strTargetCurrent.Length > 8)
                            {
                                Row[7] = strTargetCurrent;
                            }
                            else
                            {
                                Row[7] = strTargetCurrent.PadLeft(8, '0');
                            }

                            // Worst is one byte, read at offset 3 for A00 firmware and at offset 2
                            // otherwise.
                            if (tmpCommand.FW.IndexOf("A00") == 0)
                            {
                                strTargetCurrent = ATACommand.GetSMARTInfoEx(tmpCommand.bSMART, strID, 1, 3);
                            }
                            else
                            {
                                strTargetCurrent = ATACommand.GetSMARTInfoEx(tmpCommand.bSMART, strID, 1, 2);
                            }
                            s4TargetValue_current = UInt32.Parse(strTargetCurrent, System.Globalization.NumberStyles.AllowHexSpecifier);
                            Row[4] = s4TargetValue_current.ToString();

                            // Threshold is one byte read from bTHRESHOLDS at offset 0 for the same
                            // ID.
                            strTargetCurrent = ATACommand.GetSMARTInfoEx(tmpCommand.bTHRESHOLDS, strID, 1, 0);
                            s4TargetValue_current = UInt32.Parse(strTargetCurrent, System.Globalization.NumberStyles.AllowHexSpecifier);
                            Row[2] = s4TargetValue_current.ToString();//THRESHOLD

                            DT.Rows.Add(Row);
                        }
                    }


                }

                // Binding autogenerates one grid column per DataTable column, in the order added
                // above. The index-based widths and styles below depend on that order.
                DGV_SMART.DataSource = DT;

                // Splits the grid into ten width units after leaving room for a vertical scroll
                // bar. With a 17-pixel bar, width is (647 - 17) / 10 - 1 = 62. ID then gets half a
                // unit (31), the name three and a half units (217), and each of the six other
                // columns one unit, 620 pixels in all.
                Int32 width = (DGV_SMART.Width - SystemInformation.VerticalScrollBarWidth) / 10 - 1;
                for (int i = 0; i < DGV_SMART.Columns.Count; i++)
                {
                    DGV_SMART.Columns[i].Width = width;

                    // Sorting is off, so rows keep the order of the rule's SMARTS list.
                    DGV_SMART.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;

                }
                DGV_SMART.Columns[0].Width = width / 2;
                DGV_SMART.Columns[1].Width = width * 3 + width / 2;

                for (int i = 0; i < DGV_SMART.Columns.Count; i++)
                {
                    // Header cells use a 7-point font, one point smaller than the data cells.
                    DGV_SMART.Columns[i].HeaderCell.Style.Font = new Font("Arial", 7, FontStyle.Regular);
                }
                DGV_SMART.Columns[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                DGV_SMART.Columns[1].DefaultCellStyle.ForeColor = Color.FromArgb(48, 80, 141);
                DGV_SMART.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                DGV_SMART.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                DGV_SMART.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                DGV_SMART.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                DGV_SMART.Columns[5].DefaultCellStyle.ForeColor = Color.FromArgb(48, 80, 141);
                DGV_SMART.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                DGV_SMART.Columns[6].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                DGV_SMART.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                #region Identify

                // Identify table: Item holds the layout label and Description holds the formatted
                // field value.
                DataTable DTIdentify = new DataTable();
                DTIdentify.Columns.Add("Item");
                DTIdentify.Columns.Add("Description");


                // The interface decides both the layout table (NVMe byte offsets or ATA word
                // indexes) and the buffer that is read (bNVMeIdentify or bIdentify).
                if (tmpCommand.iInterFace == ATACommand.INTERFACE_NVMe)
                {

                    for (int i = 0; i < MAX_NVMe_Identify; i++)
                    {
                        DataRow Row = DTIdentify.NewRow();
                        Row[0] = pNVMe_IdentifyAA[i, 1];

                        // Offsets and lengths are stored as strings in the layout table and parsed
                        // on every row.
                        int idd = Int32.Parse(pNVMe_IdentifyAA[i, 0]);
                        int ilen = Int32.Parse(pNVMe_IdentifyAA[i, 2]);




                        // Offsets 4, 24 and 64 are the serial number, model number and firmware
                        // revision rows of the NVMe table, and they are shown as ASCII text. Every
                        // other field is shown as hex with a 0x prefix.
                        switch (idd)
                        {
                            case 4:
                            case 24:
                            case 64:
                                Row[1] = PrintNVMeIdentify(tmpCommand.bNVMeIdentify, idd, ilen, 1);
                                break;
                            default:
                                // In hex mode bytes come out highest offset first: byte 0x34 at
                                // offset 0 and 0x12 at offset 1 give 0x1234.
                                Row[1] = "0x" + PrintNVMeIdentify(tmpCommand.bNVMeIdentify, idd, ilen, 0);
                                break;
                        }
                        DTIdentify.Rows.Add(Row);
                    }
                }
                else
                {

                    for (int i = 0; i < MAX_Identify; i++)
                    {
                        DataRow Row = DTIdentify.NewRow();
                        Row[0] = pIdentifyAA[i, 1];

                        int idd = Int32.Parse(pIdentifyAA[i, 0]);
                        int ilen = Int32.Parse(pIdentifyAA[i, 2]);



                        // Word indexes 10, 23 and 27 are the serial number, firmware revision and
                        // model number rows of the ATA table and are shown as ASCII; the rest are
                        // shown as 0x-prefixed hex. The word index times two gives the byte
                        // offset, so word 27 starts at byte 54 and its 20 words span 40 bytes.
                        switch (idd)
                        {
                            case 10:
                            case 23:
                            case 27:
                                Row[1] = PrintIdentify(tmpCommand.bIdentify, idd * 2, ilen, 1);
                                break;
                            default:
                                Row[1] = "0x" + PrintIdentify(tmpCommand.bIdentify, idd * 2, ilen, 0);
                                break;
                        }



                        DTIdentify.Rows.Add(Row);
                    }
                }
                DGV_Identify.DataSource = DTIdentify;

                // Two equal columns share the grid's width after the scroll-bar allowance, each
                // one pixel narrower than half.
                width = (DGV_Identify.Width - SystemInformation.VerticalScrollBarWidth) / 2 - 1;
                for (int i = 0; i < DGV_Identify.Columns.Count; i++)
                {
                    DGV_Identify.Columns[i].Width = width;
                    DGV_Identify.Columns[i].HeaderCell.Style.Font = new Font("Arial", 8.25f, FontStyle.Bold);
                    DGV_Identify.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    // Both identify columns use the same blue text colour as the SMART grid's name
                    // and status columns.
                    DGV_Identify.Columns[i].DefaultCellStyle.ForeColor = Color.FromArgb(48, 80, 141);

                }
                #endregion


            }
        }

        /// <summary>
        /// Formats ilength 16-bit words starting at byte iIndex, reading bytes iIndex through
        /// iIndex + 2 * ilength - 1. In both modes the byte at the higher offset of each word comes
        /// first: ASCII bytes 'B','A' read as AB, and hex bytes 0x34, 0x12 read as 1234. Words are
        /// emitted in ascending order, so a two-word field with bytes 34 12 78 56 gives 12345678.
        /// An ihex of 1 selects ASCII, where bytes above 0x7F become '?'; any other value selects
        /// hex.
        /// </summary>
        string PrintIdentify(byte[] tmpByteA, Int32 iIndex, Int32 ilength, Int32 ihex)
        {
            string strTmp = "";
            for (int i = 0; i < ilength; i++)
            {
                byte tmp0 = tmpByteA[iIndex + i * 2];
                byte tmp1 = tmpByteA[iIndex + i * 2 + 1];

                if (ihex == 1)
                {
                    strTmp += System.Text.Encoding.ASCII.GetString(tmpByteA, iIndex + i * 2 + 1, 1);
                    strTmp += System.Text.Encoding.ASCII.GetString(tmpByteA, iIndex + i * 2, 1);
                }
                else
                {
                    strTmp += tmp1.ToString("X2");
                    strTmp += tmp0.ToString("X2");
                }
            }
            return strTmp;
        }

        /// <summary>
        /// Formats ilength bytes starting at iIndex. An iASCII of 1 turns each byte into one ASCII
        /// character in buffer order, with bytes above 0x7F becoming '?'. Any other value prepends
        /// each byte's two hex digits, so the last byte comes first and a little-endian field reads
        /// as a plain hex number. The method is static, like the NVMe layout table it is used with.
        /// </summary>
        static string PrintNVMeIdentify(byte[] tmpByteA, Int32 iIndex, Int32 ilength, Int32 iASCII)
        {
            string strTmp = "";
            for (int i = 0; i < ilength; i++)
            {
                byte tmp0 = tmpByteA[iIndex + i];

                if (iASCII == 1)
                {
                    strTmp += System.Text.Encoding.ASCII.GetString(tmpByteA, iIndex + i, 1);
                }
                else
                {

                    strTmp = tmp0.ToString("X2") + strTmp;
                }

            }
            return strTmp;
        }
        #endregion
    }
}
