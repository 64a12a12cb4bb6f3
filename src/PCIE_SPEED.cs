/*
 * Finds the present device of the class in GUID_DEVCLASS_SCSIADAPTER whose device instance ID
 * equals a given string and reads four SetupAPI device properties from it into OSLevelResult. The
 * constructor does all of the work in one pass. It enumerates the device set, matches IDs, fills
 * the maximum and current spec version and link width, and then destroys the set. GetTransMod only
 * formats what the constructor stored, so it is meaningful only after construction.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

class PCIE_SPEED
{
    const int DIGCF_PRESENT = 0x00000002;

    /// <summary>
    /// This is a static field rather than a const because SetupDiGetClassDevs takes the GUID by
    /// ref, which needs a variable.
    /// </summary>
    public static Guid GUID_DEVCLASS_SCSIADAPTER = new Guid(0x4d36e97b, 0xe325, 0x11ce, 0xbf,
    0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);

    /// <summary>
    /// Pairs a property-set GUID with a property id and is passed by ref to
    /// SetupDiGetDevicePropertyW to name one device property.
    /// </summary>
    private struct DEVPROPKEY
    {
        public DEVPROPKEY(Guid guid, uint pid)
        {
            _guid = guid;
            _pid = pid;
        }

        public Guid _guid;
        public uint _pid;
    }


    /// <summary>
    /// Sequential layout keeps the field order of the native struct, and cbSize must hold the
    /// marshalled size before each enumeration call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        public Int32 cbSize;
        public Guid ClassGuid;
        /// <summary>
        /// Device instance handle that CM_Get_Device_ID turns into the instance ID string compared
        /// with ControllerID.
        /// </summary>
        public Int32 DevInst;
        public IntPtr Reserved;
    }
    [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, Int32 Enumerator, IntPtr hwndParent, Int32 Flags);
    [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr SetupDiGetClassDevs(Int32 ClassGuid, string Enumerator, IntPtr hwndParent,
    Int32 Flags);
    [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, Int32 MemberIndex,
    ref SP_DEVINFO_DATA DeviceInfoData);
    [DllImport("setupapi.dll")]
    public static extern Int32 CM_Get_Parent(out IntPtr pdnDevInst, Int32 dnDevInst, Int32 ulFlags);
    [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
    public static extern bool CM_Get_Device_ID(Int32 dnDevInst, IntPtr Buffer, Int32 BufferLen, Int32 ulFlags);
    /// <summary>
    /// Writes the value into the caller's buffer and returns false when the property can't be read.
    /// </summary>
    [DllImport("setupapi.dll", SetLastError = true)]
    static extern bool SetupDiGetDevicePropertyW(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData,
        ref DEVPROPKEY propertyKey, out ulong propertyType, IntPtr propertyBuffer,
        int propertyBufferSize, out int requiredSize, uint flags);
    [DllImport("setupapi.dll", SetLastError = true)]
    static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

    /// <summary>
    /// Each field holds only the first byte of its property value, and 0 means the value was
    /// missing or never read.
    /// </summary>
    public struct OSSlotSpeed
    {
        public Byte SpecVersion;
        public Byte LinkWidth;
    }
    public struct OSSlotMaxCurrSpeed
    {
        public OSSlotSpeed Maximum;
        public OSSlotSpeed Current;
    }
    /// <summary>
    /// Left all zero when no enumerated device matches ControllerID.
    /// </summary>
    public OSSlotMaxCurrSpeed OSLevelResult;


    /// <summary>
    /// Returns "current | maximum", where a zero width or version in either half gives "----". For
    /// example, current 3/x4 and maximum 4/x4 give "PCIe 3.0 x4 | PCIe 4.0 x4".
    /// </summary>
    public string GetTransMod()
    {
        string ret = "Error";
        if ((OSLevelResult.Current.LinkWidth == 0) | (OSLevelResult.Current.SpecVersion == 0))
            ret = "----";
        else
            ret = "PCIe " + OSLevelResult.Current.SpecVersion.ToString() + ".0 x" + OSLevelResult.Current.LinkWidth.ToString();
        if ((OSLevelResult.Maximum.LinkWidth == 0) | (OSLevelResult.Maximum.SpecVersion == 0))
            ret = ret + " | ----";
        else
            ret = ret + " | PCIe " + OSLevelResult.Maximum.SpecVersion.ToString() + ".0 x" + OSLevelResult.Maximum.LinkWidth.ToString();
        return ret;
    }

    public PCIE_SPEED(string ControllerID)
    {
        // Declarations
        int DeviceIndex = 0;

        // OS
        OSLevelResult = new OSSlotMaxCurrSpeed();

        // DIGCF_PRESENT limits the set to devices currently present.
        IntPtr DeviceInfoSetHandle = SetupDiGetClassDevs(ref GUID_DEVCLASS_SCSIADAPTER, 0, IntPtr.Zero, DIGCF_PRESENT);
        
        bool DeviceExists = false;
        // The body runs at least once, and the loop stops after the first index for which
        // SetupDiEnumDeviceInfo returns false.
        do
        {
            SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
            // A fresh struct with cbSize set is built for every index before it is handed to
            // SetupDiEnumDeviceInfo.
            DeviceInfoData.cbSize = Marshal.SizeOf(DeviceInfoData);
            DeviceExists = SetupDiEnumDeviceInfo(DeviceInfoSetHandle, DeviceIndex, ref DeviceInfoData);

            bool choice = false;
            
                // The 2048-byte buffer is read up to its terminator by PtrToStringAuto and freed
                // at once, so nothing leaks per iteration.
                IntPtr Buffer = Marshal.AllocHGlobal(2048);
                CM_Get_Device_ID(DeviceInfoData.DevInst, Buffer, 2048, 0);
                String DeviceID = Marshal.PtrToStringAuto(Buffer);
                Marshal.FreeHGlobal(Buffer);
                // The string == comparison is ordinal and case-sensitive, so the ID must match
                // exactly.
                choice = (ControllerID == DeviceID);


            // Properties are read only for an enumerated device whose ID matched, and a later
            // match would overwrite an earlier one.
            if (DeviceExists && choice)
            {
                ulong propertyType;
                IntPtr propertyBuffer = Marshal.AllocHGlobal(1024);
                int requiredSize;

                // Property ids 12 and 11 fill the maximum width and generation, and 10 and 9 the
                // current ones. A property the device lacks reads 0, not what the buffer held
                // before.
                DEVPROPKEY pcieDeviceSpecialproperties_LinkWidthMax = new DEVPROPKEY();
                pcieDeviceSpecialproperties_LinkWidthMax._guid = new Guid("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");
                pcieDeviceSpecialproperties_LinkWidthMax._pid = 12;
                if (!SetupDiGetDevicePropertyW(DeviceInfoSetHandle, ref DeviceInfoData,
                    ref pcieDeviceSpecialproperties_LinkWidthMax, out propertyType, propertyBuffer, 1024, out requiredSize, 0))
                    Marshal.WriteByte(propertyBuffer, 0);
                // The whole buffer is copied on each read, but only element 0 is stored.
                byte[] theBytes = new byte[1024];
                Marshal.Copy(propertyBuffer, theBytes, 0, 1024);
                OSLevelResult.Maximum.LinkWidth = theBytes[0];

                DEVPROPKEY pcieDeviceSpecialproperties_SpecVersionMax = new DEVPROPKEY();
                pcieDeviceSpecialproperties_SpecVersionMax._guid = new Guid("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");
                pcieDeviceSpecialproperties_SpecVersionMax._pid = 11;
                if (!SetupDiGetDevicePropertyW(DeviceInfoSetHandle, ref DeviceInfoData,
                    ref pcieDeviceSpecialproperties_SpecVersionMax, out propertyType, propertyBuffer, 1024, out requiredSize, 0))
                    Marshal.WriteByte(propertyBuffer, 0);
                Marshal.Copy(propertyBuffer, theBytes, 0, 1024);
                OSLevelResult.Maximum.SpecVersion = theBytes[0];

                DEVPROPKEY pcieDeviceSpecialproperties_LinkWidth = new DEVPROPKEY();
                pcieDeviceSpecialproperties_LinkWidth._guid = new Guid("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");
                pcieDeviceSpecialproperties_LinkWidth._pid = 10;
                if (!SetupDiGetDevicePropertyW(DeviceInfoSetHandle, ref DeviceInfoData,
                    ref pcieDeviceSpecialproperties_LinkWidth, out propertyType, propertyBuffer, 1024, out requiredSize, 0))
                    Marshal.WriteByte(propertyBuffer, 0);
                Marshal.Copy(propertyBuffer, theBytes, 0, 1024);
                OSLevelResult.Current.LinkWidth = theBytes[0];

                DEVPROPKEY pcieDeviceSpecialproperties_SpecVersion = new DEVPROPKEY();
                pcieDeviceSpecialproperties_SpecVersion._guid = new Guid("3ab22e31-8264-4b4e-9af5-a8d2d8e33e62");
                pcieDeviceSpecialproperties_SpecVersion._pid = 9;
                if (!SetupDiGetDevicePropertyW(DeviceInfoSetHandle, ref DeviceInfoData,
                    ref pcieDeviceSpecialproperties_SpecVersion, out propertyType, propertyBuffer, 1024, out requiredSize, 0))
                    Marshal.WriteByte(propertyBuffer, 0);
                Marshal.Copy(propertyBuffer, theBytes, 0, 1024);
                OSLevelResult.Current.SpecVersion = theBytes[0];
                Marshal.FreeHGlobal(propertyBuffer);
            }

            DeviceIndex += 1;
        } while (DeviceExists == true);
        SetupDiDestroyDeviceInfoList(DeviceInfoSetHandle);

    }
};
