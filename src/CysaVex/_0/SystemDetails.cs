using System;
using System.Management;

namespace CysaVex._0
{
    /// <summary>
    /// The system facts System Details shows, read from WMI once when it is created.
    /// </summary>
    class SystemDetails
    {
        public string strMotherboard = "";
        public string strBIOS = "";
        public string strProcessor = "";
        public string strOS = "";
        public string strPhysicalMomory = "";
        public string strSATADriver = "";

        public SystemDetails()
        {
            foreach (ManagementObject mo in Instances("Win32_BaseBoard"))
                strMotherboard = mo["Manufacturer"] + " " + mo["Product"];
            foreach (ManagementObject mo in Instances("Win32_BIOS"))
                strBIOS = mo["Manufacturer"] + " " + mo["SMBIOSBIOSVersion"];
            foreach (ManagementObject mo in Instances("Win32_Processor"))
                strProcessor = mo["Name"].ToString();
            foreach (ManagementObject mo in Instances("Win32_OperatingSystem"))
                strOS = mo["Caption"].ToString();
            foreach (ManagementObject mo in Instances("Win32_ComputerSystem"))
                strPhysicalMomory = (Convert.ToDouble(mo["TotalPhysicalMemory"]) / 1024 / 1024 / 1024).ToString("F") + " GB";
            foreach (ManagementObject mo in Instances("Win32_IDEController"))
                strSATADriver = mo["Name"].ToString();
        }

        static ManagementObjectCollection Instances(string strClass)
        {
            using (ManagementClass theClass = new ManagementClass(strClass))
            {
                return theClass.GetInstances();
            }
        }
    }
}
