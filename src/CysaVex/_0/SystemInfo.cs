/*
 * Shows a System Details label and a read-only two-column grid on the given panel. The grid is
 * bound to the Source table. The constructor fills Source with six rows taken from the
 * SystemDetails values. Refresh keeps those six rows and rebuilds the rest. It lists disk drives
 * through WMI, expands each RAID member through ATACommand, and appends one row per disk that
 * reports a model. The grid and Source are created in the constructor, so Refresh relies on the
 * constructor having run.
 */
using System;
using System.Data;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

namespace CysaVex._0
{
    /// <summary>
    /// Builds the System Details panel: six fixed hardware and software rows, followed by one row
    /// per detected drive that Refresh adds.
    /// </summary>
    class SystemInfo
    {
        
        /// <summary>
        /// Created in the constructor; Refresh rebinds it and sets the heights of its first three
        /// rows.
        /// </summary>
        DataGridView DGV_SystemInfo;
        /// <summary>
        /// Rows 0 to 5 are the fixed system rows; every row after index 5 is a disk row owned by
        /// Refresh.
        /// </summary>
        DataTable Source = new DataTable();
        /// <summary>
        /// Handed to each ATACommand that Refresh creates for a drive.
        /// </summary>
        Pelvanex PelvanexRules;
        public SystemInfo(Panel tmpPanel, SystemDetails tmpInfo, Pelvanex tmpPelvanex)
        {
            PelvanexRules = tmpPelvanex;
            var L_SystemDetails = new Label();
            tmpPanel.Controls.Add(L_SystemDetails);
            ////設定物件
            L_SystemDetails.Text = "System Details";
            // Doubles whatever width the new Label starts with.
            L_SystemDetails.Width = L_SystemDetails.Width * 2;
            L_SystemDetails.Font = new Font("Arial", 12, FontStyle.Bold);
            // Sizing the height to the bold 12-point font keeps the text from being clipped
            // vertically.
            L_SystemDetails.Height = L_SystemDetails.Font.Height;
            L_SystemDetails.ForeColor = Color.FromArgb(3, 80, 141);
            L_SystemDetails.Location = new Point(63, 31);

            DGV_SystemInfo = new DataGridView();
            tmpPanel.Controls.Add(DGV_SystemInfo);
            ////設定物件
            DGV_SystemInfo.Size = new System.Drawing.Size(647, 360);
            // Places the grid 38 pixels below the label's top, at Y = 69.
            DGV_SystemInfo.Location = new Point(63, L_SystemDetails.Location.Y + 38);
            DGV_SystemInfo.BackgroundColor = Color.White;
            DGV_SystemInfo.AllowDrop = true;
            DGV_SystemInfo.RowHeadersVisible = false;
            DGV_SystemInfo.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DGV_SystemInfo.ReadOnly = true;
            DGV_SystemInfo.MultiSelect = false;
            DGV_SystemInfo.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            DGV_SystemInfo.BorderStyle = BorderStyle.None;
            // Wrapping lets long values span several lines; Refresh gives the first rows extra
            // height so the wrapped text shows.
            DGV_SystemInfo.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            //產生資訊來源
            Source = new DataTable();
            Source.Columns.Add("Items");
            Source.Columns.Add("Information");
            DataRow Dr_NEW = Source.NewRow();
            Dr_NEW[0] = "Motherboard"; Dr_NEW[1] = tmpInfo.strMotherboard;
            Source.Rows.Add(Dr_NEW);
            Dr_NEW = Source.NewRow();
            Dr_NEW[0] = "BIOS"; Dr_NEW[1] = tmpInfo.strBIOS;
            Source.Rows.Add(Dr_NEW);
            Dr_NEW = Source.NewRow();
            Dr_NEW[0] = "Processor"; Dr_NEW[1] = tmpInfo.strProcessor;
            Source.Rows.Add(Dr_NEW);
            Dr_NEW = Source.NewRow();
            Dr_NEW[0] = "OS"; Dr_NEW[1] = tmpInfo.strOS;
            Source.Rows.Add(Dr_NEW);
            Dr_NEW = Source.NewRow();
            Dr_NEW[0] = "Physical memory"; Dr_NEW[1] = tmpInfo.strPhysicalMemory;
            Source.Rows.Add(Dr_NEW);
            Dr_NEW = Source.NewRow();
            Dr_NEW[0] = "SATA Driver"; Dr_NEW[1] = tmpInfo.strSATADriver;
            Source.Rows.Add(Dr_NEW);
            // Binding generates the two columns from Source, which the following lines index as 0
            // and 1.
            DGV_SystemInfo.DataSource = Source;
            // Splits the width left beside the scroll bar in a 1:3 ratio. With a 17-pixel scroll
            // bar, (647 - 17) / 2 - 1 = 314. Column 0 then gets 157 and column 1 gets 471, for 628
            // in total.
            int TmpWidth = (DGV_SystemInfo.Width - SystemInformation.VerticalScrollBarWidth) / 2 - 1;
            DGV_SystemInfo.Columns[0].Width = TmpWidth / 2;
            DGV_SystemInfo.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            DGV_SystemInfo.Columns[1].Width = TmpWidth + TmpWidth/2;
            DGV_SystemInfo.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            for (int i = 0; i < DGV_SystemInfo.Columns.Count; i++)
            {
                DGV_SystemInfo.Columns[i].HeaderCell.Style.Font = new Font("Arial", 10, FontStyle.Regular);
                DGV_SystemInfo.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
            }
            DGV_SystemInfo.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            DGV_SystemInfo.GridColor = Color.FromArgb(223, 223, 223);
            DGV_SystemInfo.EnableHeadersVisualStyles = false;
            DGV_SystemInfo.SelectionChanged += DGV_SystemInfo_SelectionChanged;
            DGV_SystemInfo.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            DGV_SystemInfo.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            DGV_SystemInfo.AllowUserToResizeColumns = false;
            DGV_SystemInfo.AllowUserToResizeRows = false;
            DGV_SystemInfo.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            DGV_SystemInfo.DefaultCellStyle.Font = new Font("Arial", 9, FontStyle.Regular);
            DGV_SystemInfo.AutoSize = false;
        }
        /// <summary>
        /// Replaces each selected cell's style with one whose selection colors equal normal
        /// black-on-white, so selecting a row shows no highlight. Any earlier style on that cell is
        /// dropped.
        /// </summary>
        private void DGV_SystemInfo_SelectionChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewCell cell in ((DataGridView)sender).SelectedCells)
            {
                cell.Style = new DataGridViewCellStyle()
                {
                    SelectionBackColor = Color.White,
                    SelectionForeColor = Color.Black
                };
            }
        }
        /// <summary>
        /// Rebuilds the disk rows after the six fixed rows. It can be called repeatedly without
        /// duplicating rows.
        /// </summary>
        public void Refresh()
        {
            bool Flag_FirstDisk = false;            
            // Removes from the end back to index 6, so each removal leaves the indices still to be
            // removed unchanged.
            if (Source.Rows.Count > 6)
            {
                for (int i = Source.Rows.Count - 1; i > 5; i--)
                {
                    Source.Rows.RemoveAt(i);
                }
            }
            // Enumerates every instance of the WMI disk drive class; each instance is one physical
            // drive.
            using (var searcher = new ManagementClass("Win32_Diskdrive"))
            {
                foreach (ManagementObject Device in searcher.GetInstances())
                {
                    // An exception stops work on the current drive only; rows already added for it
                    // stay, and the next drive is still processed.
                    try
                    {
                        //開始找ATA
                        ATACommand tmpATA = new ATACommand(PelvanexRules);
                        tmpATA.strPhysical = Device["DeviceId"].ToString();
                        tmpATA.iInterFace = tmpATA.CheckInterFace(
                            Device["DeviceId"].ToString(),
                            Device["Model"].ToString(),
                            Device["PNPDeviceID"].ToString());
                        // Only SCSIPort is null-checked; a null DeviceId, Model or PNPDeviceID
                        // throws on ToString and lands in the catch.
                        if (Device["SCSIPort"] != null)
                        {
                            tmpATA.SCSIPort = Device["SCSIPort"].ToString();
                        }
                        String tmpName = "";
                        ///開始收集RAID資訊
                        foreach (ManagementObject ManageEntity in Device.GetRelated("Win32_PnPEntity"))
                        {
                            foreach (var tmp in ManageEntity.GetRelated("Win32_SCSIController"))
                            {
                                if (tmp["DeviceID"] != null) { tmpATA.ControllerID = tmp["DeviceID"].ToString(); }
                                if (tmp["Name"] != null) { tmpName = tmp["Name"].ToString(); }
                            }
                        }
                        tmpATA.CheckController(tmpName);
                        // A drive not treated as RAID gets exactly one pass of the loop below.
                        if (!tmpATA.IsRAID) tmpATA.RAID_Device_Count = 1;//沒有使用RAID
                        for (int i = 0; i < tmpATA.RAID_Device_Count; i++)
                        {
                            // Each pass copies the drive's settings into a new command and selects
                            // one member. For example, a count of 2 queries RAIDIndex 0 and then
                            // 1.
                            ATACommand tmp_RAID = new ATACommand(tmpATA);
                            tmp_RAID.RAIDIndex = i;
                            tmp_RAID.Refresh();
                            // Only members that report ATA data and a non-empty model produce a
                            // row.
                            if (tmp_RAID.IsHasATA && tmp_RAID.Model != "")
                            {
                                DataRow Dr_NEW = Source.NewRow();
                                // Flag_FirstDisk is local to this call, so only the first disk row
                                // of the whole refresh, across all drives, gets a label in the
                                // Items column.
                                if (!Flag_FirstDisk)
                                {
                                    //第一顆硬碟，顯示名稱
                                    if (tmp_RAID.iInterFace == ATACommand.INTERFACE_NVMe)
                                        Dr_NEW[0] = "NVMe Disk";
                                    else Dr_NEW[0] = "SSD";
                                    Flag_FirstDisk = true;
                                }
                                else //非第一顆硬碟，留白
                                    Dr_NEW[0] = ""; ;
                                Dr_NEW[1] = tmp_RAID.Model;
                                Source.Rows.Add(Dr_NEW);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            DGV_SystemInfo.DataSource = Source;
            // Rows 0 to 2 are the Motherboard, BIOS and Processor rows. They are given fixed
            // heights so their wrapped values fit.
            DGV_SystemInfo.Rows[0].Height = 56;
            DGV_SystemInfo.Rows[1].Height = 56;
            DGV_SystemInfo.Rows[2].Height = 36;
        }
    }
}
