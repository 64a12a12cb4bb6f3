/*
 * Probes one physical disk for ATA or NVMe identify and health data and turns the raw buffers into
 * display strings. The caller chooses a route with CheckInterFace and CheckController, and
 * CheckController also queries a CSMI RAID port when SCSIPort is set. Refresh then sends identify
 * and SMART commands over the matching path: CSMI, SCSI-ATA translation, the bridge commands, the
 * storage property query, or direct ATA pass-through. When a full chain succeeds, Refresh parses
 * the buffers with GetInfo or GetNVMeInfo, which add wear and health figures for disks the
 * Pelvanex rules match. doErase runs an ATA security erase sequence or wipes through diskpart, and
 * each device call opens and closes its own handle.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace CysaVex._0
{
    /// <summary>
    /// Holds the state of one disk: the device path and its number, the chosen interface, the raw
    /// identify, SMART and threshold buffers, the CSMI RAID and PHY answers, and the parsed
    /// strings. The fields are public and are filled step by step. The parsed values are written
    /// only by Refresh's parse step, apart from the error texts that its catch blocks put in Model.
    /// </summary>
    class ATACommand
    {
        /// <summary>
        /// Refresh sets this once an identify and SMART chain has succeeded. Refresh never clears
        /// it; only Init does, so a later Refresh on the same object skips the fallbacks guarded by
        /// !IsHasATA.
        /// </summary>
        public bool IsHasATA = false;
        /// <summary>
        /// ModelCheck sets this when Model starts with any prefix in the rule set. It gates the
        /// wear, power and health figures in both parsers.
        /// </summary>
        public bool IsPelvanexDisk = false;
        /// <summary>
        /// True once CheckController has read a PHY list from the CSMI port. Refresh then takes the
        /// CSMI branch ahead of every other route.
        /// </summary>
        public bool IsCSMIDevice = false;
        /// <summary>
        /// CheckController sets this only when the port reports RAID sets and a configuration read
        /// succeeds. It stays false when the PNP id names an NVMe device.
        /// </summary>
        public bool IsRAID = false;
        /// <summary>
        /// Taken from the largest number of drives per set that the RAID info reports, not from a
        /// count of the drives present.
        /// </summary>
        public int RAID_Device_Count = 0;
        /// <summary>
        /// Index into raidconfigbuf.Configuration.Drives that Refresh uses to pick the RAID member.
        /// Init resets it to 0, and nothing in this class sets it otherwise.
        /// </summary>
        public int RAIDIndex = 0;
        /// <summary>
        /// These values are stored in iInterFace, and Refresh and the parsers compare against them,
        /// so the three numbers must stay distinct.
        /// </summary>
        public static int  INTERFACE_NONE = 0;
        public static int  INTERFACE_USB = 1;
        public static int  INTERFACE_NVMe = 2;
        public static int MAX_FEATURE = 12;
        /// <summary>
        /// CSMI answers captured by CheckController and read by Refresh. The copy constructor
        /// carries them over, so a copy does not need to query the port again.
        /// </summary>
        public Win32API.CSMI_SAS_RAID_INFO_BUFFER raidInfoBuf;
        public Win32API.CSMI_SAS_RAID_CONFIG_BUFFER raidconfigbuf;
        public Win32API.CSMI_SAS_PHY_INFO_BUFFER PhyInfo;
        /// <summary>
        /// Setting the path also derives iIndex from the digits after PHYSICALDRIVE; for example, a
        /// path ending in PHYSICALDRIVE3 gives 3. A non-empty value must end in digits after that
        /// marker, or Int32.Parse throws. An empty value sets iIndex to -1, and Refresh then does
        /// nothing.
        /// </summary>
        public string strPhysical
        {
            set
            {
                _strPhysical = value;
                if (value != "")
                {
                    iIndex = Int32.Parse(_strPhysical.Substring(_strPhysical.IndexOf("PHYSICALDRIVE") + "PHYSICALDRIVE".Length, _strPhysical.Length - (_strPhysical.IndexOf("PHYSICALDRIVE") + "PHYSICALDRIVE".Length)));
                }
                else
                {
                    iIndex = -1;
                }
            }
            get
            {
                return _strPhysical;
            }
        }
        /// <summary>
        /// Holds one of the INTERFACE_ values. It is -1 only until Init runs, which both
        /// constructors do first.
        /// </summary>
        public int iInterFace = -1;
        /// <summary>
        /// The CSMI port number as text. An empty value turns off every CSMI query in
        /// CheckController, and the same value opens the port for the NVMe RAID commands.
        /// </summary>
        public String SCSIPort = "";


        /// <summary>
        /// Resets the parsed strings, the ATA buffers and the RAID counters, and sets PECycle back
        /// to 3000. It leaves SCSIPort, IsCSMIDevice, IsRAID, bIsJmicron, the CSMI buffers and the
        /// NVMe buffers as they were, so the copy constructor sets those itself after calling Init.
        /// </summary>
        public void Init()
        {
            // Assigning through the property setter also sets iIndex to -1.
            strPhysical = "";
            iInterFace = INTERFACE_NONE;
            bIdentify = null;
            bSMART = null;
            bTHRESHOLDS = null;
            IsHasATA = false;
            IsPelvanexDisk = false;
            Controller = "";

            Model = "";
            SN = "";
            FW = "";
            TotalLBA = "";
            TransferMode = "";
            Interface = "";
            Standard = "";
            // A fresh list, so a copy never shares its feature list with the object it was made
            // from.
            Features = new List<string>();
            F_Temperature = "";
            C_Temperature = "";
            Health = "";
            PowerCycle = "";
            PowerHours = "";
            Erase = "";
            // The fallback wear rating, used when no PE cycle rule matches the model.
            PECycle = 3000;
            ControllerID = "";
            RAID_Device_Count = 0;
            RAIDIndex = 0;
        }

        /// <summary>
        /// Raw 512-byte ATA sectors holding IDENTIFY DEVICE data, SMART attribute data and SMART
        /// thresholds. The parsers index them by fixed byte offsets, so each must hold the full
        /// sector.
        /// </summary>
        public byte[] bIdentify;
        public byte[] bSMART;
        public byte[] bTHRESHOLDS;

        /// <summary>
        /// NVMe identify-controller data (4096 bytes) and the first 512 bytes of the SMART / health
        /// log. The copy into bNVMeSMART needs that array allocated beforehand, which Refresh does
        /// just before each NVMe read.
        /// </summary>
        public byte[] bNVMeIdentify;
        public byte[] bNVMeSMART;
        /// <summary>
        /// The disk number parsed from strPhysical. LBA_Clean passes it to diskpart, and Refresh
        /// treats -1 as "no disk".
        /// </summary>
        public int iIndex = -1;
        public String Model;
        public String SN;
        public String FW;
        public string TotalLBA;
        public string TransferMode;
        public string Interface;
        public string Standard;
        public List<string> Features;
        public string F_Temperature;
        public string C_Temperature;
        public string Health;
        public string PowerCycle;
        public string PowerHours;
        public string Erase;
        /// <summary>
        /// Rated program/erase cycles. ModelCheck may replace the value from the rule set, and the
        /// wear maths in both parsers scales or divides by it.
        /// </summary>
        public UInt32 PECycle = 3000;
        /// <summary>
        /// Passed to PCIE_SPEED to read the link speed of an NVMe drive.
        /// </summary>
        public string ControllerID = "";
        private String _strPhysical = "";
        public string Controller = "";
        /// <summary>
        /// The rule set: model prefixes, PE cycle types and per-controller SMART attribute maps. An
        /// object and its copies share the same instance rather than copies of it.
        /// </summary>
        private Pelvanex PelvanexRules;
        /// <summary>
        /// CheckController sets this for a USB disk whose model or PNP id contains the lower-case
        /// text it tests for. Refresh then tries the bridge's NVMe commands after ATA fails.
        /// </summary>
        public bool bIsJmicron = false;
        /// <summary>
        /// The model and PNP id kept by CheckInterFace for CheckController's later tests.
        /// </summary>
        private string gModel = "";
        private string gPNPDeviceID = "";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="tmpRules"></param>
        public ATACommand(Pelvanex tmpRules)
        {
            // Init runs before the rules are stored, so every field starts from its reset value.
            Init();
            PelvanexRules = tmpRules;
        }

        /// <summary>
        /// Builds a fresh object for the same disk that reuses the routing and CSMI results of ATA,
        /// so Refresh can run on it without calling CheckInterFace or CheckController again. Parsed
        /// values, buffers and IsHasATA are not copied and keep Init's defaults. gModel and
        /// gPNPDeviceID stay empty.
        /// </summary>
        public ATACommand(ATACommand ATA)
        {
            Init();
            PelvanexRules = ATA.PelvanexRules;
            strPhysical = ATA.strPhysical;   //For IDE
            iInterFace = ATA.iInterFace;     //For NVMe
            SCSIPort = ATA.SCSIPort;         //For CSMI Port
            ControllerID = ATA.ControllerID; //For Get Pcie Speed
            IsCSMIDevice = ATA.IsCSMIDevice;
            IsRAID = ATA.IsRAID;
            RAID_Device_Count = ATA.RAID_Device_Count;
            raidInfoBuf = ATA.raidInfoBuf;
            raidconfigbuf = ATA.raidconfigbuf;
            PhyInfo = ATA.PhyInfo;
            bIsJmicron = ATA.bIsJmicron;
        }
        /// <summary>
        /// Later tests override earlier ones, so NVMe wins over USB: a PNP id containing both
        /// "SCSI" and "NVME" yields INTERFACE_NVMe. It also stores the model and PNP id that
        /// CheckController reads, so this must run first.
        /// </summary>
        public int CheckInterFace(string strInterfaceType, string strModel, string strPNPDeviceID)
        {
            // A PNP id with no marker and an interface type without USB leaves INTERFACE_NONE,
            // which Refresh handles with direct ATA pass-through. All the tests are case-sensitive
            // substring checks.
            int iTmp = INTERFACE_NONE;
            gModel = strModel;
            gPNPDeviceID = strPNPDeviceID;
            if ((strModel.IndexOf("ASMT") >= 0) || (strPNPDeviceID.IndexOf("SCSI") >= 0))
            {
                iTmp = INTERFACE_USB;
            }

            // The model test uses > 0, so " USB Device" counts only when some text comes before it
            // in the model string.
            if (strInterfaceType.IndexOf("USB") >= 0 || strModel.IndexOf(" USB Device") > 0)
            {
                iTmp = INTERFACE_USB;
            }

            if (strModel.IndexOf("NVMe") >= 0 || strPNPDeviceID.IndexOf("NVME") >= 0)
            {
                iTmp = INTERFACE_NVMe;
            }
            return iTmp;
        }
        /// <summary>
        /// Refines the route after CheckInterFace has stored gModel and gPNPDeviceID, then probes
        /// the CSMI port named by SCSIPort. It reads iInterFace as it stands at call time, so the
        /// caller's route must already be set. An empty Name returns at once and skips the CSMI
        /// probe as well.
        /// </summary>
        public void CheckController(String Name)
        {
            if (Name == "")
                return;
            if (Name.IndexOf("UAS") >= 0)
            {
                iInterFace = INTERFACE_USB;
            }
            // For the controller name tested here, an NVMe-looking PNP id switches the route to
            // NVMe. Any other device clears SCSIPort, which turns off the CSMI probe below.
            if (Name.IndexOf("Intel RST") >= 0)
            {
                if (gPNPDeviceID.IndexOf("VEN_INTEL") >= 0 || gPNPDeviceID.IndexOf("NVME") >= 0)
                {
                    iInterFace = INTERFACE_NVMe;
                }
                else
                {
                    SCSIPort = "";
                }
            }

            if (iInterFace == INTERFACE_USB)
            {
                if ((gModel.ToLower().IndexOf("jmicron") != -1) || (gPNPDeviceID.ToLower().IndexOf("jmicron") != -1))
                {
                    bIsJmicron = true;
                }
            }


            #region CsmiIoctl
                // The order matters. The driver-info call checks that the port answers CSMI at
                // all. RAID info must report at least one set before the configuration is read.
                // The PHY list is read whether or not RAID was found. Any exception from these
                // calls is swallowed, and the flags keep whatever values they had reached.
                try
                {
                    if (SCSIPort != "")
                    {
                        if (CsmiIoctl() == true)
                        {
                            if (CsmiIoctl(ref raidInfoBuf))
                            {
                                if (raidInfoBuf.Information.uNumRaidSets != 0)
                                {
                                    // Assume max device count 
                                    RAID_Device_Count = (int) raidInfoBuf.Information.uMaxDrivesPerSet;

                                    if (CsmiIoctl(ref raidconfigbuf))
                                    {
                                        // An NVMe member behind this port is handled as a single
                                        // drive, so IsRAID stays false and Refresh takes the
                                        // non-RAID NVMe path.
                                        if (gPNPDeviceID.IndexOf("NVME") >= 0)
                                        {
                                            IsRAID = false;
                                        }
                                        else
                                        {
                                            IsRAID = true;
                                        }                                                
                                    }
                                }
                            }
                            // IsCSMIDevice depends only on this PHY read. A port that answers PHY
                            // info but has no RAID set still routes Refresh through CSMI.
                            if (CsmiIoctl(ref PhyInfo))
                            {
                                IsCSMIDevice = true;
                            }
                        }
                    }
                }
                catch { }
            #endregion
        }
        /// <summary>
        /// Reads raw identify and health data over the route chosen by the probe steps and parses
        /// it if the whole chain succeeds. The branches are tried in a fixed order: CSMI, then the
        /// bridge flag, then USB, then NVMe, then direct ATA pass-through. Within a chain each step
        /// runs only if the one before succeeded, and IsHasATA is set only at the end of a full
        /// chain. Exceptions in the USB, NVMe and ATA branches are caught and leave an error text
        /// in Model.
        /// </summary>
        public void Refresh()
        {
            // iIndex is -1 when no device path has been set, and then no device is touched.
            if (iIndex != -1)
            { 
                if (IsCSMIDevice)
                {
                    if (iInterFace == INTERFACE_NVMe)
                    {
                        bIdentify = null;
                        bSMART = null;
                        bTHRESHOLDS = null;
                        // The NVMe commands below replace bNVMeIdentify but copy into bNVMeSMART,
                        // so both are allocated here before they run.
                        bNVMeIdentify = new byte[4096];
                        bNVMeSMART = new byte[512];
                        if (IsRAID)
                        {
                            // A zero first model byte is treated as an empty slot, and no command
                            // is sent for it.
                            if (raidconfigbuf.Configuration.Drives[RAIDIndex].bModel[0] != 0)
                            {
                                // Byte 2 of the member's SAS address serves as the path id for the
                                // NVMe commands.
                                if (DoIdentifyDeviceNVMeIntelRst(raidconfigbuf.Configuration.Drives[RAIDIndex].bSASAddress[2]))
                                {
                                    if (GetSmartAttributeNVMeIntelRst(raidconfigbuf.Configuration.Drives[RAIDIndex].bSASAddress[2]))
                                    {
                                        IsHasATA = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside RAID, the path id comes from the drive's SCSI address. If
                            // that query fails, the id stays 0.
                            byte bPathId = 0;
                            GetScsiAddress(strPhysical, ref bPathId);
                            if (DoIdentifyDeviceNVMeIntelRst(bPathId))
                            {
                                if (GetSmartAttributeNVMeIntelRst(bPathId))
                                {
                                    IsHasATA = true;
                                }
                            }
                        }
                    }

                    // Reached when the NVMe commands failed or the device is not NVMe. The route
                    // falls back to ATA over CSMI, so iInterFace is reset and the final parse uses
                    // the ATA layout.
                    if (!IsHasATA)
                    { 
                        iInterFace = INTERFACE_NONE;
                        // Each PHY is tried in turn and the loop does not stop on success. When
                        // several PHYs answer, the buffers hold the last one's data.
                        for (int x = 0; x < PhyInfo.Information.bNumberOfPhys; x++)
                        {
                            if (IsRAID)
                            {
                                if (raidconfigbuf.Configuration.Drives[RAIDIndex].bModel[0] != 0)
                                {
                                    // Members are matched to PHYs by the first three bytes of
                                    // their SAS addresses, compared as six hex digits. For
                                    // example, two addresses that both start 50 01 23 give
                                    // "500123" and match, whatever their later bytes are.
                                    string Raid = BitConverter.ToString(raidconfigbuf.Configuration.Drives[RAIDIndex].bSASAddress).Replace("-", "").Substring(0, 6);
                                    string Phy = BitConverter.ToString(PhyInfo.Information.Phy[x].Attached.bSASAddress).Replace("-", "").Substring(0, 6);

                                    if (Raid == Phy)
                                    {
                                        if (DoIdentifyDeviceCsmi(PhyInfo.Information.Phy[x]))
                                        {
                                            if (GetSmartAttributeCsmi(PhyInfo.Information.Phy[x]))
                                            {
                                                if (GetSmartThresholdCsmi(PhyInfo.Information.Phy[x]))
                                                {
                                                    IsHasATA = true;
                                                }
                                            }        
                                        } 
                                    }
                                }
                            }
                            else
                            {
                                if (DoIdentifyDeviceCsmi(PhyInfo.Information.Phy[x]))
                                {
                                    if (GetSmartAttributeCsmi(PhyInfo.Information.Phy[x]))
                                    {
                                        if (GetSmartThresholdCsmi(PhyInfo.Information.Phy[x]))
                                        {
                                            IsHasATA = true;
                                        }
                                    }
                                } 
                            }
                        }
                    }
                }
                else if (bIsJmicron)
                {
                    // The bridge path first tries ATA through SCSI-ATA translation. If that
                    // succeeds, the disk is marked USB and parsed with the ATA layout.
                    if (SCSIGetIdentifyInfo())
                    {
                        if (SCSIGetSmartData())
                        {
                            if (SCSIGetSmartTHRESHOLDS())
                            {
                                iInterFace = INTERFACE_USB;
                                IsHasATA = true;
                            }
                        }
                    }
                    
                    // If ATA fails, the disk is handled as an NVMe drive behind the bridge. The
                    // ATA buffers are dropped and the NVMe ones allocated before the bridge
                    // commands run.
                    if (!IsHasATA)
                    { 
                        bIdentify = null;
                        bSMART = null;
                        bTHRESHOLDS = null;

                        bNVMeIdentify = new byte[4096];
                        bNVMeSMART = new byte[512];

                        // The identify exchange is tried with a 512-byte transfer first and, only
                        // if that fails, with 4096 bytes. Either way, the SMART read that follows
                        // is the same.
                        if (GetNVMeIdentifyInfoJMicron(512))
                        {
                            if (GetNVMeSmartJMicron())
                            {
                                iInterFace = INTERFACE_NVMe;
                                IsHasATA = true;
                            }
                        }
                        else if (GetNVMeIdentifyInfoJMicron(4096))
                        {
                            if (GetNVMeSmartJMicron())
                            {
                                iInterFace = INTERFACE_NVMe;
                                IsHasATA = true;
                            }
                        }
                    }
                }
                else if (iInterFace == INTERFACE_USB)
                {
                    try
                    {
                        // The ATA buffers are allocated before the reads and the NVMe buffers
                        // cleared, so no data from another route stays on this object.
                        bIdentify = new byte[512];
                        bSMART = new byte[512];
                        bTHRESHOLDS = new byte[512];

                        bNVMeIdentify = null;
                        bNVMeSMART = null;

                        if (SCSIGetIdentifyInfo())
                        {
                            if (SCSIGetSmartData())
                            {
                                if (SCSIGetSmartTHRESHOLDS())
                                {
                                    IsHasATA = true;
                                }
                            }
                            else if (GetSmartData() == true)
                            {
                                if (GetSmartTHRESHOLDS() == true)
                                {
                                    IsHasATA = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Only an exception sets this text. A command that merely returns false
                        // leaves Model unchanged and IsHasATA false.
                        Model = "SCSI Interface ATA Command Error";
                    }
                }
                else if (iInterFace == INTERFACE_NVMe)
                {
                    try
                    {
                        bIdentify = null;
                        bSMART = null;
                        bTHRESHOLDS = null;

                        bNVMeIdentify = new byte[4096];
                        bNVMeSMART = new byte[512];

                        // Identify data and the health log come from the storage property query,
                        // not from SCSI or ATA pass-through.
                        if (GetNVMeIdentifyInfo())
                        {
                            if (GetNVMeSMART())
                            {
                                IsHasATA = true;
                            }
                        }
                    }
                    catch
                    {
                        Model = "NVMe Interface ATA Command Error";
                    }
                }
                else
                {
                    try
                    {
                        // The default route sends ATA pass-through commands straight to the drive
                        // handle, in the order identify, attributes, thresholds.
                        if (GetIdentifyInfo() == true)
                        {
                            if (GetSmartData() == true)
                            {
                                if (GetSmartTHRESHOLDS() == true)
                                {
                                    IsHasATA = true;
                                }
                            }
                        }
                    }
                    catch { Model = "IDE/SATA ATA Command Error"; }
                }
            }

            // The CSMI or JMicron branches may have changed iInterFace, so it decides here which
            // buffer layout is parsed. The parse lists the features anew.
            if (IsHasATA)
            {
                Features.Clear();
                if (iInterFace == INTERFACE_NVMe)
                {
                    GetNVMeInfo();
                }
                else
                {
                    GetInfo();
                }
            }         
        }
        /// <summary>
        /// Matches Model against the rule set's prefixes; the first prefix found at position 0
        /// marks the disk. For a marked disk, the third space-separated word of Model is compared
        /// with each PE cycle type, and the last type that prefixes it sets PECycle. For example,
        /// with types "X1" and "X1P" and a third word "X1P256", both match and the later rule in
        /// the list wins. It never clears IsPelvanexDisk, and a marked Model needs at least three
        /// words, or the index throws.
        /// </summary>
        public bool ModelCheck()
        {
            foreach (String m in PelvanexRules.Model)
            {
                if (Model.IndexOf(m) == 0)
                {
                    IsPelvanexDisk = true;
                    break;
                }
            }
            if (IsPelvanexDisk)
            {
                string[] strTmp = Model.Split(' ');
                PECycle = 3000;
                foreach (PECycle S in PelvanexRules.PECycles)
                {
                    if (strTmp[2].IndexOf(S.Type) == 0)
                    {
                        PECycle = UInt32.Parse(S.Value);
                    }
                }
            }
            return IsPelvanexDisk;
        }
        private void GetNVMeInfo()
        {
            // NVMe identify-controller text fields sit at fixed byte offsets: serial 4-23, model
            // 24-63, firmware 64-71. They are stored in reading order, so Count 1, which does no
            // swapping, is used.
            Model = GetIndexValue(bNVMeIdentify, 24, 40, 1, "1");
            SN = GetIndexValue(bNVMeIdentify, 4, 20, 1, "1");
            FW = GetIndexValue(bNVMeIdentify, 64, 8, 1, "1");
            // TotalLBA gets the length that the disk-length ioctl returns, or 0 if the drive
            // cannot be opened or the ioctl fails.
            TotalLBA = GetDiskLengthIoctl(strPhysical).ToString();
            
            PCIE_SPEED pcieSpeed = new PCIE_SPEED(ControllerID);
            TransferMode = pcieSpeed.GetTransMod();

            Interface = "NVM Expres";
            // The version field is bytes 80-83, little-endian: 82-83 hold the major number, 81 the
            // minor and 80 the tertiary. For example, bytes 80..83 = 00 04 01 00 give byte83
            // "0001", byte81 "04" and byte80 "00", so Standard is "NVM Express 1.4" with no third
            // part. Only the last hex digit of each part is shown.
            string byte83 = GetIndexValue(bNVMeIdentify, 83, 1, 1, "0") + GetIndexValue(bNVMeIdentify, 82, 1, 1, "0");
            string byte81 = GetIndexValue(bNVMeIdentify, 81, 1, 1, "0");
            string byte80 = GetIndexValue(bNVMeIdentify, 80, 1, 1, "0");
            Standard = "NVM Express " + byte83.Substring(3, 1) + "." + byte81.Substring(1, 1);
                
            if (byte80!="00")
            {
                Standard += "." + byte80.Substring(1, 1);
            }

            uint temper = 0;
            // The composite temperature is bytes 1-2 of the health log, a little-endian value in
            // kelvin, and 273 is subtracted to get Celsius. For example, bytes 3A 01 give 0x013A =
            // 314, which is 41 °C and 105.8 °F.
            temper = uint.Parse(GetIndexValue(bNVMeSMART, 2, 1, 1, "0"), System.Globalization.NumberStyles.AllowHexSpecifier) *256 + uint.Parse(GetIndexValue(bNVMeSMART, 1, 1, 1, "0"), System.Globalization.NumberStyles.AllowHexSpecifier) - 273; 
            double fah = (temper * 1.8 + 32);
            C_Temperature = temper.ToString();
            F_Temperature = fah.ToString();
            // GetController returns "NVMe Disk" here, because iInterFace is NVMe on this route.
            this.Controller = GetController();
            IsPelvanexDisk = ModelCheck();
            if (IsPelvanexDisk)
            {             
                // Byte 5 of the health log is the percentage used, so hlt is the share of life
                // left; a value of 3 gives 97.
                uint hlt = 100 - uint.Parse(GetIndexValue(bNVMeSMART, 5, 1, 1, "0"), System.Globalization.NumberStyles.AllowHexSpecifier);
                try
                {
                    string strHex = "";
                    uint hexd;
                    // Power cycles are the 16-byte little-endian counter at bytes 112-127. Reading
                    // from 127 downward builds a big-endian hex string of 32 digits for the
                    // parser. A value that does not fit in 32 bits throws and is shown as ERR.
                    for (int i = 0; i < 16; i++)
                    {
                        strHex += GetIndexValue(bNVMeSMART, 127 - i, 1, 1, "0");
                    }
                    hexd = UInt32.Parse(strHex, System.Globalization.NumberStyles.AllowHexSpecifier);
                    PowerCycle = hexd.ToString();
                }
                catch
                {
                    PowerCycle = "ERR";
                }
                try
                {
                    string strHex = "";
                    uint hexd;
                    for (int i = 0; i < 16; i++)
                    {
                        // Power-on hours are read the same way from the counter at bytes 128-143.
                        strHex += GetIndexValue(bNVMeSMART, 143 - i, 1, 1, "0");
                    }
                    hexd = UInt32.Parse(strHex, System.Globalization.NumberStyles.AllowHexSpecifier);
                    PowerHours = hexd.ToString();
                }
                catch
                {
                    PowerHours = "ERR";
                }
                // Estimates the cycles used from the share of life used. For example, hlt 97 and
                // PECycle 3000 give (100 - 97) * 3000 / 100 = 90.
                uint erase = ((100 - hlt) * PECycle) / 100;
                Erase = erase.ToString();
                // Past 100 % used, hlt wraps below zero: health shows 0, as for a worn SATA drive.
                this.Health = hlt > 100 ? "0" : hlt.ToString();
            }

            // NVMe disks list only S.M.A.R.T.; the ATA feature bits are not read on this route.
            Features.Add("S.M.A.R.T.");
        }
        private void GetInfo()
        {
            try
            {
                // ATA identify strings hold two characters per 16-bit word, with the first
                // character in the high byte, so Count 2 swaps each byte pair. The model is words
                // 27-46, the serial words 10-19 and the firmware words 23-26.
                Model = GetIndexValue(bIdentify, 54, 40, 2, "1");
                SN = GetIndexValue(bIdentify, 20, 20, 2, "1");
                FW = GetIndexValue(bIdentify, 46, 8, 2, "1");
                TotalLBA = GetDiskLengthIoctl(strPhysical).ToString();
                byte low;
                byte high;
                // Word 76 (bytes 152-153) holds the SATA capabilities. Bits 1 to 3 name the
                // supported generations, and the highest set bit is reported; for example, a low
                // byte of 0x0E has bit 3 set, so Gen3.
                low = bIdentify[152];
                high = bIdentify[153];
                if ((low & 0x8) == 0x8)
                {
                    TransferMode = "SATA Gen3 (6.0 Gb/s)";
                }
                else if ((low & 0x4) == 0x4)
                {
                    TransferMode = "SATA Gen2 (3.0 Gb/s)";
                }
                else if ((low & 0x2) == 0x2)
                {
                    TransferMode = "SATA Gen1 (1.5 Gb/s)";
                }
                else
                {
                    TransferMode = "PATA";
                }
                // A word 76 of 0x0000 or 0xFFFF means the field is not reported, which is taken to
                // mean a parallel drive.
                if (high == 0 && low == 0)
                    Interface = "PATA";
                else if (high == 0xFF && low == 0xFF)
                    Interface = "PATA";
                else
                    Interface = "Serial ATA";

                low = bIdentify[160];
                high = bIdentify[161];
                // Word 80 (bytes 160-161), the major version: bits are tested from highest to
                // lowest, and the first set one names the standard. If none is set, Standard stays
                // as it was.
                if ((high & 0x8) == 0x8)
                {
                    Standard = "ACS-4";
                }
                else if ((high & 0x4) == 0x4)
                {
                    Standard = "ACS-3";
                }
                else if ((high & 0x2) == 0x2)
                {
                    Standard = "ACS-2";
                }
                else if ((high & 0x1) == 0x1)
                {
                    Standard = "ATA8-ACS";
                }
                else if ((low & 0x80) == 0x80)
                {
                    Standard = "ATA/ATAPI-7";
                }
                else if ((low & 0x40) == 0x40)
                {
                    Standard = "ATA/ATAPI-6";
                }
                else if ((low & 0x20) == 0x20)
                {
                    Standard = "ATA/ATAPI-5";
                }
                else if ((low & 0x10) == 0x10)
                {
                    Standard = "ATA/ATAPI-4";
                }
                // Word 76 again: bits 0 and 1 of the high byte are bits 8 and 9 of the word, which
                // mark NCQ and host-initiated power management support.
                low = bIdentify[152];
                high = bIdentify[153];

                if ((high & 0x2) == 0x2)
                    Features.Add("Host Initiated Power Management (HIPM)");
                if ((high & 0x1) == 0x1)
                    Features.Add("Native Command Queuing (NCQ)");

                // Word 78 lists the supported SATA features: bit 3 is device-initiated power
                // management and bit 8 is device sleep.
                low = bIdentify[156];
                high = bIdentify[157];

                if ((high & 0x1) == 0x1)
                    Features.Add("Device Sleep");
                
                if ((low & 0x8) == 0x8)
                    Features.Add("Initiating Power Management (DIPM)");

                // Word 82 is the command-set support word: bit 0 SMART, bit 1 security, bit 5
                // write cache, bit 6 look-ahead. Word 86 bit 10, which is bit 2 of its high byte,
                // marks 48-bit addressing.
                low = bIdentify[164];
                high = bIdentify[165];

                if ((low & 0x40) == 0x40)
                    Features.Add("Read Look-Ahead");

                if ((low & 0x20) == 0x20)
                    Features.Add("Write Cache");

                if ((low & 0x2) == 0x2)
                    Features.Add("ATA Security");
                
                if ((low & 0x1) == 0x1)
                    Features.Add("S.M.A.R.T.");
                low = bIdentify[172];
                high = bIdentify[173];
                if ((high & 0x4) == 0x4)
                    Features.Add("48-bit Address");

                low = bIdentify[256];
                high = bIdentify[257];
                // Word 128 bit 5; frozen() and securityEnabled() read other bits of this same word.
                if ((low & 0x20) == 0x20)
                    Features.Add("Security Erase");

                // Word 169 bit 0 marks data set management (TRIM) support.
                low = bIdentify[338];
                high = bIdentify[339];
                if ((low & 0x01) == 0x01)
                    Features.Add("TRIM");

                // The first raw byte of attribute 0xC2 is taken as the temperature in °C; for
                // example, raw byte 0x23 gives 35 °C and 95 °F. When the attribute is absent, 3000
                // serves as a "no reading" marker and is shown as dashes.
                string strTmp = GetSMARTInfo(bSMART, "C2", 1);
                uint temper = 0;
                if (strTmp != "")
                {
                    temper = UInt32.Parse(strTmp, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                else
                {
                    temper = 3000;
                }
                double fah = (temper * 1.8 + 32);
                if (temper == 3000)
                {
                    C_Temperature = "--";
                    F_Temperature = "--.-";
                }
                else
                {
                    C_Temperature = temper.ToString();
                    F_Temperature = fah.ToString();
                }

                // The controller name decides which attribute map from the rules applies below.
                this.Controller = GetController();

                IsPelvanexDisk = ModelCheck();
                if (IsPelvanexDisk)
                {
                    uint used_h = 0;
                    uint poweroncnt = 0;
                    uint erase = 0;
                    // Only a controller whose Name equals the detected name is used. Its SMARTS
                    // list maps attribute ids to byte length and start offset, and its Hours,
                    // Counts and Erase ids choose which entries feed the figures. An attribute
                    // that is missing leaves its figure at 0.
                    foreach (Controller ctrl in PelvanexRules.Controllers)
                    {
                        if (Controller == ctrl.Name)
                        {
                            string strER = "";
                            foreach (SMARTInfo info in ctrl.SMARTS)
                            {
                                if (info.ID == ctrl.Hours)
                                {
                                    strTmp = GetSMARTInfoEx(bSMART, info.ID, info.Length, info.StartBit);
                                    if (strTmp != "")
                                    {
                                        used_h = UInt32.Parse(strTmp, System.Globalization.NumberStyles.AllowHexSpecifier);
                                    }
                                }
                                if (info.ID == ctrl.Counts)
                                {
                                    strTmp = GetSMARTInfoEx(bSMART, info.ID, info.Length, info.StartBit);
                                    if (strTmp != "")
                                    {
                                        poweroncnt = UInt32.Parse(strTmp, System.Globalization.NumberStyles.AllowHexSpecifier);
                                    }
                                }
                                if (info.ID == ctrl.Erase)
                                {
                                    // The erase count is taken only from an entry whose name
                                    // mentions an average. If that attribute is missing, the scan
                                    // of this controller stops. Once an erase value is found, no
                                    // further controller is searched.
                                    if (info.Name.ToLower().IndexOf("average") >= 0 || info.Name.ToLower().IndexOf("avg") >= 0)
                                    {
                                        strER = GetSMARTInfoEx(bSMART, info.ID, info.Length, info.StartBit);
                                        if (strER != "")
                                        {
                                            erase = UInt32.Parse(strER, System.Globalization.NumberStyles.AllowHexSpecifier);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                }
                            }
                            if (strER != "")
                            {
                                break;
                            }
                        }
                    }
                    // Health is the share of rated cycles left. For example, an average erase
                    // count of 300 with PECycle 3000 gives 1 - 0.1 = 0.9, shown as "90.00". Counts
                    // above PECycle make the value negative, and it shows 0.
                    double health = 1 - (double)erase / PECycle;
                    if (health >= 0)
                        Health = (health * 100).ToString("F");
                    else
                        Health = "0";
                    PowerCycle = poweroncnt.ToString();
                    PowerHours = used_h.ToString();
                    Erase = erase.ToString();

                }
            }
            catch {
                // Any exception, such as a short buffer or a parse error, replaces Model with this
                // text. Fields set before the exception keep their values.
                Model = "GetDiskInfo Error";
            }
        }
        /// <summary>
        /// Shorthand that reads the raw value starting at offset 5 of the attribute entry, where
        /// the raw field begins.
        /// </summary>
        public static String GetSMARTInfo(byte[] bSMART, String strID, Int32 iLen)
        {
            return GetSMARTInfoEx(bSMART, strID, iLen, 4);
        }
        /// <summary>
        /// Scans the 30 twelve-byte attribute entries that follow the two-byte revision at the
        /// start of a SMART sector, comparing each id byte, written as two uppercase hex digits,
        /// with strID. On the first match it returns iLen bytes starting StartByte + 1 past the id,
        /// most significant first. For example, strID "09", iLen 2 and StartByte 4 with raw bytes
        /// 10 27 return "2710", which is 10000. An absent id returns an empty string, and strID
        /// must be uppercase: "C2", not "c2".
        /// </summary>
        public static String GetSMARTInfoEx(byte[] bSMART, String strID, Int32 iLen, Int32 StartByte)
        {
            StringBuilder strSMART = new StringBuilder();
            string strRet = "";
            for (int i = 2; i < 361; i += 12)
            {
                if (bSMART[i].ToString("X2") == strID)
                {
                    for (int z = iLen; z > 0; z--)
                    {
                        strRet += bSMART[i + StartByte + z].ToString("X2");
                    }
                    break;
                }
            }

            return strRet;
        }
        /// <summary>
        /// Reads iBinLen bytes from iIndex in groups of Count, reversing the bytes inside each
        /// group. The result is ASCII text when IsASCII is "1" and two-digit hex otherwise; for
        /// example, bytes 42 41 with Count 2 read as "AB". ASCII mode drops zero bytes and any
        /// space after two in a row, so padding shrinks to at most two spaces. The buffer must be
        /// longer than iIndex + iBinLen, or the result is empty, as it also is for iBinLen 0.
        /// </summary>
        public static String GetIndexValue(byte[] tmpData, Int32 iIndex, Int32 iBinLen, Int32 Count, String IsASCII)
        {
            String strMessage = "";
            int SpaceCount = 0;
            if (iBinLen != 0)
            {
                string[] strBIN = new string[iBinLen];
                StringBuilder strBN = new StringBuilder();
                if (tmpData.Length > iIndex + iBinLen)
                {
                    // i moves forward by Count on each pass: Count - 1 plus the ++.
                    for (int i = 0; i < iBinLen; i += (Count - 1), i++)
                    {
                        for (int z = Count; z > 0; z--)
                        {
                            if (IsASCII == "1")
                            {
                                if (tmpData[iIndex + i + z - 1] == 0x20)
                                {
                                    SpaceCount ++;
                                }
                                else
                                {
                                    SpaceCount = 0;
                                }

                                if ((SpaceCount < 3) && (tmpData[iIndex + i + z - 1] != 0))
                                {
                                    strMessage += Encoding.ASCII.GetString(tmpData, iIndex + i + z - 1, 1);
                                }
                            }
                            else
                            {
                                strMessage += tmpData[iIndex + i + z - 1].ToString("X2");
                            }
                        }
                    }
                }
            }
            return strMessage;
        }
        /// <summary>
        /// For ATA disks, names the controller from ten ASCII bytes at offset 400 of the SMART
        /// sector, past the attribute table. Text without "SM" is replaced by the fixed name if it
        /// contains the digit run, and then by any rule with a non-empty FW string found in the
        /// firmware text, the last such rule winning. Text containing "SMI@" maps to the other
        /// fixed name, and other text containing "SM" is returned as read. FW must already be
        /// parsed when this runs.
        /// </summary>
        private String GetController()
        {
            string strTmp = "";

            if (iInterFace == INTERFACE_NVMe)
            {
                strTmp = "NVMe Disk";
            }
            else
            {
                strTmp = GetIndexValue(bSMART, 400, 10, 1, "1");
                if (strTmp.IndexOf("SM") == -1)
                {
                    if (strTmp.IndexOf("123456789") > -1)
                    {
                        strTmp = "SMI2246XT";
                    }
                    foreach (Controller ctrl in PelvanexRules.Controllers)
                    {
                        if (FW.IndexOf(ctrl.FW) >= 0 && ctrl.FW != "")
                        {
                            strTmp = ctrl.Name;
                        }
                    }
                }
                else if (strTmp.IndexOf("SMI@") != -1)
                {
                    strTmp = "SM2232AD";
                }
            }
            return strTmp;
        }
        /// <summary>
        /// Sends IDENTIFY DEVICE through the ATA pass-through ioctl on a read-write handle to the
        /// drive and, on success, keeps the returned 512-byte sector as bIdentify. The same
        /// marshalled structure serves as input and output, and DataBufferOffset points the driver
        /// at ucDataBuf. If the open or the ioctl fails, it returns false and bIdentify keeps its
        /// old value.
        /// </summary>
        private Boolean GetIdentifyInfo()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS ab = new Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS();
            ab.PreviousTaskFile = new Win32API.IDEREGS();
            ab.CurrentTaskFile = new Win32API.IDEREGS();
            ab.ucDataBuf = new byte[512];
            ab.Length = (ushort)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.AtaFlags = Win32API.ATA_FLAGS_DATA_IN;
            ab.DataTransferLength = 512;
            ab.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS), "ucDataBuf");
            ab.CurrentTaskFile.bCommandReg = Win32API.SMART_IDENTIFY;
            ab.CurrentTaskFile.bSectorCountReg = 1;
            ab.TimeOutValue = 3;
            ab.ucDataBuf = new byte[512];
            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(drive, Win32API.IOCTL_ATA_PASS_THROUGH, ref ab, (uint)Marshal.SizeOf(ab), ref ab, (uint)Marshal.SizeOf(ab), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (brst)
            {
                bIdentify = ab.ucDataBuf;
            }
            return brst;
        }

        /// <summary>
        /// Built like GetIdentifyInfo, but with the SMART command and the READ DATA feature. The
        /// cylinder registers carry the fixed values the SMART command set requires, and on success
        /// the 512-byte attribute sector is stored in bSMART.
        /// </summary>
        private Boolean GetSmartData()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS ab = new Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS();
            ab.PreviousTaskFile = new Win32API.IDEREGS();
            ab.CurrentTaskFile = new Win32API.IDEREGS();
            ab.ucDataBuf = new byte[512];
            ab.Length = (ushort)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.AtaFlags = Win32API.ATA_FLAGS_DATA_IN;
            ab.DataTransferLength = 512;
            ab.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS), "ucDataBuf");
            ab.CurrentTaskFile.bCommandReg = Win32API.SMART_CMD;
            ab.CurrentTaskFile.bFeaturesReg = Win32API.SMART_READ_ATTRIBUTES;
            ab.CurrentTaskFile.bSectorCountReg = 0;
            ab.CurrentTaskFile.bCylHighReg = Win32API.SMART_CYL_HI;
            ab.CurrentTaskFile.bCylLowReg = Win32API.SMART_CYL_LOW;
            ab.CurrentTaskFile.bDriveHeadReg = 0;
            ab.CurrentTaskFile.bSectorNumberReg = 0;
            ab.TimeOutValue = 3;
            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(drive, Win32API.IOCTL_ATA_PASS_THROUGH, ref ab, (uint)Marshal.SizeOf(ab), ref ab, (uint)Marshal.SizeOf(ab), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (brst)
            {
                bSMART = ab.ucDataBuf;
            }
            return brst;
        }

        /// <summary>
        /// Same as GetSmartData but with the READ THRESHOLDS feature; on success the sector is
        /// stored in bTHRESHOLDS.
        /// </summary>
        private Boolean GetSmartTHRESHOLDS()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS ab = new Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS();
            ab.PreviousTaskFile = new Win32API.IDEREGS();
            ab.CurrentTaskFile = new Win32API.IDEREGS();
            ab.ucDataBuf = new byte[512];
            ab.Length = (ushort)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.AtaFlags = Win32API.ATA_FLAGS_DATA_IN;
            ab.DataTransferLength = 512;
            ab.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS), "ucDataBuf");
            ab.CurrentTaskFile.bCommandReg = Win32API.SMART_CMD;
            ab.CurrentTaskFile.bFeaturesReg = Win32API.SMART_READ_THRESHOLDS;
            ab.CurrentTaskFile.bSectorCountReg = 0;
            ab.CurrentTaskFile.bCylHighReg = Win32API.SMART_CYL_HI;
            ab.CurrentTaskFile.bCylLowReg = Win32API.SMART_CYL_LOW;
            ab.CurrentTaskFile.bDriveHeadReg = 0;
            ab.CurrentTaskFile.bSectorNumberReg = 0;
            ab.TimeOutValue = 3;
            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(drive, Win32API.IOCTL_ATA_PASS_THROUGH, ref ab, (uint)Marshal.SizeOf(ab), ref ab, (uint)Marshal.SizeOf(ab), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (brst)
            {
                bTHRESHOLDS = ab.ucDataBuf;
            }
            return brst;
        }
        /// <summary>
        /// Sends SECURITY SET PASSWORD with a 512-byte data-out sector. Word 0 is zero, which
        /// selects the user password at high security, and the password field from byte 2 holds the
        /// fixed bytes below with zero padding. Security_Erase and both SCSI variants send the same
        /// bytes, and the erase succeeds only when they match the password set here, so all four
        /// must change together. Output is limited to the header size, so no data is read back.
        /// </summary>
        private Boolean SECURITY_SET_PASS()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS ab = new Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS();
            ab.PreviousTaskFile = new Win32API.IDEREGS();
            ab.CurrentTaskFile = new Win32API.IDEREGS();
            ab.ucDataBuf = new byte[512];
            ab.Length = (ushort)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.AtaFlags = Win32API.ATA_FLAGS_DATA_OUT;
            ab.DataTransferLength = 512;
            ab.DataBufferOffset = (IntPtr)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.CurrentTaskFile.bCommandReg = Win32API.SMART_SECURITY_SET_PASS;
            ab.CurrentTaskFile.bSectorCountReg = 1;
            ab.TimeOutValue = 15;

            // Clearing the buffer first makes every byte after the password zero.
            for (int i = 0; i < 512; i++)
            {
                ab.ucDataBuf[i] = 0;
            }
            ab.ucDataBuf[0] = 0x00;
            ab.ucDataBuf[1] = 0x00;
            ab.ucDataBuf[2] = 0x45;
            ab.ucDataBuf[3] = 0x6E;
            ab.ucDataBuf[4] = 0x69;
            ab.ucDataBuf[5] = 0x73;
            uint Size;
            Size = (uint)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS));
            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(drive, Win32API.IOCTL_ATA_PASS_THROUGH, ref ab, Size, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX)), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            return brst;
        }
        /// <summary>
        /// Sends SECURITY ERASE PREPARE as a non-data command (AtaFlags 0). The ATA security rules
        /// require it immediately before SECURITY ERASE UNIT, so doErase sends the two back to
        /// back.
        /// </summary>
        private Boolean Security_Erase_Prepare()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS ab = new Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS();
            ab.PreviousTaskFile = new Win32API.IDEREGS();
            ab.CurrentTaskFile = new Win32API.IDEREGS();
            ab.ucDataBuf = new byte[512];
            ab.Length = (ushort)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.AtaFlags = 0;
            ab.DataTransferLength = 512;
            ab.DataBufferOffset = (IntPtr)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.CurrentTaskFile.bCommandReg = Win32API.SMART_SEC_ERASE_PREPARE;
            ab.CurrentTaskFile.bSectorCountReg = 0;
            ab.CurrentTaskFile.bDriveHeadReg = 0x40;
            ab.CurrentTaskFile.bCylHighReg = 0x00;
            ab.CurrentTaskFile.bCylLowReg = 0x00;
            ab.TimeOutValue = 1;
            uint Size;
            Size = (uint)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(drive, Win32API.IOCTL_ATA_PASS_THROUGH, ref ab, Size, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX)), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            return brst;
        }
        /// <summary>
        /// Sends SECURITY ERASE UNIT with the same password sector as SECURITY_SET_PASS.
        /// TimeOutValue is in seconds.
        /// </summary>
        private Boolean Security_Erase()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS ab = new Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS();
            ab.PreviousTaskFile = new Win32API.IDEREGS();
            ab.CurrentTaskFile = new Win32API.IDEREGS();
            ab.Length = (ushort)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.AtaFlags = Win32API.ATA_FLAGS_DATA_OUT;
            ab.DataTransferLength = 512;
            ab.DataBufferOffset = (IntPtr)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX));
            ab.CurrentTaskFile.bCommandReg = Win32API.SMART_SEC_ERASE_UNIT;
            ab.CurrentTaskFile.bSectorCountReg = 1;
            ab.TimeOutValue = 15;
            ab.ucDataBuf = new byte[512];
            for (int i = 0; i < 512; i++)
            {
                ab.ucDataBuf[i] = 0;
            }
            ab.ucDataBuf[0] = 0x00;
            ab.ucDataBuf[1] = 0x00;
            ab.ucDataBuf[2] = 0x45;
            ab.ucDataBuf[3] = 0x6E;
            ab.ucDataBuf[4] = 0x69;
            ab.ucDataBuf[5] = 0x73;
            uint Size;
            Size = (uint)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX_WITH_BUFFERS));
            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(drive, Win32API.IOCTL_ATA_PASS_THROUGH, ref ab, Size, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.ATA_PASS_THROUGH_EX)), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            return brst;
        }

        /// <summary>
        /// Sends IDENTIFY DEVICE inside a 16-byte SCSI ATA PASS-THROUGH command through
        /// IOCTL_SCSI_PASS_THROUGH. This is the form that USB bridges translating SCSI to ATA
        /// accept. On success, the whole DataBuf becomes bIdentify.
        /// </summary>
        private Boolean SCSIGetIdentifyInfo()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {                
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_IN;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.TimeOutValue = 3;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "SenseBuf");
            ab.Spt.CdbLength = 16;
            ab.Spt.Cdb = new byte[ab.Spt.CdbLength];

            // Byte 0 0x85 is ATA PASS-THROUGH(16). Byte 1 0x08 selects protocol 4, PIO data-in.
            // Byte 2 0x0E asks for a transfer from the device, counted in blocks from the sector
            // count field. Byte 6 is the low byte of that count (1), and byte 13 is the device
            // register.
            ab.Spt.Cdb[0] = 0x85;
            ab.Spt.Cdb[1] = 0x08;
            ab.Spt.Cdb[2] = 0x0E;                           //Outbyte
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x00;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x01;                           //number of device sector
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;
            ab.Spt.Cdb[12] = 0x00;
            ab.Spt.Cdb[13] = 0x40;                          //driver header
            ab.Spt.Cdb[14] = Win32API.SMART_IDENTIFY;
            ab.Spt.Cdb[15] = 0x00;

            uint Read = 0;
            // Controller device type, function 0x401, buffered, read-write access: the
            // IOCTL_SCSI_PASS_THROUGH code.
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            // The input length covers only the SCSI_PASS_THROUGH header, because nothing goes to
            // the device. The output length covers the whole structure, so the data comes back.
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH)), ref ab, (uint)Marshal.SizeOf(ab), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (brst)
            {                    
                bIdentify = ab.DataBuf;
            }
            return brst;
        }

        /// <summary>
        /// Reads SMART attributes with the 12-byte ATA PASS-THROUGH command. Byte 3 is the feature
        /// (READ DATA), 4 the sector count, 5 the LBA low byte, 6 and 7 the SMART cylinder values,
        /// 8 the device register 0xA0 and 9 the SMART command. The output length is the DataBuf
        /// offset plus 512, so the answer reaches the end of the data sector.
        /// </summary>
        private Boolean SCSIGetSmartData()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_IN;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.TimeOutValue = 2;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "SenseBuf");
            ab.Spt.CdbLength = 12;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = Win32API.ATA_PASS_THROUGH_12;
            ab.Spt.Cdb[1] = 0x08;
            ab.Spt.Cdb[2] = 0x0E;                           //Outbyte
            ab.Spt.Cdb[3] = Win32API.SMART_READ_ATTRIBUTES;
            ab.Spt.Cdb[4] = 0x01;
            ab.Spt.Cdb[5] = 0x01;
            ab.Spt.Cdb[6] = Win32API.SMART_CYL_LOW;
            ab.Spt.Cdb[7] = Win32API.SMART_CYL_HI;
            ab.Spt.Cdb[8] = 0xA0;
            ab.Spt.Cdb[9] = Win32API.SMART_CMD;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;

            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);
            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH)), ref ab, length, out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (brst)
            {
                    
                bSMART = ab.DataBuf;
            }
            return brst;
        }

        /// <summary>
        /// The same 12-byte command as SCSIGetSmartData with the READ THRESHOLDS feature; on
        /// success the data becomes bTHRESHOLDS.
        /// </summary>
        private Boolean SCSIGetSmartTHRESHOLDS()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_IN;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.TimeOutValue = 2;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "SenseBuf");
            ab.Spt.CdbLength = 12;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = Win32API.ATA_PASS_THROUGH_12;
            ab.Spt.Cdb[1] = 0x08;
            ab.Spt.Cdb[2] = 0x0E;                           //Outbyte
            ab.Spt.Cdb[3] = Win32API.SMART_READ_THRESHOLDS;
            ab.Spt.Cdb[4] = 0x01;
            ab.Spt.Cdb[5] = 0x01;
            ab.Spt.Cdb[6] = Win32API.SMART_CYL_LOW;
            ab.Spt.Cdb[7] = Win32API.SMART_CYL_HI;
            ab.Spt.Cdb[8] = 0xA0;
            ab.Spt.Cdb[9] = Win32API.SMART_CMD;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;

            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH)), ref ab, length, out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (brst)
            {
                bTHRESHOLDS = ab.DataBuf;
            }
            return brst;
        }
        /// <summary>
        /// SET PASSWORD over ATA PASS-THROUGH(16) for USB disks. Byte 1 0x0A selects protocol 5,
        /// PIO data-out, and byte 2 0x06 sets the direction to the device with the length in blocks
        /// from the sector count. Both lengths cover the header and the 512-byte DataBuf, so the
        /// password sector is sent out. The sector matches the one SECURITY_SET_PASS sends.
        /// </summary>
        public Boolean SCSI_SECURITY_SET_PASS()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 1;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_OUT;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "SenseBuf");
            ab.Spt.CdbLength = 16;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0x85;
            ab.Spt.Cdb[1] = 0x0A;
            ab.Spt.Cdb[2] = 0x06;                           //if use DataOut type must use 0x06
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x00;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x01;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;
            ab.Spt.Cdb[12] = 0x00;
            ab.Spt.Cdb[13] = 0x40;
            ab.Spt.Cdb[14] = Win32API.SMART_SECURITY_SET_PASS;
            ab.Spt.Cdb[15] = 0x00;

            ab.Spt.TimeOutValue = 15;
            ab.DataBuf = new byte[512];
            for (int i = 0; i < 512; i++)
            {
                ab.DataBuf[i] = 0;
            }
            ab.DataBuf[0] = 0x00;
            ab.DataBuf[1] = 0x00;
            ab.DataBuf[2] = 0x45;
            ab.DataBuf[3] = 0x6E;
            ab.DataBuf[4] = 0x69;
            ab.DataBuf[5] = 0x73;

            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, length, ref ab, length, out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            return brst;
        }

        /// <summary>
        /// ERASE PREPARE as a non-data pass-through. Byte 1 0x06 selects protocol 3 (non-data), and
        /// byte 2 0x20 sets CK_COND, so the device returns its ATA registers in the sense data. The
        /// input length is only the header, because no data goes out.
        /// </summary>
        public Boolean SCSI_Security_Erase_Prepare()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_IN;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "SenseBuf");
            ab.Spt.CdbLength = 16;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0x85;
            ab.Spt.Cdb[1] = 0x06;
            ab.Spt.Cdb[2] = 0x20;
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x00;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x00;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;
            ab.Spt.Cdb[12] = 0x00;
            ab.Spt.Cdb[13] = 0x40;
            ab.Spt.Cdb[14] = Win32API.SMART_SEC_ERASE_PREPARE;
            ab.Spt.Cdb[15] = 0x00;

            ab.Spt.TimeOutValue = 15;
            ab.DataBuf = new byte[512];
            for (int i = 0; i < 512; i++)
            {
                ab.DataBuf[i] = 0;
            }

            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, (uint)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH)), ref ab, length, out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            return brst;
        }

        /// <summary>
        /// ERASE UNIT over ATA PASS-THROUGH(16), built like SCSI_SECURITY_SET_PASS except for the
        /// command byte. doErase sends it right after SCSI_Security_Erase_Prepare.
        /// </summary>
        public Boolean SCSI_Security_Erase()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 1;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_OUT;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "SenseBuf");
            ab.Spt.CdbLength = 16;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0x85;
            ab.Spt.Cdb[1] = 0x0A;
            ab.Spt.Cdb[2] = 0x06;                           //if use DataOut type must use 0x06
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x00;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x01;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;
            ab.Spt.Cdb[12] = 0x00;
            ab.Spt.Cdb[13] = 0x40;
            ab.Spt.Cdb[14] = Win32API.SMART_SEC_ERASE_UNIT;
            ab.Spt.Cdb[15] = 0x00;

            ab.Spt.TimeOutValue = 15;
            ab.DataBuf = new byte[512];
            for (int i = 0; i < 512; i++)
            {
                ab.DataBuf[i] = 0;
            }
            ab.DataBuf[0] = 0x00;
            ab.DataBuf[1] = 0x00;
            ab.DataBuf[2] = 0x45;
            ab.DataBuf[3] = 0x6E;
            ab.DataBuf[4] = 0x69;
            ab.DataBuf[5] = 0x73;

            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, length, ref ab, length, out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            return brst;
        }
        /// <summary>
        /// Wipes the disk in two steps. First, diskpart's clean on disk iIndex removes the
        /// partition information. Then the first 20 sectors (20 × 512 = 10240 bytes) are
        /// overwritten with zeros. Output is read to the end before WaitForExit, so a full output
        /// pipe cannot stall diskpart.
        /// </summary>
        private void LBA_Clean()
        {
            Process p = new Process();
            p.StartInfo.FileName = "diskpart.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();
            // The commands go through redirected standard input, and exit ends the session so that
            // diskpart terminates.
            p.StandardInput.WriteLine("select disk " + iIndex);
            p.StandardInput.WriteLine("clean");
            p.StandardInput.WriteLine("exit");
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            SafeFileHandle drive = null;
            try
            {
                byte[] bWrite = new byte[512];
                // Share mode 0 asks for exclusive access; if the open or any write throws, the
                // catch below ends the zeroing without reporting it, and lets the handle go.
                drive = new SafeFileHandle(Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, 0, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero), true);
                FileStream FileStrTmp = new FileStream(drive, FileAccess.ReadWrite);
                FileStrTmp.Seek(0, System.IO.SeekOrigin.Begin);
                for (ulong i = 0; i < 20; i++)
                {
                    FileStrTmp.Write(bWrite, 0, bWrite.Length);
                    FileStrTmp.Flush();
                }
                // Closing the stream also closes the SafeFileHandle that owns the drive handle.
                FileStrTmp.Close();
            }
            catch {
                if (drive != null) drive.Close();
            }
        }
        /// <summary>
        /// Word 128 (security status) bit 3 means the drive is frozen and will not accept security
        /// state changes. This reads bIdentify, so an identify read must have succeeded first.
        /// </summary>
        public bool frozen()
        {
            if ((bIdentify[256] & 0x08) == 0x08)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Word 128 bit 1 means a user password is set and security is enabled, the state that
        /// SECURITY ERASE UNIT needs.
        /// </summary>
        public bool securityEnabled()
        {
            if ((bIdentify[256] & 0x02) == 0x02)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs the erase suited to the disk's route and returns true only when SECURITY ERASE UNIT
        /// was accepted. For ATA disks, the steps are: check the drive is not frozen and has no
        /// password, set the password, read IDENTIFY again, check it is still not frozen and
        /// security is now enabled, then send ERASE PREPARE and ERASE UNIT. Each step runs only
        /// after the previous one succeeded. USB disks use the SCSI-wrapped commands, other disks
        /// direct ATA pass-through.
        /// </summary>
        public Boolean doErase()
        {
            Boolean brst = false;
            // NVMe drives have no ATA IDENTIFY data here (Refresh leaves bIdentify null on NVMe
            // paths), so they cannot go through frozen()/securityEnabled() and are wiped through
            // diskpart instead.
            if (iInterFace == INTERFACE_NVMe)
            {
                LBA_Clean();
            }
            else
            {
                if (frozen() == false)
                {
                    if (securityEnabled() == false)
                    {
                        if (iInterFace == INTERFACE_USB)
                        {
                            brst = SCSI_SECURITY_SET_PASS();
                        }
                        else
                        {
                            brst = SECURITY_SET_PASS();
                            // On the direct ATA route, a refused password falls back to the
                            // diskpart wipe. brst stays false, so the erase steps are skipped.
                            if (brst == false)
                                LBA_Clean();
                        }
                    }

                }
                // IDENTIFY is read again after the password step because frozen() and
                // securityEnabled() look at word 128 in bIdentify, which still holds the state from
                // before the password was set.
                if (brst)
                {
                    if (iInterFace == INTERFACE_USB)
                    {
                        brst = SCSIGetIdentifyInfo();
                    }
                    else
                    {
                        brst = GetIdentifyInfo();
                    }
                }
                if (brst)
                {

                    if (frozen() == false)
                    {
                        if (securityEnabled() == true)
                        {
                            if (iInterFace == INTERFACE_USB)
                            {
                                brst = SCSI_Security_Erase_Prepare();
                                if (brst)
                                {
                                    brst = SCSI_Security_Erase();
                                }
                            }
                            else
                            {
                                brst = Security_Erase_Prepare();
                                if (brst)
                                {
                                    brst = Security_Erase();
                                }
                            }
                        }
                    }
                }
            }
            return brst;
        }

        /// <summary>
        /// Opens the disk for reading with read, write and delete sharing (0x04) and returns the
        /// byte length from IOCTL_DISK_GET_LENGTH_INFO. It returns 0 when the open or the ioctl
        /// fails.
        /// </summary>
        public static ulong GetDiskLengthIoctl(string tmpDisk)
        {
            IntPtr drive = Win32API.CreateFile(tmpDisk, Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE | 0x04, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (drive == new IntPtr(-1))
            {
                return 0;
            }
            ulong nRet = 0;
            uint Read = 0;
            bool bRet = Win32API.DeviceIoControl(drive, Win32API.IOCTL_DISK_GET_LENGTH_INFO, ref nRet, 0, ref nRet, (uint)Marshal.SizeOf(nRet), out Read, System.IntPtr.Zero);
            Win32API.CloseHandle(drive);
            if (bRet == false)
            { 
                return 0;
            }
            return nRet;
        }

        /// <summary>
        /// Asks the storage stack for NVMe data with IOCTL_STORAGE_QUERY_PROPERTY. Data type 1 with
        /// request value 1 is the identify-controller structure, returned in the 4096-byte Buffer
        /// after the protocol header. ProtocolDataOffset is counted from the start of the
        /// protocol-specific header, so it equals that header's size.
        /// </summary>
        private Boolean GetNVMeIdentifyInfo()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            StorageQuery.TStorageQueryWithBuffer sqp = new StorageQuery.TStorageQueryWithBuffer();
            sqp.Query = new StorageQuery.TStoragePropertyQuery();
            sqp.ProtocolSpecific = new StorageQuery.TStorageProtocolSpecificData();
            sqp.Buffer = new byte[4096];

            sqp.ProtocolSpecific.ProtocolType = StorageQuery.TStorageProtocolType.ProtocolTypeNvme;
            sqp.ProtocolSpecific.DataType = 1;
            sqp.ProtocolSpecific.ProtocolDataOffset = (ushort)Marshal.SizeOf(typeof(StorageQuery.TStorageProtocolSpecificData));
            sqp.ProtocolSpecific.ProtocolDataLength = 4096;
            sqp.ProtocolSpecific.ProtocolDataRequestValue = 1;
            sqp.ProtocolSpecific.ProtocolDataRequestSubValue = 0;

            sqp.Query.PropertyId = StorageQuery.TStoragePropertyId.StorageAdapterProtocolSpecificProperty;
            sqp.Query.QueryType = StorageQuery.TStorageQueryType.PropertyStandardQuery;

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.IOCTL_STORAGE_BASE, 0x500, Win32API.METHOD_BUFFERED, 0);

            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref sqp, (uint)Marshal.SizeOf(sqp), ref sqp, (uint)Marshal.SizeOf(sqp), out Read, System.IntPtr.Zero);

            Win32API.CloseHandle(drive);
            if (brst)
            {
                // The marshalled answer replaces bNVMeIdentify, so the array Refresh allocated
                // earlier is no longer referenced here.
                bNVMeIdentify = sqp.Buffer;
            }
            return brst;
        }
        /// <summary>
        /// The same query with data type 2 (log page) and request value 2, the SMART / health log.
        /// Only the first 512 bytes are copied into bNVMeSMART, which must already hold at least
        /// 512 bytes. If the first call fails, it is sent once more on the same handle with the
        /// sub-value set to all ones.
        /// </summary>
        private Boolean GetNVMeSMART()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            StorageQuery.TStorageQueryWithBuffer sqp = new StorageQuery.TStorageQueryWithBuffer();
            sqp.Query = new StorageQuery.TStoragePropertyQuery();
            sqp.ProtocolSpecific = new StorageQuery.TStorageProtocolSpecificData();
            sqp.Buffer = new byte[4096];
            sqp.ProtocolSpecific.ProtocolType = StorageQuery.TStorageProtocolType.ProtocolTypeNvme;
            sqp.ProtocolSpecific.DataType =2;
            sqp.ProtocolSpecific.ProtocolDataRequestValue =2;
            sqp.ProtocolSpecific.ProtocolDataRequestSubValue =0;
            sqp.ProtocolSpecific.ProtocolDataOffset = (ushort)Marshal.SizeOf(typeof(StorageQuery.TStorageProtocolSpecificData));
            sqp.ProtocolSpecific.ProtocolDataLength = 4096;

            sqp.Query.PropertyId = StorageQuery.TStoragePropertyId.StorageAdapterProtocolSpecificProperty;
            sqp.Query.QueryType = StorageQuery.TStorageQueryType.PropertyStandardQuery;

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.IOCTL_STORAGE_BASE, 0x500, Win32API.METHOD_BUFFERED, 0);

            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref sqp, (uint)Marshal.SizeOf(sqp), ref sqp, (uint)Marshal.SizeOf(sqp), out Read, System.IntPtr.Zero);
            if (!brst)
            {
                sqp.ProtocolSpecific.ProtocolDataRequestSubValue = 0xFFFFFFFF;
                brst = Win32API.DeviceIoControl(drive, dwControlCode, ref sqp, (uint)Marshal.SizeOf(sqp), ref sqp, (uint)Marshal.SizeOf(sqp), out Read, System.IntPtr.Zero);
            }

            Win32API.CloseHandle(drive);
            if (brst)
            {
                for (int i = 0; i < 512; i++)
                {
                    bNVMeSMART[i] = sqp.Buffer[i];
                }
            }
            return brst;
        }

        /// <summary>
        /// Reads the drive's SCSI address with IOCTL_SCSI_GET_ADDRESS (function 0x406) and returns
        /// its PathId, which the NVMe RAID commands and the RAID configuration query use. If the
        /// ioctl fails, PathId takes the zero from the new structure. The port number is only
        /// written to the console.
        /// </summary>
        private bool GetScsiAddress(string strPhysical, ref byte PathId)
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0406, Win32API.METHOD_BUFFERED, 0);

            Win32API.SCSI_ADDRESS sa = new Win32API.SCSI_ADDRESS();

            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref sa, 0, ref sa, (uint)Marshal.SizeOf(sa), out Read, System.IntPtr.Zero);
            PathId = sa.PathId;

            Console.WriteLine("Jk Debug PortNumber " + sa.PortNumber);
            Win32API.CloseHandle(drive);
            return true;
        }

        /// <summary>
        /// Reads NVMe identify data through the bridge in two exchanges on one handle. A 12-byte
        /// command with opcode 0xA1 and byte 1 0x80 sends a request block out, then the same opcode
        /// with byte 1 0x82 reads the answer back. dTransferLength, 512 or 4096 from Refresh, sets
        /// the size of both transfers. If the first exchange fails, the handle is closed and false
        /// is returned without the second.
        /// </summary>
        private Boolean GetNVMeIdentifyInfoJMicron(uint dTransferLength)
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24 ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_OUT;
            ab.Spt.DataTransferLength = dTransferLength;
            ab.Spt.TimeOutValue = 2;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "SenseBuf");
            ab.Spt.CdbLength = 12;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0xA1;
            ab.Spt.Cdb[1] = 0x80;
            ab.Spt.Cdb[2] = 0x00;
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x02;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x00;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;

            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_OUT;

            ab.DataBuf = new byte[4096];
            for (uint i = 0; i < ab.Spt.DataTransferLength; i++)
            {
                ab.DataBuf[i] = 0;
            }
            ab.DataBuf[0x00] = 0x4E;
            ab.DataBuf[0x01] = 0x56;
            ab.DataBuf[0x02] = 0x4D;
            ab.DataBuf[0x03] = 0x45;
            ab.DataBuf[0x08] = 0x06;
            ab.DataBuf[0x30] = 0x01;

            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, length, ref ab, length, out Read, System.IntPtr.Zero);
            if (!brst)
            {
                Win32API.CloseHandle(drive);
                return false;
            }

            // A new structure is used for the read, so no part of the request block is left in
            // DataBuf when the answer arrives.
            ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataTransferLength = dTransferLength;
            ab.Spt.TimeOutValue = 2;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "SenseBuf");
            ab.Spt.CdbLength = 12;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0xA1;
            ab.Spt.Cdb[1] = 0x82;
            ab.Spt.Cdb[2] = 0x00;
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x02;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x00;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;

            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_IN;
            length = (uint)(bufStart + ab.Spt.DataTransferLength);

            brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, length, ref ab, length, out Read, System.IntPtr.Zero);
            if (brst)
            {
                // The whole 4096-byte DataBuf becomes bNVMeIdentify, whatever transfer length was
                // used.
                bNVMeIdentify = ab.DataBuf;
            }
            Win32API.CloseHandle(drive);
            return brst;
        }

        /// <summary>
        /// The same two-step exchange as GetNVMeIdentifyInfoJMicron, with its own request block
        /// and a fixed 512-byte transfer sized for the health log.
        /// </summary>
        private Boolean GetNVMeSmartJMicron()
        {
            IntPtr drive = Win32API.CreateFile(strPhysical, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24 ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_OUT;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.TimeOutValue = 2;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "SenseBuf");
            ab.Spt.CdbLength = 12;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0xA1;
            ab.Spt.Cdb[1] = 0x80;
            ab.Spt.Cdb[2] = 0x00;
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x02;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x00;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;

            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_OUT;

            ab.DataBuf = new byte[4096];
            for (uint i = 0; i < ab.Spt.DataTransferLength; i++)
            {
                ab.DataBuf[i] = 0;
            }
            ab.DataBuf[0x00] = 0x4E;
            ab.DataBuf[0x01] = 0x56;
            ab.DataBuf[0x02] = 0x4D;
            ab.DataBuf[0x03] = 0x45;
            ab.DataBuf[0x08] = 0x02;
            ab.DataBuf[0x0A] = 0x56;
            ab.DataBuf[0x0C] = 0xFF;
            ab.DataBuf[0x0D] = 0xFF;
            ab.DataBuf[0x0E] = 0xFF;
            ab.DataBuf[0x0F] = 0xFF;
            ab.DataBuf[0x21] = 0x40;
            ab.DataBuf[0x22] = 0x7A;
            ab.DataBuf[0x30] = 0x02;
            ab.DataBuf[0x32] = 0x7F;


            int bufStart = (int)Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "DataBuf");
            uint length = (uint)(bufStart + ab.Spt.DataTransferLength);

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(Win32API.FILE_DEVICE_CONTROLLER, 0x0401, Win32API.METHOD_BUFFERED, 3);
            bool brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, length, ref ab, length, out Read, System.IntPtr.Zero);
            if (!brst)
            {
                Win32API.CloseHandle(drive);
                return false;
            }

            ab = new Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24();
            ab.Spt.Length = (ushort)Marshal.SizeOf(typeof(Win32API.SCSI_PASS_THROUGH));
            ab.Spt.PathId = 0;
            ab.Spt.TargetId = 0;
            ab.Spt.Lun = 0;
            ab.Spt.SenseInfoLength = 24;
            ab.Spt.DataTransferLength = 512;
            ab.Spt.TimeOutValue = 2;
            ab.Spt.DataBufferOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "DataBuf");
            ab.Spt.SenseInfoOffset = Marshal.OffsetOf(typeof(Win32API.SCSI_PASS_THROUGH_WITH_BUFFERS24), "SenseBuf");
            ab.Spt.CdbLength = 12;
            ab.Spt.Cdb = new byte[16];

            ab.Spt.Cdb[0] = 0xA1;
            ab.Spt.Cdb[1] = 0x82;
            ab.Spt.Cdb[2] = 0x00;
            ab.Spt.Cdb[3] = 0x00;
            ab.Spt.Cdb[4] = 0x02;
            ab.Spt.Cdb[5] = 0x00;
            ab.Spt.Cdb[6] = 0x00;
            ab.Spt.Cdb[7] = 0x00;
            ab.Spt.Cdb[8] = 0x00;
            ab.Spt.Cdb[9] = 0x00;
            ab.Spt.Cdb[10] = 0x00;
            ab.Spt.Cdb[11] = 0x00;

            ab.Spt.DataIn = Win32API.SCSI_IOCTL_DATA_IN;
            length = (uint)(bufStart + ab.Spt.DataTransferLength);

            brst = Win32API.DeviceIoControl(drive, dwControlCode, ref ab, length, ref ab, length, out Read, System.IntPtr.Zero);
            if (brst)
            {
                Console.WriteLine("Get JMicron NVMe SMART");
                for (int i = 0; i < 512; i++)
                {
                    // Only the first 512 bytes are copied, into the array Refresh allocated before
                    // the call.
                    bNVMeSMART[i] = ab.DataBuf[i];
                }
            }
            Win32API.CloseHandle(drive);
            return brst;
        }
        private Boolean miniPort_Identify()
        {
            Boolean brst = false;

            IntPtr drive = Win32API.CreateFile("\\\\.\\Scsi" + 0, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            if (drive == new IntPtr(-1))
            {
                return false;
            }

            IntPtr ptrBuffer = Marshal.AllocHGlobal((Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL)) + Marshal.SizeOf(typeof(Win32API.SENDCMDOUTPARAMS)) + 512));
            Win32API.SRB_IO_CONTROL p = new Win32API.SRB_IO_CONTROL();
            p.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            p.Timeout = 2;
            p.Length = (uint)(Marshal.SizeOf(typeof(Win32API.SENDCMDOUTPARAMS)) + 512);
            p.ControlCode = 0x1B0501;
            p.Signature = System.Text.Encoding.Default.GetBytes( "SCSIDISK");
            Marshal.StructureToPtr(p, ptrBuffer, true);

            Win32API.SENDCMDINPARAMS SCIP = new Win32API.SENDCMDINPARAMS();
            SCIP.irDriveRegs.bCommandReg = Win32API.SMART_IDENTIFY;
            SCIP.bDriveNumber = 3;
            Marshal.StructureToPtr(SCIP, ptrBuffer + Marshal.SizeOf(typeof(Win32API.SENDCMDINPARAMS)), true);

            return brst;
        }
        /// <summary>
        /// Opens the SCSI port device whose number is in scsiPort; for example, "2" gives
        /// \\.\Scsi2:. It returns the raw handle, which is -1 (INVALID_HANDLE_VALUE) on failure,
        /// and the caller must close it.
        /// </summary>
        private IntPtr GetIoCtrlHandleCsmi(string scsiPort)
        {
            string inputString = @"\\.\Scsi" + scsiPort + ":";
            IntPtr drive = Win32API.CreateFile(inputString, Win32API.GENERIC_WRITE | Win32API.GENERIC_READ, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);

            return drive;
        }

        /// <summary>
        /// Sends the CSMI get-driver-info request as a test that the port driver speaks CSMI; the
        /// answer itself is not kept. Every CSMI request follows this pattern: an SRB_IO_CONTROL
        /// header with an eight-character signature and a control code, Length set to the buffer
        /// size minus the header, and one buffer for input and output sent with
        /// IOCTL_SCSI_MINIPORT.
        /// </summary>
        private Boolean CsmiIoctl()
        {
            Boolean succeeded = false;
            IntPtr hIoCtrlDevice = GetIoCtrlHandleCsmi(SCSIPort);

            if (hIoCtrlDevice == new IntPtr(-1))
            {
                return false;
            }
            Win32API.CSMI_SAS_DRIVER_INFO_BUFFER csmiSasDriverInfoBuffer = new Win32API.CSMI_SAS_DRIVER_INFO_BUFFER();
            csmiSasDriverInfoBuffer.IoctlHeader = new Win32API.SRB_IO_CONTROL();
            csmiSasDriverInfoBuffer.Information = new Win32API.CSMI_SAS_DRIVER_INFO();

            uint Read = 0;
            uint BufferSize = (uint)Marshal.SizeOf(csmiSasDriverInfoBuffer);
            csmiSasDriverInfoBuffer.IoctlHeader.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            csmiSasDriverInfoBuffer.IoctlHeader.Signature = Encoding.Default.GetBytes("CSMIALL ");
            csmiSasDriverInfoBuffer.IoctlHeader.Timeout = Win32API.CSMI_SAS_TIMEOUT;
            csmiSasDriverInfoBuffer.IoctlHeader.ControlCode = Win32API.CC_CSMI_SAS_GET_DRIVER_INFO;
            csmiSasDriverInfoBuffer.IoctlHeader.ReturnCode = 0;
            csmiSasDriverInfoBuffer.IoctlHeader.Length = BufferSize - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            bool brst = Win32API.DeviceIoControl(hIoCtrlDevice, Win32API.IOCTL_SCSI_MINIPORT, ref csmiSasDriverInfoBuffer, BufferSize, ref csmiSasDriverInfoBuffer, BufferSize, out Read, System.IntPtr.Zero);
            if (brst)
            {
                succeeded = true;
            }
            else
            {
                Win32API.CloseHandle(hIoCtrlDevice);
                return false;
            }
            Win32API.CloseHandle(hIoCtrlDevice);
            return succeeded;
        }

        /// <summary>
        /// Fills the raidInfoBuf field, passed by reference, with the RAID info answer.
        /// CheckController reads the set count and the drives per set from it.
        /// </summary>
        private Boolean CsmiIoctl(ref Win32API.CSMI_SAS_RAID_INFO_BUFFER raidInfoBuf)
        {
            Boolean succeeded = false;
            IntPtr hIoCtrlDevice = GetIoCtrlHandleCsmi(SCSIPort);

            if (hIoCtrlDevice == new IntPtr(-1))
            {
                return false;
            }
            uint BufferSize = (uint)Marshal.SizeOf(raidInfoBuf);
            raidInfoBuf.IoctlHeader.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            raidInfoBuf.IoctlHeader.Signature = Encoding.Default.GetBytes("CSMIARY " );
            raidInfoBuf.IoctlHeader.Timeout = Win32API.CSMI_SAS_TIMEOUT;
            raidInfoBuf.IoctlHeader.ControlCode = Win32API.CC_CSMI_SAS_GET_RAID_INFO;
            raidInfoBuf.IoctlHeader.ReturnCode = 0;
            raidInfoBuf.IoctlHeader.Length = BufferSize - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));

            uint Read = 0;

            bool brst = Win32API.DeviceIoControl(hIoCtrlDevice, Win32API.IOCTL_SCSI_MINIPORT, ref raidInfoBuf, BufferSize, ref raidInfoBuf, BufferSize, out Read, System.IntPtr.Zero);
            if (brst)
            {
                succeeded = true;
            }
            else
            {
                Win32API.CloseHandle(hIoCtrlDevice);
                return false;
            }
            Win32API.CloseHandle(hIoCtrlDevice);
            return succeeded;
        }

        /// <summary>
        /// Reads the RAID configuration for the set whose index is this drive's SCSI path id into
        /// raidconfigbuf. Refresh reads member models and SAS addresses from it.
        /// </summary>
        private Boolean CsmiIoctl(ref Win32API.CSMI_SAS_RAID_CONFIG_BUFFER raidConfigBuf)
        {
            Boolean succeeded = false;
            byte bPathId = 0;
            GetScsiAddress(strPhysical, ref bPathId);
            IntPtr hIoCtrlDevice = GetIoCtrlHandleCsmi(SCSIPort);

            if (hIoCtrlDevice == new IntPtr(-1))
            {
                return false;
            }
            uint BufferSize = (uint)Marshal.SizeOf(raidConfigBuf);
            raidConfigBuf.IoctlHeader.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            raidConfigBuf.IoctlHeader.Signature = Encoding.Default.GetBytes("CSMIARY " );
            raidConfigBuf.IoctlHeader.Timeout = Win32API.CSMI_SAS_TIMEOUT;
            raidConfigBuf.IoctlHeader.ControlCode = Win32API.CC_CSMI_SAS_GET_RAID_CONFIG;
            raidConfigBuf.IoctlHeader.ReturnCode = 0;
            raidConfigBuf.IoctlHeader.Length = BufferSize - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            
            raidConfigBuf.Configuration.uRaidSetIndex = bPathId;

            uint Read = 0;
            bool brst = Win32API.DeviceIoControl(hIoCtrlDevice, Win32API.IOCTL_SCSI_MINIPORT, ref raidConfigBuf, BufferSize, ref raidConfigBuf, BufferSize, out Read, System.IntPtr.Zero);
            if (brst)
            {
                succeeded = true;
            }
            else
            {
                Win32API.CloseHandle(hIoCtrlDevice);
                return false;
            }
            Win32API.CloseHandle(hIoCtrlDevice);
            return succeeded;
        }


        /// <summary>
        /// Reads the port's PHY list. Refresh walks Information.Phy up to bNumberOfPhys and uses
        /// each entry's attached address and identifiers to reach the drives.
        /// </summary>
        private Boolean CsmiIoctl(ref Win32API.CSMI_SAS_PHY_INFO_BUFFER PhyInfo)
        {
            Boolean brst = false;
            IntPtr hIoCtrlDevice = GetIoCtrlHandleCsmi(SCSIPort);
            if (hIoCtrlDevice == new IntPtr(-1))
            {
                return false;
            }
            PhyInfo.IoctlHeader = new Win32API.SRB_IO_CONTROL();
            PhyInfo.Information = new Win32API.CSMI_SAS_PHY_INFO();
            uint Read = 0;
            uint BufferSize = (uint)Marshal.SizeOf(PhyInfo);
            PhyInfo.IoctlHeader.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            PhyInfo.IoctlHeader.Signature = Encoding.Default.GetBytes("CSMISAS ");
            PhyInfo.IoctlHeader.Timeout = Win32API.CSMI_SAS_TIMEOUT;
            PhyInfo.IoctlHeader.ControlCode = Win32API.CC_CSMI_SAS_GET_PHY_INFO;
            PhyInfo.IoctlHeader.ReturnCode = 0;
            PhyInfo.IoctlHeader.Length = BufferSize - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));

            bool bRet = Win32API.DeviceIoControl(hIoCtrlDevice, Win32API.IOCTL_SCSI_MINIPORT, ref PhyInfo, BufferSize, ref PhyInfo, BufferSize, out Read, System.IntPtr.Zero);
            if (bRet)
            {
                brst = true;
            }
            else
            {
                Win32API.CloseHandle(hIoCtrlDevice);
                return false;
            }
            Win32API.CloseHandle(hIoCtrlDevice);
            return brst;
        }

        /// <summary>
        /// Sends one STP pass-through request prepared by SendAtaCommandCsmi. On return,
        /// bDataBuffer holds the data the drive sent.
        /// </summary>
        private Boolean CsmiIoctl(ref Win32API.CSMI_SAS_STP_PASSTHRU_BUFFER passthruBuf)
        {
            Boolean brst = false;
            IntPtr hIoCtrlDevice = GetIoCtrlHandleCsmi(SCSIPort);
            if (hIoCtrlDevice == new IntPtr(-1))
            {
                return false;
            }
            passthruBuf.IoctlHeader = new Win32API.SRB_IO_CONTROL();
            passthruBuf.Status = new Win32API.CSMI_SAS_STP_PASSTHRU_STATUS();
            uint Read = 0;
            uint BufferSize = (uint)Marshal.SizeOf(passthruBuf);
            passthruBuf.IoctlHeader.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            passthruBuf.IoctlHeader.Signature = Encoding.Default.GetBytes("CSMISAS ");
            passthruBuf.IoctlHeader.Timeout = Win32API.CSMI_SAS_TIMEOUT;
            passthruBuf.IoctlHeader.ControlCode = Win32API.CC_CSMI_SAS_STP_PASSTHRU;
            passthruBuf.IoctlHeader.ReturnCode = 0;
            passthruBuf.IoctlHeader.Length = BufferSize - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));

            bool bRet = Win32API.DeviceIoControl(hIoCtrlDevice, Win32API.IOCTL_SCSI_MINIPORT, ref passthruBuf, BufferSize, ref passthruBuf, BufferSize, out Read, System.IntPtr.Zero);
            if (bRet)
            {
                brst = true;
            }
            else
            {
                Win32API.CloseHandle(hIoCtrlDevice);
                return false;
            }
            Win32API.CloseHandle(hIoCtrlDevice);
            return brst;
        }


        /// <summary>
        /// Builds a host-to-device register FIS for one ATA command and sends it through CSMI STP
        /// pass-through to the drive on the given PHY. Byte 0 0x27 is the FIS type and byte 1 0x80
        /// marks a command. Then come the command, the features, LBA low, mid and high, device
        /// 0xA0, and at 0x0C the sector count from param. The 512 returned bytes go to bIdentify,
        /// bSMART or bTHRESHOLDS by command and feature; other commands store nothing but still
        /// return true.
        /// </summary>
        private Boolean SendAtaCommandCsmi(Win32API.CSMI_SAS_PHY_ENTITY sasPhyEntity, byte main, byte sub, byte param)
        {
            Boolean brst = false;
            Win32API.CSMI_SAS_STP_PASSTHRU_BUFFER passthruBuf = new Win32API.CSMI_SAS_STP_PASSTHRU_BUFFER();
            passthruBuf.Parameters = new Win32API.CSMI_SAS_STP_PASSTHRU();

            passthruBuf.Parameters.bPhyIdentifier = sasPhyEntity.Attached.bPhyIdentifier;
            passthruBuf.Parameters.bPortIdentifier = sasPhyEntity.bPortIdentifier;
            passthruBuf.Parameters.bDestinationSASAddress = sasPhyEntity.Attached.bSASAddress.ToArray();
            passthruBuf.Parameters.bConnectionRate = Win32API.CSMI_SAS_LINK_RATE_NEGOTIATED;

            // 0xEF is SET FEATURES, a non-data command, so it does not get the PIO read flags.
            if (main == 0xEF)
            {
                passthruBuf.Parameters.uFlags = Win32API.CSMI_SAS_STP_UNSPECIFIED;
            }
            else
                passthruBuf.Parameters.uFlags = Win32API.CSMI_SAS_STP_PIO | Win32API.CSMI_SAS_STP_READ;

            passthruBuf.Parameters.uDataLength = 512;
            passthruBuf.Parameters.bCommandFIS = new byte[20];
            passthruBuf.Parameters.bCommandFIS[0x00] = 0x27;
            passthruBuf.Parameters.bCommandFIS[0x01] = 0x80;

            if (main == Win32API.SMART_CMD)
            {
                // For the SMART command, the LBA mid and high bytes carry the fixed values that
                // the SMART command set requires.
                passthruBuf.Parameters.bCommandFIS[0x02] = main;
                passthruBuf.Parameters.bCommandFIS[0x03] = sub;
                passthruBuf.Parameters.bCommandFIS[0x04] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x05] = Win32API.SMART_CYL_LOW;
                passthruBuf.Parameters.bCommandFIS[0x06] = Win32API.SMART_CYL_HI;
                passthruBuf.Parameters.bCommandFIS[0x07] = 0xA0;
                passthruBuf.Parameters.bCommandFIS[0x08] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x09] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x0A] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x0B] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x0C] = param;
                passthruBuf.Parameters.bCommandFIS[0x0D] = 0x00;
            }
            else
            {
                passthruBuf.Parameters.bCommandFIS[0x02] = main;
                passthruBuf.Parameters.bCommandFIS[0x03] = sub;
                passthruBuf.Parameters.bCommandFIS[0x04] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x05] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x06] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x07] = 0xA0;
                passthruBuf.Parameters.bCommandFIS[0x08] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x09] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x0A] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x0B] = 0x00;
                passthruBuf.Parameters.bCommandFIS[0x0C] = param;
                passthruBuf.Parameters.bCommandFIS[0x0D] = 0x00;
            }

            if (CsmiIoctl(ref passthruBuf) == false)
            {
                return false;
            }
            else
            {
                if (main == Win32API.SMART_IDENTIFY)
                {
                    bIdentify = passthruBuf.bDataBuffer.ToArray();
                }
                else if (main == Win32API.SMART_CMD && sub == Win32API.READ_ATTRIBUTES)
                {
                    bSMART = passthruBuf.bDataBuffer.ToArray();
                }
                else if (main == Win32API.SMART_CMD && sub == Win32API.READ_THRESHOLDS)
                {
                    bTHRESHOLDS = passthruBuf.bDataBuffer.ToArray();
                }
            }
            return true;
        }

        private Boolean DoIdentifyDeviceCsmi(Win32API.CSMI_SAS_PHY_ENTITY sasPhyEntity)
        {
            return SendAtaCommandCsmi(sasPhyEntity, Win32API.SMART_IDENTIFY, 0, 0);
        }

        private Boolean GetSmartAttributeCsmi(Win32API.CSMI_SAS_PHY_ENTITY sasPhyEntity)
        {
            return SendAtaCommandCsmi(sasPhyEntity, Win32API.SMART_CMD, Win32API.READ_ATTRIBUTES, 0);
        }

        private Boolean GetSmartThresholdCsmi(Win32API.CSMI_SAS_PHY_ENTITY sasPhyEntity)
        {
            return SendAtaCommandCsmi(sasPhyEntity, Win32API.SMART_CMD, Win32API.READ_THRESHOLDS, 0);
        }


        /// <summary>
        /// Sends NVMe admin commands through the port driver's private pass-through: an
        /// SRB_IO_CONTROL header with its own signature and control code, followed by a payload
        /// with the path id of the target drive. The same structure is sent twice, first as
        /// identify namespace and then as identify controller. Both must succeed, and only the
        /// second answer is kept. The handle comes from SCSIPort.
        /// </summary>
        private Boolean DoIdentifyDeviceNVMeIntelRst(byte pathId)
        {
            IntPtr drive = GetIoCtrlHandleCsmi(SCSIPort);
            Win32API.INTEL_NVME_PASS_THROUGH passThrough = new Win32API.INTEL_NVME_PASS_THROUGH();

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(0xF000, 0x0A02, Win32API.METHOD_BUFFERED, 0);

            passThrough.SRB.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            passThrough.SRB.Signature = Encoding.Default.GetBytes("IntelNvm");
            passThrough.SRB.Timeout = 10;
            passThrough.SRB.ControlCode = dwControlCode;
            // Length counts everything after the SRB header, as in the CSMI requests.
            passThrough.SRB.Length = (uint)Marshal.SizeOf(typeof(Win32API.INTEL_NVME_PASS_THROUGH)) - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));

            passThrough.Payload.Version = 0x1;
            passThrough.Payload.PathId = pathId;

            //
            // Admin Command, identify namespace (CDW10.CNS = 00)
            // 
            passThrough.Payload.Cmd.CDW0 = 0x6;
            passThrough.Payload.Cmd.NSID = 1;
            passThrough.Payload.Cmd.CDW10 = 0;

            passThrough.Payload.ParamBufLen = Marshal.SizeOf(typeof(Win32API.INTEL_NVME_PAYLOAD)) + Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            passThrough.Payload.ReturnBufferLen = 4096;
            passThrough.Payload.CplEntry = new int[4];
            passThrough.Payload.CplEntry[0] = 0;
            passThrough.Payload.__rsvd2 = new byte[40];
            if (Win32API.DeviceIoControl(drive, Win32API.IOCTL_SCSI_MINIPORT, ref passThrough, (uint)Marshal.SizeOf(passThrough), ref passThrough, (uint)Marshal.SizeOf(passThrough), out Read, System.IntPtr.Zero) == false)
            {
                Win32API.CloseHandle(drive);
                return false;
            }

            //
            // Issue identify, controller (CDW10.CNS = 01)
            //
            passThrough.Payload.Cmd.NSID = 0;
            passThrough.Payload.Cmd.CDW10 = 0x01;

            if (Win32API.DeviceIoControl(drive, Win32API.IOCTL_SCSI_MINIPORT, ref passThrough, (uint)Marshal.SizeOf(passThrough), ref passThrough, (uint)Marshal.SizeOf(passThrough), out Read, System.IntPtr.Zero) == false)
            {
                Win32API.CloseHandle(drive);
                return false;
            }

            bNVMeIdentify = passThrough.DataBuffer;
            Win32API.CloseHandle(drive);
            return true;
        }


        /// <summary>
        /// Reads the SMART / health log through the same private pass-through. CDW10 0x7F0002 puts
        /// log id 2 in the low byte and 0x7F in bits 16-31 as the zero-based dword count, so 0x7F +
        /// 1 = 128 dwords = 512 bytes are requested. NSID all ones asks for the controller-wide
        /// log. The first 512 bytes go into bNVMeSMART, which Refresh allocates beforehand.
        /// </summary>
        private Boolean GetSmartAttributeNVMeIntelRst(byte pathId)
        {
            IntPtr drive = GetIoCtrlHandleCsmi(SCSIPort);
            Win32API.INTEL_NVME_PASS_THROUGH passThrough = new Win32API.INTEL_NVME_PASS_THROUGH();

            uint Read = 0;
            uint dwControlCode = Win32API.CTL_CODE(0xF000, 0x0A02, Win32API.METHOD_BUFFERED, 0);

            passThrough.SRB.HeaderLength = (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            passThrough.SRB.Signature = Encoding.Default.GetBytes("IntelNvm");
            passThrough.SRB.Timeout = 10;
            passThrough.SRB.ControlCode = dwControlCode;
            passThrough.SRB.Length = (uint)Marshal.SizeOf(typeof(Win32API.INTEL_NVME_PASS_THROUGH)) - (uint)Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));

            passThrough.Payload.Version = 0x1;
            passThrough.Payload.PathId = pathId;

            //
            // Admin Command, get log page (SMART / health information)
            // 
            passThrough.Payload.Cmd.CDW0 = 0x2;
            passThrough.Payload.Cmd.NSID = 0xFFFFFFFF;
            passThrough.Payload.Cmd.CDW10 = 0x7F0002;

            passThrough.Payload.ParamBufLen = Marshal.SizeOf(typeof(Win32API.INTEL_NVME_PAYLOAD)) + Marshal.SizeOf(typeof(Win32API.SRB_IO_CONTROL));
            passThrough.Payload.ReturnBufferLen = 4096;
            passThrough.Payload.CplEntry = new int[4];
            passThrough.Payload.CplEntry[0] = 0;
            passThrough.Payload.__rsvd2 = new byte[40];

            if (Win32API.DeviceIoControl(drive, Win32API.IOCTL_SCSI_MINIPORT, ref passThrough, (uint)Marshal.SizeOf(passThrough), ref passThrough, (uint)Marshal.SizeOf(passThrough), out Read, System.IntPtr.Zero) == false)
            {
                Win32API.CloseHandle(drive);
                return false;
            }

            for (int i = 0; i < 512; i++)
            {
                bNVMeSMART[i] = passThrough.DataBuffer[i];
            }

            Win32API.CloseHandle(drive);
            return true;
        }

    }
}
