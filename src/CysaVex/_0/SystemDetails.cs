using System;
using System.Linq;
using System.Management;

namespace CysaVex._0
{
    /// <summary>
    /// The system facts System Details shows, read from WMI once when it is created.
    /// </summary>
    class SystemDetails
    {
        public string strMotherboard;
        public string strBIOS;
        public string strProcessor;
        public string strOS;
        public string strPhysicalMemory;
        public string strSATADriver;

        public SystemDetails()
        {
            strMotherboard = Read("Win32_BaseBoard", "Manufacturer", "Product");
            strBIOS = Read("Win32_BIOS", "Manufacturer", "SMBIOSBIOSVersion");
            strProcessor = Read("Win32_Processor", "Name");
            strOS = Read("Win32_OperatingSystem", "Caption");
            strPhysicalMemory = (Convert.ToDouble(Read("Win32_ComputerSystem", "TotalPhysicalMemory")) / 1024 / 1024 / 1024).ToString("F") + " GB";
            strSATADriver = Read("Win32_IDEController", "Name");
        }

        /// <summary>
        /// The properties of the class's instance joined by spaces; the last instance read wins.
        /// </summary>
        static string Read(string strClass, params string[] strProperties)
        {
            string strValue = "";
            using (ManagementClass theClass = new ManagementClass(strClass))
            {
                foreach (ManagementObject theInstance in theClass.GetInstances())
                {
                    strValue = string.Join(" ", strProperties.Select(p => Convert.ToString(theInstance[p])));
                }
            }
            return strValue;
        }
    }
}
