/*
 * Builds a settings page inside a host panel for alert limits, mail delivery and a secure erase of
 * the selected disk, and keeps those settings in a text file for each disk. Refresh must run first
 * with a disk. It sets SelectDisk and shows a covering notice when the disk's IsPelvanexDisk flag
 * is false; otherwise it derives strSavePath from the disk's model and serial and loads that file
 * into the controls. The controls start locked: Edit unlocks them, and Save locks them again and
 * writes the file, stamping the save time that CheckValue later uses for the refresh limit.
 * CheckValue compares the drive's readings with the limits and returns alert lines, which
 * SendEmail can mail using the SMTP fields. The Start button runs the disk's erase command and
 * starts a one-second timer that fills the progress bar in ten steps, marshalling each step to the
 * UI thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CysaVex._0
{
    /// <summary>
    /// One instance owns every control it adds to the host panel and reads its settings back from
    /// those controls, so the text boxes themselves are the stored limits; there is no separate
    /// settings object.
    /// </summary>
    class Tools
    {
        /// <summary>
        /// 控件宣告
        /// </summary>
        #region 控件宣告
        ATACommand SelectDisk;
        /// <summary>
        /// Ticks of the last save, taken from the file's date line; 0 means no save time is known,
        /// and that turns the refresh check in CheckValue off.
        /// </summary>
        long SaveTicks;
        /// <summary>
        /// Full-size white overlay with a one-line notice; Refresh makes it visible for disks whose
        /// IsPelvanexDisk flag is false, hiding the settings beneath it.
        /// </summary>
        Panel NotCervozdisk;
        /// <summary>
        /// Count of timer ticks since the erase was confirmed, from 0 to 10; each tick adds 10
        /// percent to the bar, and the handler stops the timer when the count is already 10.
        /// </summary>
        int iCount;
        /// <summary>
        /// Busy flag for the erase: set on confirmation and cleared by the timer's final tick, so
        /// clicks on Start in between do nothing.
        /// </summary>
        bool DoErase;
        /// <summary>
        /// Master switch for alerts: while it is unchecked, CheckValue returns an empty string
        /// whatever the limits hold.
        /// </summary>
        public CheckBox Enable_Alert = new CheckBox();
        private PictureBox PB_Edit = new PictureBox();
        private PictureBox PB_Save = new PictureBox();
        /// <summary>
        /// Chooses whether CheckValue compares the temperature limits with the Celsius or the
        /// Fahrenheit reading; the unit icons set it, and it is saved to and loaded from the file.
        /// </summary>
        public bool bUseTempC = true;
        private PictureBox PB_TempC = new PictureBox();
        private PictureBox PB_TempF = new PictureBox();
        /// <summary>
        /// The limit boxes hold raw text: an empty box turns its check off, and text that does not
        /// parse as a number becomes NaN in ValueOf, so it never triggers an alert.
        /// </summary>
        public TextBox Value_TempAbove = new TextBox();
        public TextBox Value_TempUnder = new TextBox();
        public TextBox Value_Capacity = new TextBox();
        public TextBox Value_Health = new TextBox();
        public TextBox Value_LifeYear = new TextBox();
        public TextBox Value_LifeDays = new TextBox();
        /// <summary>
        /// The refresh limit pairs this count with the unit chosen in Value_RefreshTime, for
        /// example 3 with Months.
        /// </summary>
        public TextBox Value_Refresh = new TextBox();
        public ComboBox Value_RefreshTime = new ComboBox();
        TextBox Value_From = new TextBox();
        TextBox Value_To = new TextBox();
        TextBox Value_Host = new TextBox();
        TextBox Value_Port = new TextBox();
        CheckBox Enable_SMTPS = new CheckBox();
        TextBox Value_ID = new TextBox();
        /// <summary>
        /// The password is held as plain text in this box while the program runs; only the file
        /// copy is protected.
        /// </summary>
        TextBox Value_Password = new TextBox();
        PictureBox EmailTest = new PictureBox();
        PictureBox Bar = new PictureBox();
        Label Value_Bar = new Label();
        PictureBox PB_Start = new PictureBox();
        /// <summary>
        /// Settings file for the current disk; it stays empty while no supported disk is selected,
        /// and ToolsSaveFile then writes nothing.
        /// </summary>
        string strSavePath = "";
        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, which is why its handler
        /// goes through Invoke to touch controls.
        /// </summary>
        System.Timers.Timer timersTimer = new System.Timers.Timer();
        #endregion

        /// <summary>
        /// 建立介面
        /// </summary>
        public Tools(Panel tmpPanel)
        {
            #region Not Pelvanex Disk頁面
            // Added to the host panel before any other control. Because WinForms draws lower
            // collection indexes in front, this overlay, sized to the host, covers the whole page
            // when Refresh makes it visible.
            NotCervozdisk = new Panel();
            tmpPanel.Controls.Add(NotCervozdisk);
            NotCervozdisk.Size = tmpPanel.Size;
            NotCervozdisk.BackColor = Color.White;
            NotCervozdisk.Visible = false;
            Label NotPelvanexText = new Label();
            NotCervozdisk.Controls.Add(NotPelvanexText);
            NotPelvanexText.ForeColor = Color.FromArgb(193, 32, 0);
            NotPelvanexText.Text = "This function is only valid for Pelvanex disk";
            NotPelvanexText.Font = new Font("", 12, FontStyle.Regular);
            NotPelvanexText.TextAlign = ContentAlignment.MiddleCenter;
            NotPelvanexText.Width = NotCervozdisk.Width;
            NotPelvanexText.Location = new Point(0,8);
            #endregion

            #region Alert區塊
            // Layout uses a left margin of 25 + 38 = 63 pixels. Most controls are placed from the
            // location and size of the one before them, so moving or resizing one shifts the rest
            // of its row.
            PictureBox Icon_Alert = new PictureBox();
            tmpPanel.Controls.Add(Icon_Alert);
            Icon_Alert.BackgroundImage = Properties.Resources.icon_alert;
            Icon_Alert.Size = Properties.Resources.icon_alert.Size;
            Icon_Alert.Location = new Point(25+38, 25+3);
            
            Label Title_Alert = new Label();
            tmpPanel.Controls.Add(Title_Alert);
            Title_Alert.TextAlign = ContentAlignment.MiddleLeft;
            Title_Alert.Text = "Alert";
            Title_Alert.Font = new Font("Arial",16,FontStyle.Bold);
            Title_Alert.Height = 28;
            // A new label is 100 pixels wide by default, so this leaves the title 65 pixels wide;
            // the other Width -= and Width += lines below adjust from the same default.
            Title_Alert.Width -= 35;
            Title_Alert.ForeColor = Color.FromArgb(193, 32, 0);
            Title_Alert.Location = new Point(Icon_Alert.Location.X + Icon_Alert.Width + 7, Icon_Alert.Location.Y);

            Label TitleDesc = new Label();
            tmpPanel.Controls.Add(TitleDesc);
            TitleDesc.TextAlign = ContentAlignment.MiddleLeft;
            TitleDesc.Text = "Pelvanex FlashMonitor sends appointed emails an alert\nonce the disk figures reach the set parameters";
            TitleDesc.Font = new Font("Arial", 6, FontStyle.Bold);
            TitleDesc.Height = 28;
            TitleDesc.Width = 220;
            TitleDesc.ForeColor = Color.FromArgb(121, 121, 121);
            TitleDesc.Location = new Point(Title_Alert.Location.X + Title_Alert.Width + 7, Title_Alert.Location.Y);

            Label Value_Temp = new Label();
            tmpPanel.Controls.Add(Value_Temp);
            Value_Temp.Height = 23;
            Value_Temp.Text = "Temperature";
            Value_Temp.TextAlign = ContentAlignment.MiddleLeft;
            Value_Temp.Font = new Font("Arial", 10, FontStyle.Bold);
            Value_Temp.ForeColor = Color.FromArgb(0,0,0);
            // Value_Temp keeps the default width of 100, so the Celsius icon after it starts at x
            // = 63 + 100 = 163.
            Value_Temp.Location = new Point(25 + 38, Icon_Alert.Location.Y + Icon_Alert.Height + 29);

            tmpPanel.Controls.Add(PB_TempC);
            PB_TempC.BackgroundImage = Properties.Resources.temp_c_on;
            PB_TempC.Size = Properties.Resources.temp_c_on.Size;
            PB_TempC.Location = new Point(Value_Temp.Location.X + Value_Temp.Width, Value_Temp.Location.Y + 2);
            // The unit icons change only bUseTempC and their pictures; limits already typed are
            // not converted and are read in the newly chosen unit.
            PB_TempC.Click += new EventHandler(PB_TempC_Click);

            tmpPanel.Controls.Add(PB_TempF);
            PB_TempF.BackgroundImage = Properties.Resources.temp_f_off;
            PB_TempF.Size = Properties.Resources.temp_f_off.Size;
            PB_TempF.Location = new Point(PB_TempC.Location.X + PB_TempC.Width + 7, PB_TempC.Location.Y);
            PB_TempF.Click += new EventHandler(PB_TempF_Click);

            Label WordAbove = new Label();
            tmpPanel.Controls.Add(WordAbove);
            WordAbove.Height = 24;
            WordAbove.Width-=55;
            WordAbove.Text = "Above";
            WordAbove.TextAlign = ContentAlignment.MiddleLeft;
            WordAbove.Font = new Font("Arial", 9, FontStyle.Bold);
            WordAbove.ForeColor = Color.FromArgb(121, 121, 121);
            WordAbove.Location = new Point(PB_TempF.Location.X + PB_TempF.Width + 2, Value_Temp.Location.Y);

            tmpPanel.Controls.Add(Value_TempAbove);
            Value_TempAbove.Height = 24;
            Value_TempAbove.Width = 40;
            Value_TempAbove.TextAlign = HorizontalAlignment.Center;
            Value_TempAbove.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_TempAbove.ForeColor = Color.FromArgb(0, 0, 0);
            Value_TempAbove.Location = new Point(WordAbove.Location.X + WordAbove.Width, WordAbove.Location.Y);

            Label WordUnder = new Label();
            tmpPanel.Controls.Add(WordUnder);
            WordUnder.Height = 24;
            WordUnder.Width -= 55;
            WordUnder.Text = "Under";
            WordUnder.TextAlign = ContentAlignment.MiddleLeft;
            WordUnder.Font = new Font("Arial", 9, FontStyle.Bold);
            WordUnder.ForeColor = Color.FromArgb(121, 121, 121);
            WordUnder.Location = new Point(Value_TempAbove.Location.X + Value_TempAbove.Width + 2, Value_Temp.Location.Y);

            tmpPanel.Controls.Add(Value_TempUnder);
            Value_TempUnder.Height = 24;
            Value_TempUnder.Width = 40;
            Value_TempUnder.TextAlign = HorizontalAlignment.Center;
            Value_TempUnder.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_TempUnder.ForeColor = Color.FromArgb(0, 0, 0);
            Value_TempUnder.Location = new Point(WordUnder.Location.X + WordUnder.Width, WordAbove.Location.Y);

            Label Value_Capacity_Label = new Label();
            tmpPanel.Controls.Add(Value_Capacity_Label);
            Value_Capacity_Label.Height = 24;
            Value_Capacity_Label.Width -= 22;
            Value_Capacity_Label.Text = "Capacity" ;
            Value_Capacity_Label.TextAlign = ContentAlignment.MiddleLeft;
            Value_Capacity_Label.Font = new Font("Arial", 10, FontStyle.Bold);
            Value_Capacity_Label.ForeColor = Color.FromArgb(0, 0, 0);
            // Each limit row sits 24 + 18 = 42 pixels below the row above, counted from the
            // Temperature row.
            Value_Capacity_Label.Location = new Point(25 + 38, Value_Temp.Location.Y + 24+18);

            tmpPanel.Controls.Add(Value_Capacity);
            Value_Capacity.Height = 24;
            Value_Capacity.Width = 40;
            Value_Capacity.TextAlign = HorizontalAlignment.Center;
            Value_Capacity.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_Capacity.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Capacity.Location = new Point(Value_Capacity_Label.Location.X + Value_Capacity_Label.Width, Value_Capacity_Label.Location.Y);

            Label Value_GB = new Label();
            tmpPanel.Controls.Add(Value_GB);
            Value_GB.Height = 24;
            Value_GB.Text = "GB";
            Value_GB.TextAlign = ContentAlignment.MiddleLeft;
            Value_GB.Font = new Font("Arial", 9, FontStyle.Bold);
            Value_GB.ForeColor = Color.FromArgb(121, 121, 121);
            Value_GB.Location = new Point(Value_Capacity.Location.X + Value_Capacity.Width + 2, Value_Capacity.Location.Y);

            Label Value_Health_Label = new Label();
            tmpPanel.Controls.Add(Value_Health_Label);
            Value_Health_Label.Height = 24;
            Value_Health_Label.Width+=11;
            Value_Health_Label.Text = "Health Status";
            Value_Health_Label.TextAlign = ContentAlignment.MiddleLeft;
            Value_Health_Label.Font = new Font("Arial", 10, FontStyle.Bold);
            Value_Health_Label.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Health_Label.Location = new Point(25 + 38, Value_Capacity_Label.Location.Y+24+18);

            tmpPanel.Controls.Add(Value_Health);
            Value_Health.Height = 24;
            Value_Health.Width = 40;
            Value_Health.TextAlign = HorizontalAlignment.Center;
            Value_Health.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_Health.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Health.Location = new Point(Value_Health_Label.Location.X + Value_Health_Label.Width, Value_Health_Label.Location.Y);              

            Label Value_Percent = new Label();
            tmpPanel.Controls.Add(Value_Percent);
            Value_Percent.Height = 24;
            Value_Percent.Text = "%";
            Value_Percent.TextAlign = ContentAlignment.MiddleLeft;
            Value_Percent.Font = new Font("Arial", 9, FontStyle.Bold);
            Value_Percent.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Percent.Location = new Point(Value_Health.Location.X + Value_Health.Width + 2, Value_Health.Location.Y);


            Label Value_Life_Label = new Label();
            tmpPanel.Controls.Add(Value_Life_Label);
            Value_Life_Label.Height = 24;
            Value_Life_Label.Width += 50;
            Value_Life_Label.Text = "Lifespan Estimation";
            Value_Life_Label.TextAlign = ContentAlignment.MiddleLeft;
            Value_Life_Label.Font = new Font("Arial", 10, FontStyle.Bold);
            Value_Life_Label.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Life_Label.Location = new Point(25 + 38, Value_Health_Label.Location.Y+24+18);
            
            tmpPanel.Controls.Add(Value_LifeYear);
            Value_LifeYear.Height = 24;
            Value_LifeYear.Width = 40;
            Value_LifeYear.TextAlign = HorizontalAlignment.Center;
            Value_LifeYear.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_LifeYear.ForeColor = Color.FromArgb(0, 0, 0);
            Value_LifeYear.Location = new Point(Value_Life_Label.Location.X + Value_Life_Label.Width, Value_Life_Label.Location.Y);         
            

            Label Value_Years = new Label();
            tmpPanel.Controls.Add(Value_Years);
            Value_Years.Height = 24;
            Value_Years.Width -= 55;
            Value_Years.Text = "Years";
            Value_Years.TextAlign = ContentAlignment.MiddleLeft;
            Value_Years.Font = new Font("Arial", 9, FontStyle.Bold);
            Value_Years.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Years.Location = new Point(Value_LifeYear.Location.X + Value_LifeYear.Width + 2, Value_LifeYear.Location.Y);

            tmpPanel.Controls.Add(Value_LifeDays);
            Value_LifeDays.Height = 24;
            Value_LifeDays.Width = 40;
            Value_LifeDays.TextAlign = HorizontalAlignment.Center;
            Value_LifeDays.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_LifeDays.ForeColor = Color.FromArgb(0, 0, 0);
            Value_LifeDays.Location = new Point(Value_Years.Location.X + Value_Years.Width, Value_Years.Location.Y);        
            

            Label Value_Days = new Label();
            tmpPanel.Controls.Add(Value_Days);
            Value_Days.Height = 24;
            Value_Days.Width -= 55;
            Value_Days.Text = "Days";
            Value_Days.TextAlign = ContentAlignment.MiddleLeft;
            Value_Days.Font = new Font("Arial", 9, FontStyle.Bold);
            Value_Days.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Days.Location = new Point(Value_LifeDays.Location.X + Value_LifeDays.Width + 2, Value_LifeDays.Location.Y);


            Label Value_Refresh_Label = new Label();
            tmpPanel.Controls.Add(Value_Refresh_Label);
            Value_Refresh_Label.Height = 24;
            Value_Refresh_Label.Width -= 10;
            Value_Refresh_Label.Text = "Refresh by";
            Value_Refresh_Label.TextAlign = ContentAlignment.MiddleLeft;
            Value_Refresh_Label.Font = new Font("Arial", 10, FontStyle.Bold);
            Value_Refresh_Label.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Refresh_Label.Location = new Point(25 + 38, Value_Life_Label.Location.Y+24+18);
            
            tmpPanel.Controls.Add(Value_Refresh);
            Value_Refresh.Height = 24;
            Value_Refresh.Width = 40;
            Value_Refresh.TextAlign = HorizontalAlignment.Center;
            Value_Refresh.Font = new Font("Arial", 10, FontStyle.Regular);
            Value_Refresh.ForeColor = Color.FromArgb(0, 0, 0);
            Value_Refresh.Location = new Point(Value_Refresh_Label.Location.X + Value_Refresh_Label.Width, Value_Refresh_Label.Location.Y);

            tmpPanel.Controls.Add(Value_RefreshTime);
            // OwnerDrawVariable hands item painting to Value_RefreshTime_DrawItem, which draws
            // each item's text centred.
            Value_RefreshTime.DrawMode = DrawMode.OwnerDrawVariable;
            Value_RefreshTime.Size = new Size(60, 40);
            Value_RefreshTime.Location = new Point(Value_Refresh.Location.X + Value_Refresh.Width + 5, Value_Refresh.Location.Y + 2);
            Value_RefreshTime.Font = new Font("Arial", 7, FontStyle.Regular);
            // These item texts are what CheckValue and ToolsReadFile compare against, so they must
            // stay "Days" and "Months"; any other text is treated as years in both places.
            Value_RefreshTime.Items.Add("Days");
            Value_RefreshTime.Items.Add("Months");
            Value_RefreshTime.Items.Add("Years");
            Value_RefreshTime.DrawItem += new DrawItemEventHandler(Value_RefreshTime_DrawItem);
            // Index 0 makes Days the unit until a loaded file says otherwise.
            Value_RefreshTime.SelectedIndex = 0;

            #endregion

            #region 保存Button
            tmpPanel.Controls.Add(PB_Save);
            // Save starts with its disabled picture; EditFunctions swaps the Save and Edit
            // pictures with every mode change.
            PB_Save.BackgroundImage = Properties.Resources.button_save_invalid;
            PB_Save.Size = Properties.Resources.button_save_invalid.Size;
            // Save is placed 38 pixels in from the host panel's right edge at y 28, and Edit goes
            // 8 pixels to its left.
            PB_Save.Location = new Point(tmpPanel.Width - 38 - PB_Save.Width, 28);
            PB_Save.Click += new EventHandler(PB_Save_Click);
            #endregion

            #region 修改Button
            tmpPanel.Controls.Add(PB_Edit);
            PB_Edit.BackgroundImage = Properties.Resources.button_edit;
            PB_Edit.Size = Properties.Resources.button_edit.Size;
            PB_Edit.Location = new Point(PB_Save.Location.X - 8 - PB_Edit.Width, 28);
            PB_Edit.Click += new EventHandler(PB_Edit_Click);
            #endregion

            #region Enable_Alert Checkbox
            tmpPanel.Controls.Add(Enable_Alert);
            // The fixed x of 408 also starts the mail column below, since the From, To, Host, Port
            // and ID labels reuse this x.
            Enable_Alert.Location = new Point(408, 28);
            Enable_Alert.Size = new Size(24, 24);

            Label Enable_Alert_Label = new Label();
            tmpPanel.Controls.Add(Enable_Alert_Label);
            Enable_Alert_Label.Text = "Enable Alert Function";
            Enable_Alert_Label.Font = new Font("Arial", 8, FontStyle.Regular);
            Enable_Alert_Label.ForeColor = Color.FromArgb(0, 0, 0);
            Enable_Alert_Label.Location = new Point(Enable_Alert.Location.X + Enable_Alert.Width, Enable_Alert.Location.Y + 4);
            Enable_Alert_Label.Width += 10;
            #endregion

            #region From
            Label Value_From_Label = new Label();
            tmpPanel.Controls.Add(Value_From_Label);
            Value_From_Label.Height = 24;
            Value_From_Label.Width = 37;
            Value_From_Label.Text = "From";
            Value_From_Label.TextAlign = ContentAlignment.MiddleRight;
            Value_From_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Value_From_Label.ForeColor = Color.FromArgb(121, 121, 121);
            // The mail column's first row shares the Temperature row's y, so both columns start
            // level.
            Value_From_Label.Location = new Point(408, Value_Temp.Location.Y);

            tmpPanel.Controls.Add(Value_From);
            Value_From.Height = 24;
            Value_From.Width = 265;
            Value_From.TextAlign = HorizontalAlignment.Left;
            Value_From.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_From.ForeColor = Color.FromArgb(121, 121, 121);
            Value_From.Location = new Point(Value_From_Label.Location.X + Value_From_Label.Width + 9, Value_Temp.Location.Y + 2);
            #endregion

            #region To
            Label Value_To_Label = new Label();
            tmpPanel.Controls.Add(Value_To_Label);
            Value_To_Label.Height = 24;
            Value_To_Label.Width = 37;
            Value_To_Label.Text = "To";
            Value_To_Label.TextAlign = ContentAlignment.MiddleRight;
            Value_To_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Value_To_Label.ForeColor = Color.FromArgb(121, 121, 121);
            Value_To_Label.Location = new Point(Value_From_Label.Location.X,Value_From_Label.Location.Y + Value_From_Label.Height + 10);

            tmpPanel.Controls.Add(Value_To);
            Value_To.Height = 24;
            Value_To.Width = 265;
            Value_To.TextAlign = HorizontalAlignment.Left;
            Value_To.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_To.ForeColor = Color.FromArgb(121, 121, 121);
            Value_To.Location = new Point(Value_To_Label.Location.X + Value_To_Label.Width + 9, Value_To_Label.Location.Y + 2);
            #endregion

            #region Host
            Label Value_SMTP = new Label();
            tmpPanel.Controls.Add(Value_SMTP);
            Value_SMTP.Height = 24;
            Value_SMTP.Text = "SMTP Server";
            Value_SMTP.TextAlign = ContentAlignment.TopLeft;
            Value_SMTP.Font = new Font("Arial", 10, FontStyle.Bold);
            Value_SMTP.ForeColor = Color.FromArgb(0, 0, 0);
            Value_SMTP.Location = new Point(Value_From_Label.Location.X, Value_To_Label.Location.Y + Value_To_Label.Height + 21);

            Label Value_Host_Label = new Label();
            tmpPanel.Controls.Add(Value_Host_Label);
            Value_Host_Label.Height = 24;
            Value_Host_Label.Width = 37;
            Value_Host_Label.Text = "Host";
            Value_Host_Label.TextAlign = ContentAlignment.MiddleRight;
            Value_Host_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Value_Host_Label.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Host_Label.Location = new Point(Value_From_Label.Location.X, Value_SMTP.Location.Y + Value_SMTP.Height + 5);

            tmpPanel.Controls.Add(Value_Host);
            Value_Host.Height = 24;
            Value_Host.Width = 265;
            Value_Host.TextAlign = HorizontalAlignment.Left;
            Value_Host.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_Host.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Host.Location = new Point(Value_Host_Label.Location.X + Value_Host_Label.Width + 9, Value_Host_Label.Location.Y + 2);
            #endregion

            #region Port
            Label Value_Port_Label = new Label();
            tmpPanel.Controls.Add(Value_Port_Label);
            Value_Port_Label.Height = 24;
            Value_Port_Label.Width = 37;
            Value_Port_Label.Text = "Port";
            Value_Port_Label.TextAlign = ContentAlignment.MiddleRight;
            Value_Port_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Value_Port_Label.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Port_Label.Location = new Point(Value_From_Label.Location.X, Value_Host.Location.Y + Value_Host.Height + 10);

            tmpPanel.Controls.Add(Value_Port);
            Value_Port.Height = 24;
            Value_Port.Width = 150;
            Value_Port.TextAlign = HorizontalAlignment.Left;
            Value_Port.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_Port.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Port.Location = new Point(Value_Port_Label.Location.X + Value_Port_Label.Width + 9, Value_Port_Label.Location.Y + 2);

            tmpPanel.Controls.Add(Enable_SMTPS);
            Enable_SMTPS.Size = new Size(24, 24);
            Enable_SMTPS.Location = new Point(Value_Port.Location.X + Value_Port.Width + 10, Value_Port.Location.Y);

            Label Enable_SMTPS_Label = new Label();
            tmpPanel.Controls.Add(Enable_SMTPS_Label);
            Enable_SMTPS_Label.Height = 24;
            Enable_SMTPS_Label.Text = "SMTPS / SSL";
            Enable_SMTPS_Label.TextAlign = ContentAlignment.MiddleLeft;
            Enable_SMTPS_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Enable_SMTPS_Label.ForeColor = Color.FromArgb(0, 0, 0);
            Enable_SMTPS_Label.Location = new Point(Enable_SMTPS.Location.X + Enable_SMTPS.Width, Value_Port.Location.Y);           
            #endregion

            #region ID
            Label Value_ID_Label = new Label();
            tmpPanel.Controls.Add(Value_ID_Label);
            Value_ID_Label.Height = 24;
            Value_ID_Label.Width = 37;
            Value_ID_Label.Text = "ID";
            Value_ID_Label.TextAlign = ContentAlignment.MiddleRight;
            Value_ID_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Value_ID_Label.ForeColor = Color.FromArgb(121, 121, 121);
            Value_ID_Label.Location = new Point(Value_From_Label.Location.X, Value_Port.Location.Y + Value_Port.Height + 10);

            tmpPanel.Controls.Add(Value_ID);
            Value_ID.Height = 24;
            Value_ID.Width = 100;
            Value_ID.TextAlign = HorizontalAlignment.Left;
            Value_ID.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_ID.ForeColor = Color.FromArgb(121, 121, 121);
            Value_ID.Location = new Point(Value_ID_Label.Location.X + Value_ID_Label.Width + 9, Value_ID_Label.Location.Y + 2);            

            Label Value_Password_Label = new Label();
            tmpPanel.Controls.Add(Value_Password_Label);
            Value_Password_Label.Height = 24;
            Value_Password_Label.Width = 50;
            Value_Password_Label.Text = "Password";
            Value_Password_Label.TextAlign = ContentAlignment.MiddleRight;
            Value_Password_Label.Font = new Font("Arial", 7, FontStyle.Regular);
            Value_Password_Label.ForeColor = Color.FromArgb(121, 121, 121);
            // The password label uses the same row offset as the ID label, 10 pixels below the
            // Port box.
            Value_Password_Label.Location = new Point(Value_ID.Location.X + Value_ID.Width + 16, Value_Port.Location.Y + Value_Port.Height + 10);

            tmpPanel.Controls.Add(Value_Password);
            Value_Password.Height = 24;
            Value_Password.Width = 93;
            Value_Password.TextAlign = HorizontalAlignment.Left;
            Value_Password.Font = new Font("Arial", 8, FontStyle.Regular);
            Value_Password.ForeColor = Color.FromArgb(121, 121, 121);
            Value_Password.Location = new Point(Value_Password_Label.Location.X + Value_Password_Label.Width + 9, Value_ID_Label.Location.Y + 2);
            // With UseSystemPasswordChar set, the system mask character is shown and the '*' given
            // as PasswordChar has no visible effect.
            Value_Password.UseSystemPasswordChar = true;
            Value_Password.PasswordChar = '*';
            #endregion

            #region Email Test Button
            tmpPanel.Controls.Add(EmailTest);
            EmailTest.BackgroundImage = Properties.Resources.button_test_invalid;
            EmailTest.Size = Properties.Resources.button_test_invalid.Size;
            // The Test button is right-aligned like Save and sits 20 pixels below the ID row.
            EmailTest.Location = new Point(tmpPanel.Width - 38 - EmailTest.Width, Value_ID_Label.Location.Y + Value_ID_Label.Height + 20);
            EmailTest.Click +=new EventHandler(EmailTest_Click);
            #endregion

            #region Security Erase
            Panel Security_Panel = new Panel();
            tmpPanel.Controls.Add(Security_Panel);
            Security_Panel.BackColor = Color.FromArgb(37, 37, 37);
            // The erase strip has a fixed position at y 345 with the host panel's full width and a
            // height of 100; its children are placed relative to this panel, not the host.
            Security_Panel.Location = new Point(0, 345);
            Security_Panel.Size = new Size(tmpPanel.Width, 100);

            PictureBox Erase_Icon = new PictureBox();
            Security_Panel.Controls.Add(Erase_Icon);
            Erase_Icon.BackgroundImage = CysaVex._0.Properties.Resources.icon_erase;
            Erase_Icon.Size = CysaVex._0.Properties.Resources.icon_erase.Size;
            Erase_Icon.Location = new Point(25+38, 25-2);

            Label Erase_Label = new Label();
            Security_Panel.Controls.Add(Erase_Label);
            Erase_Label.Text = "Security Erase";
            Erase_Label.TextAlign = ContentAlignment.MiddleLeft;
            Erase_Label.Height = Erase_Icon.Height;
            Erase_Label.Width += 38;
	        Erase_Label.Font = new Font("Arial",13,FontStyle.Bold);
			Erase_Label.ForeColor = Color.FromArgb(255,255,255);
            Erase_Label.Location = new Point(Erase_Icon.Location.X + Erase_Icon.Width, Erase_Icon.Location.Y);
            
            float BarValue = 0;
            Security_Panel.Controls.Add(Bar);
            // The bar is 356 + 40 = 396 by 10 pixels.
            Bar.Size = new Size(356+40, 10);
            Bar.Location = new Point(Erase_Label.Location.X + Erase_Label.Width + 12, 25+4+3);
            Bar.BackColor = Color.FromArgb(223,223,223);
            Bitmap myBitmap = new Bitmap(Bar.ClientRectangle.Width,Bar.ClientRectangle.Height);
            Graphics g = Graphics.FromImage(myBitmap);
	        // The filled part is a rectangle outline whose pen is as thick as the bar and whose
	        // width is Bar.Width * BarValue / 100. At 0 nothing shows; at 30 it is 396 * 30 / 100
	        // = 118.8 pixels.
	        g.DrawRectangle(new Pen(Color.FromArgb(3,80,141),Bar.Height),0,0,Bar.Width*BarValue/100,Bar.Height);
            Bar.Image = myBitmap;

            Security_Panel.Controls.Add(Value_Bar);
            // The percentage label starts at "0", matching the empty bar.
            Value_Bar.Text = BarValue.ToString();
            Value_Bar.TextAlign = ContentAlignment.MiddleRight;
            Value_Bar.Height = 18;   
	        Value_Bar.Font = new Font("Arial",14,FontStyle.Regular);
			Value_Bar.ForeColor = Color.FromArgb(255,255,255);
            // The number sits above the bar, four icon widths in from its left end, and the "%"
            // label is placed right after it.
            Value_Bar.Location = new Point(Bar.Location.X + Erase_Icon.Width * 4, Bar.Location.Y - 5 - Value_Bar.Height);

            Label Value_Bar_P = new Label();
            Security_Panel.Controls.Add(Value_Bar_P);
            Value_Bar_P.Text = "%";
            Value_Bar_P.TextAlign = ContentAlignment.MiddleLeft;
            Value_Bar_P.Height = 11;
            Value_Bar_P.Width += 38;
	        Value_Bar_P.Font = new Font("Arial",8,FontStyle.Regular);
			Value_Bar_P.ForeColor = Color.FromArgb(255,255,255);
            Value_Bar_P.Location = new Point(Value_Bar.Location.X + Value_Bar.Width, Bar.Location.Y - 5 - Value_Bar_P.Height);

            Security_Panel.Controls.Add(PB_Start);
            PB_Start.BackgroundImage = Properties.Resources.button_start;
            PB_Start.Size = Properties.Resources.button_start.Size;
            PB_Start.Location = new Point(Security_Panel.Width - 50 - PB_Start.Width, 25-2);
            // Start is the only entry to the erase and runs PB_Start_Click on the UI thread.
            PB_Start.Click += new EventHandler(PB_Start_Click);

            Label Security_Warning = new Label();
            Security_Panel.Controls.Add(Security_Warning);
            Security_Warning.Height = 18;
            Security_Warning.Width -= 45;
            Security_Warning.TextAlign = ContentAlignment.MiddleLeft;
            Security_Warning.Text = "Waming";
	        Security_Warning.Font = new Font("Arial",8,FontStyle.Bold);
			Security_Warning.ForeColor = Color.FromArgb(205, 0, 0);
            Security_Warning.Location = new Point(Erase_Icon.Location.X, Erase_Icon.Location.Y + Erase_Icon.Height + 7);
            
            Label Security_Warning_Description = new Label();
            Security_Panel.Controls.Add(Security_Warning_Description);
            Security_Warning_Description.Height = 36;
            Security_Warning_Description.Width = 600;
            Security_Warning_Description.TextAlign = ContentAlignment.MiddleLeft;
            Security_Warning_Description.Text = "When security erase is performed to the target disk. All its cells would be marked as empty.\nRestarting it to factory default status. Please do not perform such erase to the disk system.";
	        Security_Warning_Description.Font = new Font("Arial",7,FontStyle.Regular);
			Security_Warning_Description.ForeColor = Color.FromArgb(121,121,121);
            Security_Warning_Description.Location = new Point(Security_Warning.Location.X + Security_Warning.Width, Erase_Icon.Location.Y + Erase_Icon.Height + 5);      
            #endregion

            #region Email功能開關
            // The page opens locked: Save is disabled, Edit is enabled, and every field is greyed
            // until Edit is pressed.
            EditFunctions(false);
            #endregion

            #region Email Timer
            // The timer stays off until an erase is confirmed; each 1000 ms Elapsed advances the
            // bar by one tenth.
            timersTimer.Enabled = false;
            timersTimer.Interval = 1000;
            timersTimer.Elapsed += new System.Timers.ElapsedEventHandler(timersTimer_Elapsed);
            #endregion
        }

        /// <summary>
        /// A limit or a reading as a number; NaN for text that is none (a limit typed wrong, the
        /// "--" of a drive without temperature), so no comparison with it holds.
        /// </summary>
        static float ValueOf(string strValue)
        {
            float fValue;
            // Parses with the current culture, so "42" gives 42 and "--" gives NaN; whether "1.5"
            // or "1,5" parses depends on that culture's decimal separator.
            return float.TryParse(strValue, out fValue) ? fValue : float.NaN;
        }

        /// <summary>
        /// DriverClass的Check Value條件，匯傳入各Value，回傳成文字錯誤訊息
        /// </summary>
        public string CheckValue(ATACommand tmpATA,ComboBox tmpPartition,string LifeYear,string LifeDay)
        {
            // tmp collects one line for each limit crossed; an empty result means the alert is off
            // or nothing was crossed.
            string tmp = "";
            if (Enable_Alert.Checked == true)
            {
                if (Enable_Alert.Checked == true)
                {
                    // The limit is read in the unit chosen by bUseTempC. With C_Temperature "65"
                    // and Above "60", 65 > 60 appends the line that says the temperature is above
                    // 60℃.
                    if (Value_TempAbove.Text != "")
                    {
                        if (bUseTempC == true)
                        {
                            if (ValueOf(tmpATA.C_Temperature) > ValueOf(Value_TempAbove.Text))
                            {
                                tmp += "DUT's temperature is above " + (Value_TempAbove.Text + "℃ ( Current is " + tmpATA.C_Temperature + "℃\r\n");
                            }
                        }
                        else
                        {
                            if (ValueOf(tmpATA.F_Temperature) > ValueOf(Value_TempAbove.Text))
                            {
                                tmp += "DUT's temperature is above " + (Value_TempAbove.Text + "℉ ( Current is  " + tmpATA.F_Temperature + "℉\r\n");
                            }
                        }
                    }

                    // Under uses a strict <, so a reading equal to the limit raises nothing, just
                    // as equality raises nothing for Above.
                    if (Value_TempUnder.Text != "")
                    {
                        if (bUseTempC == true)
                        {
                            if (ValueOf(tmpATA.C_Temperature) < ValueOf(Value_TempUnder.Text))
                            {
                                tmp += "DUT's temperature is under " + (Value_TempUnder.Text + "℃ ( Current is " + tmpATA.C_Temperature + "℃\r\n");
                            }
                        }
                        else
                        {
                            if (ValueOf(tmpATA.F_Temperature) < ValueOf(Value_TempUnder.Text))
                            {
                                tmp += "DUT's temperature is under " + (Value_TempUnder.Text + "℉ ( Current is  " + tmpATA.F_Temperature + "℉\r\n");
                            }
                        }
                    }

                    #region Capacity
                    // Skipped while the partition box shows "No Partition". Otherwise every item
                    // in the box is passed to GetDiskFreeSpaceEx as a path, and its free and total
                    // byte counts are summed over all items.
                    if (Value_Capacity.Text != "" && tmpPartition.Text != "No Partition")
                    {
                        UInt64 AllFreeBytesToCaller = 0;
                        UInt64 AllTotalBytes = 0;
                        UInt64 AllFreeBytes = 0;
                        for (int j = 0; j < tmpPartition.Items.Count; j++)
                        {
                            UInt64 FreeBytesToCaller = 0;
                            UInt64 TotalBytes = 0;
                            UInt64 FreeBytes = 0;
                            Win32API.GetDiskFreeSpaceEx(tmpPartition.Items[j].ToString(), out FreeBytesToCaller, out TotalBytes, out FreeBytes);
                            AllFreeBytesToCaller += FreeBytesToCaller;
                            AllTotalBytes += TotalBytes;
                            AllFreeBytes += FreeBytes;
                        }
                        // Used is total minus free, and free is then total minus used, which
                        // leaves AllFreeBytes at the summed free bytes. For example, a total of
                        // 500 GiB with 120 GiB free gives used 380 and free 120 again.
                        UInt64 UsedBytes = AllTotalBytes - AllFreeBytes;
                        AllFreeBytes = AllTotalBytes - UsedBytes;
                        // The limit is in GiB and multiplied in float: "20" becomes 20 × 1024³ =
                        // 21,474,836,480 bytes, and the byte count is compared as a float. The
                        // message shows free space in GiB to two decimals, so 16,106,127,360 bytes
                        // reads as 15.00.
                        if (AllFreeBytes < ValueOf(Value_Capacity.Text) * 1024 * 1024 * 1024)
                        {
                            tmp += "DUT's Capacity is under " + (Value_Capacity.Text + "GB (Current is " + ((float)AllFreeBytes / 1024 / 1024 / 1024).ToString("F") + "GB\r\n");
                        }
                    }
                    #endregion

                    // Health is compared as a number; a reading of 85 with a limit of 90 appends a
                    // line, and an empty or unparsable limit does not.
                    if (Value_Health.Text != "" && ValueOf(tmpATA.Health) < ValueOf(Value_Health.Text))
                    {
                        tmp += "DUT's Health is under " + (Value_Health.Text + "% (Current is " + tmpATA.Health + "%\r\n");
                    }
                    // The year check is skipped while the estimate is "----". When the year part
                    // is below the limit, the line gives the current estimate and then the limit,
                    // written with 0 for an empty days field; for example, limit 3 with empty days
                    // ends "3 Year 0 Day".
                    if (Value_LifeYear.Text != "" && LifeYear != "----" && ValueOf(LifeYear) < ValueOf(Value_LifeYear.Text))
                    {
                        tmp += "Lifespan Estimation" + (LifeYear + " Year " + LifeDay + " Day Under");
                        if (Value_LifeYear.Text == "" && Value_LifeDays.Text != "")
                        {
                            tmp += "0 Year " + (Value_LifeDays.Text + "Day\r\n");
                        }
                        else if (Value_LifeYear.Text != "" && Value_LifeDays.Text == "")
                        {
                            tmp += Value_LifeYear.Text + " Year 0 Day\r\n";
                        }
                        else
                        {
                            tmp += Value_LifeYear.Text + " Year " + Value_LifeDays.Text + " Day\r\n";
                        }
                    }
                    // The day check runs on its own and is skipped while the day estimate is
                    // "---". The year and day checks can both fire, which appends two lifespan
                    // lines.
                    if (Value_LifeDays.Text != "" && LifeDay != "---" && ValueOf(LifeDay) < ValueOf(Value_LifeDays.Text))
                    {
                        tmp += "Lifespan Estimation" + (LifeYear + " Year " + LifeDay + " Day Under");
                        if (Value_LifeYear.Text == "" && Value_LifeDays.Text != "")
                        {
                            tmp += "0 Year " + (Value_LifeDays.Text + "Day\r\n");
                        }
                        else if (Value_LifeYear.Text != "" && Value_LifeDays.Text == "")
                        {
                            tmp += Value_LifeYear.Text + " Year 0 Day\r\n";
                        }
                        else
                        {
                            tmp += Value_LifeYear.Text + " Year " + Value_LifeDays.Text + " Day\r\n";
                        }
                    }
                    // Age since the last save comes from SaveTicks. Months are Days / 30 and years
                    // are Days / 365, both in integer division, and the test is strictly greater.
                    // With a limit of 3 Months, 119 days gives 3, which is not above 3, while 120
                    // days gives 4 and fires.
                    if (Value_Refresh.Text != "" && SaveTicks != 0)
                    {
                        long Ticks = DateTime.Now.Ticks - SaveTicks;
                        TimeSpan tsTime = new TimeSpan(Ticks);
                        if (Value_RefreshTime.Text == "Days")
                        {
                            if (tsTime.Days > ValueOf(Value_Refresh.Text))
                            {
                                tmp += "Reflash time is up";
                            }
                        }
                        else if (Value_RefreshTime.Text == "Months")
                        {
                            if (tsTime.Days / 30 > ValueOf(Value_Refresh.Text))
                            {
                                tmp += "Reflash time is up";
                            }
                        }
                        else
                        {
                            if (tsTime.Days / 365 > ValueOf(Value_Refresh.Text))
                            {
                                tmp += "Reflash time is up";
                            }
                        }
                    }


                }
            }
            // The caller gets all lines joined in the order of the checks above.
            return tmp;
        }

        /// <summary>
        /// Email功能開關
        /// </summary>
        void EditFunctions(bool bEnable)
        {
            // Switches the page between edit mode (true) and locked mode (false), toggling every
            // input together with the Save and Edit pictures so that exactly one of those two
            // buttons is enabled.
            if (bEnable == true)
            {
                PB_Save.BackgroundImage = Properties.Resources.button_save;
                PB_Save.Enabled = true;
                PB_Edit.BackgroundImage = Properties.Resources.button_edit_invalid;
                PB_Edit.Enabled = false;

                Enable_Alert.Enabled = true;

                PB_TempC.Enabled = true;
                PB_TempF.Enabled = true;
                // Redraws the unit icons from bUseTempC, because locked mode draws both of them as
                // off.
                ChgTempIcon();

                Value_TempAbove.Enabled = true;
                Value_TempUnder.Enabled = true;

                Value_Capacity.Enabled = true;
                Value_Health.Enabled = true;

                Value_LifeYear.Enabled = true;
                Value_LifeDays.Enabled = true;

                Value_Refresh.Enabled = true;
                Value_RefreshTime.Enabled = true;

                Value_From.Enabled = true;
                Value_To.Enabled = true;

                Value_Host.Enabled = true;
                Value_Port.Enabled = true;
                Enable_SMTPS.Enabled = true;

                Value_ID.Enabled = true;
                Value_Password.Enabled = true;

                EmailTest.Enabled = true;
                EmailTest.BackgroundImage = Properties.Resources.button_test;
            }
            else
            {
                // Locked mode: Save is disabled and Edit enabled; the values in the boxes are kept
                // as they are.
                PB_Save.BackgroundImage = Properties.Resources.button_save_invalid;
                PB_Save.Enabled = false;
                PB_Edit.BackgroundImage = Properties.Resources.button_edit;
                PB_Edit.Enabled = true;

                Enable_Alert.Enabled = false;

                PB_TempC.Enabled = false;
                PB_TempF.Enabled = false;
                // Both unit icons show off while the page is locked, whatever bUseTempC holds; the
                // next Edit redraws the chosen one as on.
                PB_TempC.BackgroundImage = Properties.Resources.temp_c_off;
                PB_TempF.BackgroundImage = Properties.Resources.temp_f_off;

                Value_TempAbove.Enabled = false;
                Value_TempUnder.Enabled = false;

                Value_Capacity.Enabled = false;
                Value_Health.Enabled = false;

                Value_LifeYear.Enabled = false;
                Value_LifeDays.Enabled = false;

                Value_Refresh.Enabled = false;
                Value_RefreshTime.Enabled = false;

                Value_From.Enabled = false;
                Value_To.Enabled = false;

                Value_Host.Enabled = false;
                Value_Port.Enabled = false;
                Enable_SMTPS.Enabled = false;

                Value_ID.Enabled = false;
                Value_Password.Enabled = false;

                EmailTest.Enabled = false;
                EmailTest.BackgroundImage = Properties.Resources.button_test_invalid;
            }
        }

        /// <summary>
        /// 更新IconGroup的面板
        /// </summary>
        public void Refresh(ATACommand tmpDisk)
        {
            // SelectDisk is replaced on every call, so Start and the file path always act on the
            // disk last passed here.
            SelectDisk = tmpDisk;
            if (SelectDisk.IsPelvanexDisk == true)
            {
                NotCervozdisk.Visible = false;
                // The data folder next to the executable is created the first time a supported
                // disk is shown.
                strSavePath = System.Windows.Forms.Application.StartupPath + "\\data";
                if (!Directory.Exists(strSavePath))
                {
                    Directory.CreateDirectory(strSavePath);
                }
                // The file name is built from the disk's model and serial, so two disks of the
                // same model keep separate settings; model A with serial 7 gives a name ending in
                // _A_7.ini.
                strSavePath = strSavePath + "\\Pelvanex_" + SelectDisk.Model + "_" + SelectDisk.SN + ".ini";
                // When the file exists, its values overwrite the controls; keys missing from the
                // file leave the previous disk's values in the boxes.
                if (File.Exists(strSavePath) == true)
                {
                    ToolsReadFile();
                }
                else
                {
                    // Nothing saved for this disk: the alert and save time of the disk shown
                    // before do not apply to it.
                    Enable_Alert.Checked = false;
                    SaveTicks = 0;
                }
            }
            else
            {
                // For an unsupported disk the overlay is shown and the path is cleared, so a later
                // Save writes nothing.
                NotCervozdisk.Visible = true;
                strSavePath = "";
            }
        }

        /// <summary>
        /// 儲存設定至檔案
        /// </summary>
        void ToolsSaveFile()
        {
            // Writes only once Refresh has set a path for a supported disk.
            if (strSavePath != "")
            {
                // FileMode.Create replaces any existing file, so every save rewrites all keys from
                // the current controls.
                StreamWriter SaveFile = new StreamWriter(File.Open(strSavePath, FileMode.Create));
                if (Enable_Alert.Checked == true)
                {
                    // Each line is a key, "= " and a value. ToolsReadFile splits at the first "=
                    // ", so the key names here must match its tests exactly, including Reflash,
                    // ReflashTime and bUseTmpC.
                    SaveFile.WriteLine("Alert= 1");
                }
                else
                {
                    SaveFile.WriteLine("Alert= 0");
                }
                if (bUseTempC == true)
                {
                    SaveFile.WriteLine("bUseTmpC= 1");
                }
                else
                {
                    SaveFile.WriteLine("bUseTmpC= 0");
                }

                SaveFile.WriteLine("TempAbove= " + Value_TempAbove.Text);
                SaveFile.WriteLine("TempUnder= " + Value_TempUnder.Text);
                SaveFile.WriteLine("Capacity= " + Value_Capacity.Text);
                SaveFile.WriteLine("Health= " + Value_Health.Text);
                SaveFile.WriteLine("LifeYear= " + Value_LifeYear.Text);
                SaveFile.WriteLine("LifeDays= " + Value_LifeDays.Text);
                SaveFile.WriteLine("Reflash= " + Value_Refresh.Text);
                // Stores the unit's item text, which ToolsReadFile maps back to an index by
                // matching Days and Months.
                SaveFile.WriteLine("ReflashTime= " + Value_RefreshTime.Text);
                SaveFile.WriteLine("From= " + Value_From.Text);
                SaveFile.WriteLine("To= " + Value_To.Text);
                SaveFile.WriteLine("Host= " + Value_Host.Text);
                SaveFile.WriteLine("Port= " + Value_Port.Text);
                SaveFile.WriteLine("ID= " + Value_ID.Text);
                // The password is kept protected for this Windows user (DPAPI), not as typed.
                SaveFile.WriteLine("Password= " + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Value_Password.Text), null, DataProtectionScope.CurrentUser)));
                if (Enable_SMTPS.Checked == true)
                {
                    SaveFile.WriteLine("SMTPS= 1");
                }
                else
                {
                    SaveFile.WriteLine("SMTPS= 0");
                }

                // Stamps the save time in DateTime ticks; CheckValue's refresh check counts from
                // this moment, so every save restarts the refresh period.
                SaveFile.WriteLine("date= " + DateTime.Now.Ticks.ToString());
                SaveFile.Close();
            }
        }

        /// <summary>
        /// 讀取檔案資訊，進行初始化
        /// </summary>
        void ToolsReadFile()
        {
            // Reads the file line by line and applies known keys to the controls and fields;
            // unknown keys, empty lines and lines without "= " are skipped.
            StreamReader ReadFile;
            ReadFile = new StreamReader(strSavePath);
            string readTmp;
            while (ReadFile.EndOfStream == false)
            {
                readTmp = ReadFile.ReadLine();
                if (readTmp != "")
                {
                    // Only the first "= " splits the line, so a value that itself contains "= "
                    // stays whole: "Host= a= b" gives the key Host and the value "a= b".
                    int POS = readTmp.IndexOf("= ");
                    if (POS != -1)
                    {
                        string Key = readTmp.Substring(0, POS);
                        string Value = readTmp.Substring(POS + 2);
                        if (Key == "Alert")
                        {
                            if (Value == "1")
                            {
                                Enable_Alert.Checked = true;
                            }
                            else
                            {
                                Enable_Alert.Checked = false;
                            }
                        }
                        else if (Key == "bUseTmpC")
                        {
                            if (Value == "1")
                            {
                                bUseTempC = true;
                            }
                            else
                            {
                                bUseTempC = false;
                            }
                            // The icons follow the loaded unit at once, even while the page is
                            // locked.
                            ChgTempIcon();
                        }
                        else if (Key == "TempAbove")
                        {
                            Value_TempAbove.Text = Value;
                        }
                        else if (Key == "TempUnder")
                        {
                            Value_TempUnder.Text = Value;
                        }
                        else if (Key == "Capacity")
                        {
                            Value_Capacity.Text = Value;
                        }
                        else if (Key == "Health")
                        {
                            Value_Health.Text = Value;
                        }
                        else if (Key == "LifeYear")
                        {
                            Value_LifeYear.Text = Value;
                        }
                        else if (Key == "LifeDays")
                        {
                            Value_LifeDays.Text = Value;
                        }
                        else if (Key == "Reflash")
                        {
                            Value_Refresh.Text = Value;
                        }
                        else if (Key == "ReflashTime")
                        {
                            if (Value == "Days")
                            {
                                Value_RefreshTime.SelectedIndex = 0;
                            }
                            else if (Value == "Months")
                            {
                                Value_RefreshTime.SelectedIndex = 1;
                            }
                            else
                            {
                                // Any text other than Days or Months selects Years, index 2.
                                Value_RefreshTime.SelectedIndex = 2;
                            }
                        }
                        else if (Key == "From")
                        {
                            Value_From.Text = Value;
                        }
                        else if (Key == "To")
                        {
                            Value_To.Text = Value;
                        }
                        else if (Key == "Host")
                        {
                            Value_Host.Text = Value;
                        }
                        else if (Key == "Port")
                        {
                            Value_Port.Text = Value;
                        }
                        else if (Key == "ID")
                        {
                            Value_ID.Text = Value;
                        }
                        else if (Key == "Password")
                        {
                            // A file saved with the password as typed is read as it is.
                            try
                            {
                                Value_Password.Text = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Value), null, DataProtectionScope.CurrentUser));
                            }
                            catch
                            {
                                // This branch also runs when Unprotect fails on a valid protected
                                // value, for example one saved under another Windows account; the
                                // stored Base64 text then becomes the password.
                                Value_Password.Text = Value;
                            }
                        }
                        else if (Key == "SMTPS")
                        {
                            if (Value == "1")
                            {
                                Enable_SMTPS.Checked = true;
                            }
                            else
                            {
                                Enable_SMTPS.Checked = false;
                            }
                        }
                        else if (Key == "date")
                        {
                            // long.Parse throws on a date that is not a whole number, which ends
                            // the read with an exception.
                            SaveTicks = long.Parse(Value);
                        }



                    }
                }
            }
            ReadFile.Close();
        }

        /// <summary>
        /// 寄送信件
        /// </summary>
        public void SendEmail(bool bTest,string htmlBody)
        {
            // Every failure inside is caught; only in test mode does the user see whether sending
            // worked.
            try
            {
                // With no network available, the method returns without sending and without a
                // message, even in test mode.
                if (NetworkInterface.GetIsNetworkAvailable() == true)
                {
                    SmtpClient client = new SmtpClient(Value_Host.Text);
                    MailMessage message = new MailMessage();
                    message.From = new MailAddress(Value_From.Text);
                    // The whole To text goes to To.Add, which accepts several addresses separated
                    // by commas.
                    message.To.Add(Value_To.Text);
                    message.Subject = "Pelvanex FlashMonitor v3.0 Alert";
                    message.IsBodyHtml = true;
                    if (bTest == true)
                    {
                        // Test mode replaces the body with fixed text, so whatever body was passed
                        // in is not sent.
                        htmlBody = "Test Mail Ok";
                    }
                    message.Body = htmlBody;
                    // An empty or non-numeric port makes int.Parse throw, which lands in the
                    // catch.
                    client.Port = int.Parse(Value_Port.Text);
                    client.UseDefaultCredentials = false;
                    // The ID and Password fields are always sent as credentials, and the default
                    // Windows credentials are turned off.
                    client.Credentials = new NetworkCredential(Value_ID.Text, Value_Password.Text);
                    if (Enable_SMTPS.Checked == true)
                    {
                        client.EnableSsl = true;
                    }
                    else
                    {
                        client.EnableSsl = false;
                    }
                    // Send blocks the calling thread until the server accepts the message or an
                    // error is thrown.
                    client.Send(message);
                    if (bTest == true)
                    {
                        System.Windows.Forms.MessageBox.Show("Send Mail success", "Tools");
                    }
                }
            }
            catch
            {
                if (bTest == true)
                {
                    System.Windows.Forms.MessageBox.Show("Send Mail error", "Tools");
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per second. Ticks 1 to 10 draw 10 to 100 percent; the
        /// eleventh tick finds iCount at 10, stops the timer and clears DoErase, so Start accepts a
        /// new erase about 11 seconds after confirmation.
        /// </summary>
        private void timersTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (iCount == 10)
            {
                timersTimer.Enabled = false;
                DoErase = false;
            }
            else
            {
                iCount++;
                float BarValue = iCount * 10;
                // The bitmap is drawn on the timer thread; only the assignments to the controls
                // are sent through Invoke, because controls must be changed on the UI thread.
                Bitmap myBitmap = new Bitmap(Bar.ClientRectangle.Width, Bar.ClientRectangle.Height);
                Graphics g = Graphics.FromImage(myBitmap);
                g.DrawRectangle(new Pen(Color.FromArgb(3, 80, 141), Bar.Height), 0, 0, Bar.Width * BarValue / 100, Bar.Height);
                // Invoke waits for the UI thread, so while that thread is busy the tick waits with
                // it.
                Bar.Invoke(new Action(() =>
                {
                    Bar.Image = myBitmap;
                }));
                Value_Bar.Invoke(new Action(() =>
                {
                    Value_Bar.Text = BarValue.ToString();
                }));
            }
        }

        /// <summary>
        /// Ignored while an erase is counting. NVMe disks go straight to confirmation; other disks
        /// are first checked with frozen, and a frozen disk is refused with a message.
        /// </summary>
        private void PB_Start_Click(object sender, EventArgs e)
        {
            if (DoErase == false)
            {
                if (SelectDisk.iInterFace == ATACommand.INTERFACE_NVMe)
                {
                    if (MessageBox.Show("Running the Secure Erase Command will permanently delete all the data\non your drive. Make sure anything you want to keep is backed up\nbefore you proceed. Continue?", "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // DoErase is set before the timer starts, so a click that arrives while
                        // the dialog is closing cannot start a second erase.
                        DoErase = true;
                        iCount = 0;
                        timersTimer.Enabled = true;

                        // The bar is reset to empty and the label to "0" before the command, in
                        // case an earlier erase left them at 100.
                        float BarValue = 0;
                        Bitmap myBitmap = new Bitmap(Bar.ClientRectangle.Width, Bar.ClientRectangle.Height);
                        Graphics g = Graphics.FromImage(myBitmap);
                        g.DrawRectangle(new Pen(Color.FromArgb(3, 80, 141), Bar.Height), 0, 0, Bar.Width * BarValue / 100, Bar.Height);
                        Bar.Image = myBitmap;

                        Value_Bar.Text = BarValue.ToString();

                        // doErase runs on the UI thread after the timer is enabled; the timer
                        // keeps counting on its own thread meanwhile.
                        SelectDisk.doErase();
                    }
                }
                else
                {
                    if (SelectDisk.frozen() == true)
                    {
                        // A frozen disk gets only this message; no erase is started and the bar is
                        // left unchanged.
                        MessageBox.Show("Disk is frozen on System, need do re-plug", "Warning");
                    }
                    else
                    {
                        if (MessageBox.Show("Running the Secure Erase Command will permanently delete all the data\non your drive. Make sure anything you want to keep is backed up\nbefore you proceed. Continue?", "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // This branch sets DoErase only after the bar is reset, but still
                            // before doErase runs.
                            iCount = 0;
                            timersTimer.Enabled = true;

                            float BarValue = 0;
                            Bitmap myBitmap = new Bitmap(Bar.ClientRectangle.Width, Bar.ClientRectangle.Height);
                            Graphics g = Graphics.FromImage(myBitmap);
                            g.DrawRectangle(new Pen(Color.FromArgb(3, 80, 141), Bar.Height), 0, 0, Bar.Width * BarValue / 100, Bar.Height);
                            Bar.Image = myBitmap;

                            Value_Bar.Text = BarValue.ToString();
                            DoErase = true;
                            SelectDisk.doErase();
                        }
                    }
                }
            }
        }

        private void EmailTest_Click(object sender, EventArgs e)
        {
            // Sends the fixed test text through the same path as alerts and shows success or
            // error.
            SendEmail(true, "");
        }

        private void PB_Save_Click(object sender, EventArgs e)
        {
            // Locks the page first and then writes, so the file holds exactly the control contents
            // at the moment of the click.
            EditFunctions(false);
            ToolsSaveFile();
        }

        private void PB_Edit_Click(object sender, EventArgs e)
        {
            // Unlocks every field and the Test button, and disables Edit until Save is pressed.
            EditFunctions(true);
        }

        /// <summary>
        /// Shows the chosen unit as on and the other as off; it is called after any change to
        /// bUseTempC.
        /// </summary>
        void ChgTempIcon()
        {
            if (bUseTempC == true)
            {
                PB_TempC.BackgroundImage = Properties.Resources.temp_c_on;
                PB_TempF.BackgroundImage = Properties.Resources.temp_f_off;
            }
            else
            {
                PB_TempC.BackgroundImage = Properties.Resources.temp_c_off;
                PB_TempF.BackgroundImage = Properties.Resources.temp_f_on;
            }
        }

        private void PB_TempF_Click(object sender, EventArgs e)
        {
            // The new unit affects CheckValue right away but reaches the file only on the next
            // save.
            bUseTempC = false;
            ChgTempIcon();
        }

        private void PB_TempC_Click(object sender, EventArgs e)
        {
            bUseTempC = true;
            ChgTempIcon();
        }

        /// <summary>
        /// The background is always painted; text is drawn only for real items, since Index is -1
        /// when no item is being drawn.
        /// </summary>
        private void Value_RefreshTime_DrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            if (cmb != null)
            {
                e.DrawBackground();
                if (e.Index >= 0)
                {
                    //设置显示文本居中显示
                    StringFormat sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Center;
                    //判断是否选中状态
                    Brush brush = new SolidBrush(cmb.ForeColor);
                    // A selected item is drawn with the system highlight text brush so that it
                    // reads on the highlight background drawn by DrawBackground.
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        brush = SystemBrushes.HighlightText;
                    }
                    //绘制文本
                    e.Graphics.DrawString(cmb.Items[e.Index].ToString(), cmb.Font, brush, e.Bounds, sf);
                }
            }
        }
    }
}
