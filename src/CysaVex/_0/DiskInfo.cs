/*
 * Builds a disk information panel and keeps it up to date. The constructor lays out every control
 * on a given Panel. Refresh walks the WMI Win32_DiskDrive instances, reads each drive through
 * ATACommand and fills the drive list. ATAInfo and CB_DiskList are kept as parallel lists, so a
 * combo index maps straight to a drive. Picking a drive shows its details and rebuilds the
 * partition list from its logical disks; picking a partition reads its space through
 * GetDiskFreeSpaceEx and updates the usage ring and GB figures. SelectDisk and SelectPartition
 * persist across Refresh calls, so the earlier choice is found again by serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using CircularProgressBar;
using System.Management;

namespace CysaVex._0
{
    class DiskInfo
    {
        /// <summary>
        /// The drive whose details are shown. Refresh matches new readings against it by SN, so the
        /// choice survives a re-enumeration as long as the serial is still present. It is set from
        /// ATAInfo when the user picks a drive.
        /// </summary>
        public ATACommand SelectDisk;
        /// <summary>
        /// 1-based position of the chosen partition among the selected drive's logical disks; -1
        /// means take the first one found. For example, 2 on a drive with C: and D: selects D:.
        /// </summary>
        public int SelectPartition = -1;
        private CircularProgressBar.CircularProgressBar tmpBar;
        private Label Value_Fahrenheit;
        private Label Value_Celsius;
        private Label Value_ModelName;
        private Label Value_SN;
        private Label Value_FW;
        private Label Value_LBA;
        private Label Value_TransferMode;
        private Label Value_Interface;
        private Label Value_Standard;
        private Label BarValue;
        private ComboBox CB_DiskList;
        /// <summary>
        /// Parallel to CB_DiskList.Items: entry i is the drive shown as combo item i.
        /// </summary>
        private List<ATACommand> ATAInfo;
        public ComboBox CB_PartitionList;
        private Label Value_Free;
        private Label Value_Used;
        private Label Value_Total;
        /// <summary>
        /// Twelve feature labels laid out in a two-column grid and filled by SetDiskInformation.
        /// </summary>
        private Label[] LB_FeatureA;
        /// <summary>
        /// Handed to every ATACommand this class creates.
        /// </summary>
        private Pelvanex PelvanexRules;

        /// <summary>
        /// Re-enumerates all drives, rebuilds CB_DiskList and ATAInfo, reselects the earlier drive
        /// if its serial is still listed, and fills that drive's partitions. NowDIndex and
        /// NowPIndex are 1-based positions, where 0 means not found; PListIndex counts the
        /// partitions added.
        /// </summary>
        public void Refresh()
        {
            int NowDIndex = 0;
            int NowPIndex = 0;
            int PListIndex = 0;

            // Both lists are cleared together so their indexes stay aligned.
            ATAInfo.Clear();
            CB_DiskList.Items.Clear();
            using (ManagementClass theClass = new ManagementClass("Win32_Diskdrive"))
            {
                foreach (ManagementObject theInstance in theClass.GetInstances())
                {
                    // An exception for one instance, such as a missing WMI property whose ToString
                    // is called on null, drops that drive and moves on to the next.
                    try
                    {
                        ATACommand tmpComand = new ATACommand(PelvanexRules);
                        String controller_name = "";
                        tmpComand.strPhysical = theInstance["DeviceId"].ToString();
                        tmpComand.iInterFace = tmpComand.CheckInterFace(theInstance["DeviceId"].ToString(), theInstance["Model"].ToString(), theInstance["PNPDeviceID"].ToString());

                        // SCSIPort is not set when WMI gives null for it.
                        if (theInstance["SCSIPort"] != null) { tmpComand.SCSIPort = theInstance["SCSIPort"].ToString(); }

                        foreach (ManagementObject related1 in theInstance.GetRelated("Win32_PnPEntity"))
                        {
                            // If several controllers are related, the last one read sets
                            // ControllerID and controller_name. If none is found,
                            // controller_name stays empty.
                            foreach (ManagementObject related2 in related1.GetRelated("Win32_SCSIController"))
                            {
                                if (related2["DeviceID"] != null) tmpComand.ControllerID = related2["DeviceID"].ToString();
                                if (related2["Name"] != null) controller_name = related2["Name"].ToString();
                            }
                        }

                        // CheckController receives the controller name only after every related
                        // controller has been read.
                        tmpComand.CheckController(controller_name);

                        // A non-RAID drive is read once, as RAID index 0.
                        if (tmpComand.IsRAID == false)
                        {
                            tmpComand.RAID_Device_Count = 1;
                        }

                        for (int Index = 0; Index < tmpComand.RAID_Device_Count; Index++)
                        {
                            // Each index gets a new ATACommand built from tmpComand and given its
                            // RAIDIndex before Refresh reads it.
                            ATACommand tmpATACommand = new ATACommand(tmpComand);
                            tmpATACommand.RAIDIndex = Index;

                            tmpATACommand.Refresh();
                            if (tmpATACommand.IsHasATA == true)
                            {
                                // A reading whose SN matches one already in ATAInfo is skipped,
                                // and so is one with an empty Model, so each serial is listed
                                // once.
                                bool isSameDevice = false;
                                for (int j = 0; j < ATAInfo.Count; j++)
                                {
                                    if (ATAInfo.ElementAt(j).SN == tmpATACommand.SN)
                                    {
                                        isSameDevice = true;
                                    }
                                }

                                if (!isSameDevice && tmpATACommand.Model != "")
                                {
                                    CB_DiskList.Items.Add(tmpATACommand.Model);
                                    ATAInfo.Add(tmpATACommand);
                                    // While no drive has been chosen (SelectDisk.Model empty), the
                                    // first listed drive becomes the selection.
                                    if (SelectDisk.Model == "") SelectDisk = tmpATACommand;

                                    if (tmpATACommand.SN == SelectDisk.SN)//已經顯示之前選型的資訊
                                    {
                                        SetDiskInformation(tmpATACommand);
                                        // Count right after the Add is this drive's 1-based list
                                        // position; for example, 3 means combo index 2.
                                        NowDIndex = ATAInfo.Count;

                                        // Partition names are collected only for the selected
                                        // drive, walking from each partition to its logical disks.
                                        foreach (ManagementObject related1 in theInstance.GetRelated("Win32_DiskPartition"))
                                        {
                                            foreach (ManagementObject related2 in related1.GetRelated("Win32_LogicalDisk"))
                                            {
                                                CB_PartitionList.Items.Add(related2["Name"].ToString());
                                                PListIndex++;
                                                if (SelectPartition == -1)
                                                {
                                                    SelectPartition = PListIndex;
                                                }
                                                // With SelectPartition 2 and logical disks C:, D:
                                                // and E:, PListIndex runs from 1 to 3 and NowPIndex
                                                // ends at 2. If SelectPartition is larger than the
                                                // count, NowPIndex stays 0.
                                                if (PListIndex == SelectPartition) NowPIndex = PListIndex;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // No usable drive was found: every reading is blanked and the usage ring is reset.
            if (ATAInfo.Count == 0)
            {
                Value_Fahrenheit.Text = "---";
                Value_Celsius.Text = "--";
                Value_ModelName.Text = "";
                Value_SN.Text = "";
                Value_FW.Text = "";
                Value_LBA.Text = "";
                Value_TransferMode.Text = "";
                Value_Interface.Text = "";
                Value_Standard.Text = "";
                for (int i = 0; i < LB_FeatureA.Length; i++)
                {
                    LB_FeatureA[i].Text = "";
                }
                tmpBar.Value = 0;
                BarValue.Text = "0%";
                BarValue.AutoSize = true;
                // BarValue is re-centred on the ring after its text changes. AutoSize has already
                // resized it, so x = ring X + (115 − label width) / 2.
                BarValue.Location = new Point(tmpBar.Location.X + (tmpBar.Width - BarValue.Width) / 2, tmpBar.Location.Y + (tmpBar.Height - BarValue.Height) / 2);

                Value_Free.Text = "0";
                Value_Used.Text = "0";
                Value_Total.Text = "0";
            }
            else if (NowDIndex == 0)
            {
                // The drive chosen before is gone, so the first listed drive is chosen: this
                // raises CB_DiskList_SelectedIndexChanged, which shows it and its partitions.
                CB_DiskList.SelectedIndex = 0;
            }
            else
            {
                // Converts the 1-based position to a combo index. The Clear above left no
                // selection, so this change raises CB_DiskList_SelectedIndexChanged.
                CB_DiskList.SelectedIndex = NowDIndex - 1;

                if (PListIndex != 0)
                {
                    // NowPIndex − 1: a value of 0 gives index −1 and no partition selected.
                    // Otherwise the partition handler shows that partition's space.
                    CB_PartitionList.SelectedIndex = NowPIndex - 1;
                }
                else
                {
                    // The drive has no logical disks, so the partition box shows only text and the
                    // space readings are zeroed.
                    CB_PartitionList.Text = "No Partition";
                    CB_PartitionList.BackColor = Color.White;
                    tmpBar.Value = 0;
                    BarValue.Text = "0%";
                    BarValue.AutoSize = true;
                    BarValue.Location = new Point(tmpBar.Location.X + (tmpBar.Width - BarValue.Width) / 2, tmpBar.Location.Y + (tmpBar.Height - BarValue.Height) / 2);

                    Value_Free.Text = "0";
                    Value_Used.Text = "0";
                    Value_Total.Text = "0";
                }
            }
        }

        /// <summary>
        /// Copies one drive's readings into the labels. Features fill LB_FeatureA from index 0 and
        /// the remaining labels are blanked, so a drive with 5 features leaves labels 5 to 11
        /// empty. Features may hold at most 12 entries, the length of LB_FeatureA.
        /// </summary>
        void SetDiskInformation(ATACommand tmpComand)
        {
            Value_ModelName.Text = tmpComand.Model;
            Value_SN.Text = tmpComand.SN;
            Value_FW.Text = tmpComand.FW;
            Value_LBA.Text = tmpComand.TotalLBA;
            Value_TransferMode.Text = tmpComand.TransferMode;
            Value_Interface.Text = tmpComand.Interface;
            Value_Standard.Text = tmpComand.Standard;
            for (int i = 0; i < tmpComand.Features.Count; i++)
            {
                LB_FeatureA[i].Text = tmpComand.Features[i];
            }
            for (int i = tmpComand.Features.Count; i < LB_FeatureA.Length; i++)
            {
                LB_FeatureA[i].Text = "";
            }

            Value_Fahrenheit.Text = tmpComand.F_Temperature;
            Value_Celsius.Text = tmpComand.C_Temperature;
        }

        /// <summary>
        /// Creates every control on tmpPanel, placing most of them from the position and size of
        /// controls placed before them, so the blocks must stay in this order. Each control is
        /// added to the panel before it is sized and placed.
        /// </summary>
        public DiskInfo(Panel tmpPanel, Pelvanex tmpRules)
        {
            PelvanexRules = tmpRules;

            PictureBox Disk = new PictureBox();
            tmpPanel.Controls.Add(Disk);
            Disk.BackgroundImage = Properties.Resources.info_icon_Disk;
            Disk.Size = Properties.Resources.info_icon_Disk.Size;
            // Layout anchor: the drive combo and the temperature block are placed rightward from
            // this icon.
            Disk.Location = new Point(248, 25);

            CB_DiskList = new ComboBox();
            tmpPanel.Controls.Add(CB_DiskList);
            CB_DiskList.ItemHeight = Properties.Resources.info_icon_Disk.Height;
            CB_DiskList.Size = new Size(230, Properties.Resources.info_icon_Disk.Height);
            CB_DiskList.Location = new Point(Disk.Location.X + Disk.Width + 15, 28);
            // The handler reads ATAInfo, which is created at the end of this constructor. The
            // combo has no items until Refresh fills it, so the handler cannot fire before then.
            CB_DiskList.SelectedIndexChanged += new EventHandler(CB_DiskList_SelectedIndexChanged);
            CB_DiskList.Font = new Font("Arial", 7, FontStyle.Regular);

            PictureBox CIcon = new PictureBox();
            tmpPanel.Controls.Add(CIcon);
            CIcon.BackgroundImage = Properties.Resources.info_icon_temp;
            CIcon.Size = Properties.Resources.info_icon_temp.Size;
            CIcon.Location = new Point(CB_DiskList.Location.X + CB_DiskList.Width + 33, 25);

            Value_Celsius = new Label();
            tmpPanel.Controls.Add(Value_Celsius);
            Value_Celsius.AutoSize = true;
            Value_Celsius.Text = "29";
            Value_Celsius.TextAlign = ContentAlignment.TopRight;
            Value_Celsius.Font = new Font("Arial", 18, FontStyle.Regular);
            Value_Celsius.Location = new Point(CIcon.Location.X + CIcon.Width, 27);

            Label CelsiusShap = new Label();
            tmpPanel.Controls.Add(CelsiusShap);
            CelsiusShap.AutoSize = true;
            CelsiusShap.Text = "℃";
            CelsiusShap.Font = new Font("Arial", 11, FontStyle.Regular);
            CelsiusShap.TextAlign = ContentAlignment.MiddleLeft;
            // The degree sign overlaps the last 8 px of the Celsius value and is bottom-aligned
            // with it: value Y + value height − font height − 2. Its position comes from the value
            // label's width with its construction text, so later texts of other widths do not move
            // it.
            CelsiusShap.Location = new Point(Value_Celsius.Location.X + Value_Celsius.Width - 8, Value_Celsius.Location.Y + Value_Celsius.Height - CelsiusShap.Font.Height - 2);
            CelsiusShap.BringToFront();

            PictureBox spLTemp = new PictureBox();
            tmpPanel.Controls.Add(spLTemp);
            spLTemp.Size = new Size(1, 15);
            spLTemp.BackColor = Color.FromArgb(223, 223, 223);
            // A 1 × 15 vertical divider placed 10 px after the Celsius sign.
            spLTemp.Location = new Point(CelsiusShap.Location.X + CelsiusShap.Width + 10, 31);

            Value_Fahrenheit = new Label();
            tmpPanel.Controls.Add(Value_Fahrenheit);
            Value_Fahrenheit.AutoSize = true;
            Value_Fahrenheit.Text = "84.2";
            Value_Fahrenheit.TextAlign = ContentAlignment.TopRight;
            Value_Fahrenheit.Font = new Font("Arial", 16, FontStyle.Regular);
            Value_Fahrenheit.Location = new Point(spLTemp.Location.X + 11, 27);

            Label FahrenheitShap = new Label();
            tmpPanel.Controls.Add(FahrenheitShap);
            FahrenheitShap.AutoSize = true;
            FahrenheitShap.Text = "℉";
            FahrenheitShap.Font = new Font("Arial", 11, FontStyle.Regular);
            FahrenheitShap.TextAlign = ContentAlignment.MiddleLeft;
            FahrenheitShap.Location = new Point(Value_Fahrenheit.Location.X + Value_Fahrenheit.Width - 8, Value_Fahrenheit.Location.Y + Value_Fahrenheit.Height - FahrenheitShap.Font.Height - 2);
            FahrenheitShap.BringToFront();

            PictureBox spL = new PictureBox();
            tmpPanel.Controls.Add(spL);
            // Full-width separator with 30 px at each side: x is 30 and the width is panel width −
            // 60.
            spL.Size = new Size(tmpPanel.Width - 60, 1);
            spL.BackColor = Color.FromArgb(153, 153, 153);
            spL.Location = new Point(30, Disk.Location.Y + Disk.Height + 15);

            Label ModelName = new Label();
            tmpPanel.Controls.Add(ModelName);
            ModelName.Text = "Model";
            ModelName.Height = 16;
            ModelName.Font = new Font("Arial", 12, FontStyle.Bold);
            ModelName.ForeColor = Color.FromArgb(3, 80, 141);
            ModelName.Location = new Point(63, spL.Location.Y + spL.Size.Height + 20);

            // Detail rows start 30 px below the Model heading and step down 20 px each, with 23 px
            // before the Standard row.
            int x = ModelName.Location.X,
                y = ModelName.Location.Y + 10 + 20;
            ItemNameSet("Model Name:", ref Value_ModelName, new Point(x, y), tmpPanel);
            y += 20;
            ItemNameSet("Serial Number:", ref Value_SN, new Point(x, y), tmpPanel);
            y += 20;
            ItemNameSet("Firmware Version:", ref Value_FW, new Point(x, y), tmpPanel);
            y += 20;
            ItemNameSet("Disk Total LBA:", ref Value_LBA, new Point(x, y), tmpPanel);
            y += 20;
            ItemNameSet("Transfer Mode:", ref Value_TransferMode, new Point(x, y), tmpPanel);
            y += 20;
            ItemNameSet("Interface:", ref Value_Interface, new Point(x, y), tmpPanel);
            y += 23;
            ItemNameSet("Standard:", ref Value_Standard, new Point(x, y), tmpPanel);

            //-------------------for partiion--------------------------//
            PictureBox DiscIcon = new PictureBox();
            tmpPanel.Controls.Add(DiscIcon);
            DiscIcon.BackgroundImage = Properties.Resources.info_icon_disc_drive;
            DiscIcon.Size = Properties.Resources.info_icon_disc_drive.Size;
            // The partition column is positioned from Value_Standard, so ItemNameSet for Standard
            // must run before this.
            DiscIcon.Location = new Point(Value_Standard.Location.X + Value_Standard.Width + 19, spL.Location.Y + 18);

            CB_PartitionList = new ComboBox();
            tmpPanel.Controls.Add(CB_PartitionList);
            CB_PartitionList.Size = new Size(205, 24);
            CB_PartitionList.Location = new Point(DiscIcon.Location.X + DiscIcon.Width + 11, spL.Location.Y + 20);
            CB_PartitionList.BackColor = Color.White;
            CB_PartitionList.SelectedIndexChanged += new EventHandler(CB_PartitionList_SelectedIndexChanged);
            CB_PartitionList.Font = new Font("Arial", 7, FontStyle.Regular);

            // Usage ring, 115 px square with a 10 px band. Its Value is the whole percent used.
            tmpBar = new CircularProgressBar.CircularProgressBar();
            tmpPanel.Controls.Add(tmpBar);
            tmpBar.Value = 66;
            tmpBar.Font = new Font("Arial", 24, FontStyle.Regular);
            tmpBar.SubscriptText = "";
            tmpBar.SuperscriptText = "";
            tmpBar.Width = 115;
            tmpBar.Height = 115;
            tmpBar.ProgressWidth = 10;
            tmpBar.InnerColor = Color.Transparent;
            tmpBar.ProgressColor = Color.FromArgb(3, 80, 141);
            tmpBar.OuterColor = Color.FromArgb(153, 188, 215);
            // The ring sits 21 px right of the disc icon's left edge and 18 px below the icon.
            tmpBar.Location = new Point(DiscIcon.Location.X + 21, DiscIcon.Location.Y + DiscIcon.Height + 18);
            tmpBar.SecondaryFont = new Font("Arial", 11, FontStyle.Regular);
            tmpBar.SuperscriptColor = Color.FromArgb(0, 0, 0);

            BarValue = new Label();
            tmpPanel.Controls.Add(BarValue);
            BarValue.Font = new Font("Arial", 18, FontStyle.Regular);
            BarValue.Text = "0%";
            BarValue.BringToFront();
            BarValue.AutoSize = true;
            // Centred on the ring. With a label 50 px wide, x = ring X + (115 − 50) / 2 = ring X +
            // 32 by integer division.
            BarValue.Location = new Point(tmpBar.Location.X + (tmpBar.Width - BarValue.Width) / 2, tmpBar.Location.Y + (tmpBar.Height - BarValue.Height) / 2);

            Label UsedLabel = new Label();
            tmpPanel.Controls.Add(UsedLabel);
            UsedLabel.Text = "Used";
            UsedLabel.Font = new Font("Arial", 8, FontStyle.Bold);
            UsedLabel.BringToFront();
            UsedLabel.ForeColor = Color.FromArgb(3, 80, 141);
            UsedLabel.AutoSize = true;
            // Centred horizontally on the ring, 80 px below its top.
            UsedLabel.Location = new Point(tmpBar.Location.X + (tmpBar.Width - UsedLabel.Width) / 2, tmpBar.Location.Y + 80);

            Label FreeLabel = new Label();
            tmpPanel.Controls.Add(FreeLabel);
            FreeLabel.Text = "Free";
            FreeLabel.TextAlign = ContentAlignment.BottomLeft;
            FreeLabel.Size = new Size(35, 22);
            FreeLabel.Font = new Font("Arial", 8, FontStyle.Regular);
            FreeLabel.ForeColor = Color.FromArgb(153, 188, 215);
            // The Free, Used and Total rows form a column 10 px right of the ring: a 35 px
            // caption, an 84 px right-aligned number, then a GB unit.
            FreeLabel.Location = new Point(tmpBar.Location.X + tmpBar.Width + 10, tmpBar.Location.Y + 38);

            Value_Free = new Label();
            tmpPanel.Controls.Add(Value_Free);
            Value_Free.Text = "112383.17";
            Value_Free.TextAlign = ContentAlignment.BottomRight;
            Value_Free.Size = new Size(84, 22);
            Value_Free.Font = new Font("Arial", 11, FontStyle.Regular);
            Value_Free.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Free.Location = new Point(FreeLabel.Location.X + FreeLabel.Width, FreeLabel.Location.Y);

            Label Value_Free_GB = new Label();
            tmpPanel.Controls.Add(Value_Free_GB);
            Value_Free_GB.Text = "GB";
            Value_Free_GB.TextAlign = ContentAlignment.BottomLeft;
            Value_Free_GB.Size = new Size(30, 22);
            Value_Free_GB.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_Free_GB.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Free_GB.Location = new Point(Value_Free.Location.X + Value_Free.Width, Value_Free.Location.Y);

            Label UsedLabel2 = new Label();
            tmpPanel.Controls.Add(UsedLabel2);
            UsedLabel2.Text = "Used";
            UsedLabel2.TextAlign = ContentAlignment.BottomLeft;
            UsedLabel2.Size = new Size(35, 22);
            UsedLabel2.Font = new Font("Arial", 8, FontStyle.Regular);
            UsedLabel2.ForeColor = Color.FromArgb(3, 80, 141);
            UsedLabel2.Location = new Point(FreeLabel.Location.X, FreeLabel.Location.Y + FreeLabel.Height);

            Value_Used = new Label();
            tmpPanel.Controls.Add(Value_Used);
            Value_Used.Text = "1123122.45";
            Value_Used.TextAlign = ContentAlignment.BottomRight;
            Value_Used.Size = new Size(84, 22);
            Value_Used.Font = new Font("Arial", 11, FontStyle.Regular);
            Value_Used.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Used.Location = new Point(UsedLabel2.Location.X + UsedLabel2.Width, UsedLabel2.Location.Y);

            Label Value_Used_GB = new Label();
            tmpPanel.Controls.Add(Value_Used_GB);
            Value_Used_GB.Text = "GB";
            Value_Used_GB.TextAlign = ContentAlignment.BottomLeft;
            Value_Used_GB.Size = new Size(30, 22);
            Value_Used_GB.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_Used_GB.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Used_GB.Location = new Point(Value_Used.Location.X + Value_Used.Width, Value_Used.Location.Y);

            PictureBox spL2 = new PictureBox();
            tmpPanel.Controls.Add(spL2);
            spL2.Size = new Size(140, 1);
            spL2.BackColor = Color.FromArgb(223, 223, 223);
            spL2.Location = new Point(UsedLabel2.Location.X, UsedLabel2.Location.Y + UsedLabel2.Height + 10);

            Label TotalLabel = new Label();
            tmpPanel.Controls.Add(TotalLabel);
            TotalLabel.Text = "Total";
            TotalLabel.TextAlign = ContentAlignment.BottomLeft;
            TotalLabel.Size = new Size(35, 25);
            TotalLabel.Font = new Font("Arial", 8, FontStyle.Regular);
            TotalLabel.ForeColor = Color.FromArgb(121, 121, 121);
            TotalLabel.Location = new Point(spL2.Location.X, spL2.Location.Y + spL2.Height);

            Value_Total = new Label();
            tmpPanel.Controls.Add(Value_Total);
            Value_Total.Text = "1234567.89";
            Value_Total.TextAlign = ContentAlignment.BottomRight;
            Value_Total.Size = new Size(84, 25);
            Value_Total.Font = new Font("Arial", 11, FontStyle.Regular);
            Value_Total.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Total.Location = new Point(TotalLabel.Location.X + TotalLabel.Width, TotalLabel.Location.Y);

            Label Value_Total_GB = new Label();
            tmpPanel.Controls.Add(Value_Total_GB);
            Value_Total_GB.Text = "GB";
            Value_Total_GB.TextAlign = ContentAlignment.BottomLeft;
            Value_Total_GB.Size = new Size(30, 22);
            Value_Total_GB.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_Total_GB.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Total_GB.Location = new Point(Value_Total.Location.X + Value_Total.Width, Value_Total.Location.Y);

            PictureBox spL3 = new PictureBox();
            tmpPanel.Controls.Add(spL3);
            // Separator with 50 px margins on each side, placed 10 px below the Standard row and
            // above the feature list.
            spL3.Size = new Size(tmpPanel.Width - 100, 1);
            spL3.BackColor = Color.FromArgb(223, 223, 223);
            spL3.Location = new Point(50, Value_Standard.Location.Y + Value_Standard.Height + 10);

            //-------------------for Feature--------------------------//
            Label SupportFeature = new Label();
            tmpPanel.Controls.Add(SupportFeature);
            SupportFeature.Text = "Support Feature";
            SupportFeature.Width *= 2;
            SupportFeature.Font = new Font("Arial", 12, FontStyle.Bold);
            SupportFeature.Height = SupportFeature.Font.Height;
            SupportFeature.ForeColor = Color.FromArgb(3, 80, 141);
            SupportFeature.Location = new Point(ModelName.Location.X, spL3.Location.Y + spL3.Size.Height + 10);

            // All twelve labels are created here, and SetDiskInformation writes into them by
            // index.
            LB_FeatureA = new Label[12];
            for (int i = 0; i < 12; i++)
            {
                LB_FeatureA[i] = new Label();
                tmpPanel.Controls.Add(LB_FeatureA[i]);
                LB_FeatureA[i].Text = "";
                LB_FeatureA[i].Size = new Size(310, 11);
                LB_FeatureA[i].Font = new Font("Arial", 8, FontStyle.Regular);
                LB_FeatureA[i].Height = LB_FeatureA[i].Font.Height;
                LB_FeatureA[i].ForeColor = Color.FromArgb(0, 0, 0);
                // Even indexes form the left column. Odd ones form the right column, 329 px
                // further along (310 width + 19), on the row of the even index before them. Rows
                // step 22 px, so labels 4 and 5 share y = base + 44.
                if (i % 2 == 0)
                    LB_FeatureA[i].Location = new Point(SupportFeature.Location.X, SupportFeature.Location.Y + SupportFeature.Height + 20 + i * 11);
                else
                    LB_FeatureA[i].Location = new Point(SupportFeature.Location.X + LB_FeatureA[i].Width + 19, SupportFeature.Location.Y + SupportFeature.Height + 20 + (i - 1) * 11);
            }


            // These are created last. Refresh and the selection handlers both need ATAInfo and
            // SelectDisk to exist.
            ATAInfo = new List<ATACommand>();
            SelectDisk = new ATACommand(tmpRules);
        }

        /// <summary>
        /// Shows the space of the drive letter in CB_PartitionList.Text in GiB (bytes divided by
        /// 1024 three times) and its used share on the ring.
        /// </summary>
        private void CB_PartitionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ulong FreeBytesAvailable = 0;
            ulong TotalNumberOfBytes = 0;
            ulong TotalNumberOfFreeBytes = 0;
            Win32API.GetDiskFreeSpaceEx(CB_PartitionList.Text, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);

            // Used is total minus total free. Free is then shown as total minus used, which equals
            // TotalNumberOfFreeBytes rather than FreeBytesAvailable.
            ulong UsedB = TotalNumberOfBytes - TotalNumberOfFreeBytes;

            // For example, 500,000,000,000 bytes / 1024 / 1024 / 1024 ≈ 465.66, formatted with "F"
            // and the culture's default number of decimals.
            Value_Free.Text = ((float)(TotalNumberOfBytes - UsedB) / 1024 / 1024 / 1024).ToString("F");
            Value_Used.Text = ((float)(UsedB) / 1024 / 1024 / 1024).ToString("F");
            Value_Total.Text = ((float)(TotalNumberOfBytes) / 1024 / 1024 / 1024).ToString("F");
            // Both values must be non-zero; otherwise the ring shows 0%.
            if ((UsedB != 0) && (TotalNumberOfBytes != 0))
            {
                double tmpValue = (double)UsedB / (double)TotalNumberOfBytes;
                // The ring takes the truncated whole percent while the label keeps one decimal: a
                // ratio of 0.6789 gives 67 and "67.9%".
                tmpBar.Value = (int)(tmpValue * 100);
                BarValue.Text = (tmpValue * 100).ToString("0.0") + "%";
            }
            else
            {
                tmpBar.Value = 0;
                BarValue.Text = "0%";
            }

            BarValue.AutoSize = true;
            BarValue.Location = new Point(tmpBar.Location.X + (tmpBar.Width - BarValue.Width) / 2, tmpBar.Location.Y + (tmpBar.Height - BarValue.Height) / 2);
            // Forces the ring to repaint with its new value.
            tmpBar.Refresh();
        }

        /// <summary>
        /// Shows the chosen drive, makes it SelectDisk, and lists its logical disks from WMI by
        /// matching DeviceId to the drive's strPhysical. The first partition is then selected.
        /// </summary>
        private void CB_DiskList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This index is used directly in ATAInfo. That works only because Refresh adds each
            // drive to CB_DiskList and ATAInfo together and in the same order.
            int x = CB_DiskList.SelectedIndex;

            SetDiskInformation(ATAInfo[x]);
            SelectDisk = ATAInfo[x];//複製選擇的disk資訊
            // Reset so the new drive's first logical disk is chosen rather than the position kept
            // from the previous drive.
            SelectPartition = -1;

            int NowPIndex = 0;
            int PListIndex = 0;
            CB_PartitionList.Items.Clear();
            using (ManagementClass theClass = new ManagementClass("Win32_Diskdrive"))
            {
                foreach (ManagementObject theInstance in theClass.GetInstances())
                {
                    try
                    {
                        // Only the instance whose DeviceId equals the chosen drive's strPhysical
                        // adds partitions. A failure on any instance is swallowed.
                        if (theInstance["DeviceId"].ToString() == ATAInfo[x].strPhysical)
                        {
                            foreach (ManagementObject related1 in theInstance.GetRelated("Win32_DiskPartition"))
                            {
                                foreach (ManagementObject related2 in related1.GetRelated("Win32_LogicalDisk"))
                                {
                                    CB_PartitionList.Items.Add(related2["Name"].ToString());
                                    PListIndex++;
                                    if (SelectPartition == -1)
                                    {
                                        SelectPartition = PListIndex;
                                    }
                                    if (PListIndex == SelectPartition) NowPIndex = PListIndex;
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }

            if (PListIndex != 0)
            {
                // SelectPartition became 1 above, so NowPIndex is 1 and index 0 is picked. The
                // Clear left no selection, so this raises CB_PartitionList_SelectedIndexChanged to
                // fill the space readings.
                CB_PartitionList.SelectedIndex = NowPIndex - 1;
            }
            else
            {
                CB_PartitionList.Text = "No Partition";
                CB_PartitionList.BackColor = Color.White;
                tmpBar.Value = 0;
                BarValue.Text = "0%";
                BarValue.AutoSize = true;
                BarValue.Location = new Point(tmpBar.Location.X + (tmpBar.Width - BarValue.Width) / 2, tmpBar.Location.Y + (tmpBar.Height - BarValue.Height) / 2);

                Value_Free.Text = "0";
                Value_Used.Text = "0";
                Value_Total.Text = "0";
                // The ring is repainted here because no partition handler runs on this path.
                tmpBar.Refresh();
            }
        }

        /// <summary>
        /// Adds one detail row: a grey 97 × 11 caption at tmpLocation, then the value label just
        /// after it at x + 97. The value label comes back through ref, so the caller's field, such
        /// as Value_SN, holds it.
        /// </summary>
        private void ItemNameSet(string Name, ref Label tmpLB2, Point tmpLocation, Panel tmpPanel)
        {
            Label tmpLB1 = new Label();
            tmpPanel.Controls.Add(tmpLB1);
            tmpLB1.Text = Name;
            tmpLB1.Font = new Font("Arial", 8, FontStyle.Bold);
            tmpLB1.ForeColor = Color.FromArgb(121, 121, 121);
            tmpLB1.Size = new Size(97, 11);
            tmpLB1.Location = tmpLocation;
            tmpLB1.TextAlign = ContentAlignment.MiddleLeft;

            tmpLB2 = new Label();
            tmpPanel.Controls.Add(tmpLB2);
            // The long sample text is replaced by SetDiskInformation. The fixed 257 by 11 size
            // keeps a long value from changing the row layout.
            tmpLB2.Text = "1234567890123456789012345678901234567890";
            tmpLB2.Font = new Font("Arial", 8, FontStyle.Bold);
            tmpLB2.ForeColor = Color.FromArgb(0, 0, 0);
            tmpLB2.Size = new Size(257, 11);
            tmpLB2.Location = new Point(tmpLB1.Location.X + tmpLB1.Width, tmpLB1.Location.Y);
        }
    }
}
