// Stand-in for WMI (System.Management), which Windows serves and these machines lack. It holds only
// the members the program calls and answers from the machine description, the INI file named by
// FLASHMONITOR_MACHINE (stubs/machine.ini describes it), read anew at every query.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            Dictionary<string, Dictionary<string, string>> ini = MachineDescription.Read();
            List<ManagementObject> found = new List<ManagementObject>();
            if (className.Equals("Win32_DiskDrive", StringComparison.OrdinalIgnoreCase))
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> s in ini)
                {
                    if (s.Key.StartsWith("PHYSICALDRIVE", StringComparison.OrdinalIgnoreCase))
                    {
                        ManagementObject drive = new ManagementObject(ini, s.Value);
                        drive.Properties["DeviceID"] = "\\\\.\\" + s.Key;
                        found.Add(drive);
                    }
                }
            }
            else if (ini.ContainsKey(className))
            {
                found.Add(new ManagementObject(ini, ini[className]));
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, Dictionary<string, string>> ini;
        readonly Dictionary<string, string> section;
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(Dictionary<string, Dictionary<string, string>> ini, Dictionary<string, string> section)
        {
            this.ini = ini;
            this.section = section;
            foreach (KeyValuePair<string, string> kv in section)
            {
                Properties[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// A property by name, matched case-insensitively as WMI does; null where the instance has none.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return Properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        /// <summary>
        /// Walks the associations the program uses: a drive to its PnP device, that device to its
        /// storage controller, a drive to its partitions and a partition to its logical disk.
        /// </summary>
        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            List<ManagementObject> found = new List<ManagementObject>();
            string key = relatedClass.ToLowerInvariant();
            if (key == "win32_pnpentity" && section.ContainsKey("PNPDeviceID"))
            {
                ManagementObject device = new ManagementObject(ini, section);
                device.Properties.Clear();
                device.Properties["DeviceID"] = section["PNPDeviceID"];
                found.Add(device);
            }
            else if (key == "win32_scsicontroller" && section.ContainsKey("Controller") && ini.ContainsKey(section["Controller"]))
            {
                found.Add(new ManagementObject(ini, ini[section["Controller"]]));
            }
            else if (key == "win32_diskpartition" && section.ContainsKey("Partitions"))
            {
                foreach (string name in section["Partitions"].Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Dictionary<string, string> partition = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    partition["LogicalDisk"] = name;
                    found.Add(new ManagementObject(ini, partition));
                }
            }
            else if (key == "win32_logicaldisk" && section.ContainsKey("LogicalDisk"))
            {
                ManagementObject disk = new ManagementObject(ini, section);
                disk.Properties["Name"] = section["LogicalDisk"];
                found.Add(disk);
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public List<ManagementObject>.Enumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    static class MachineDescription
    {
        /// <summary>
        /// Sections in file order, keys case-insensitive; ';' starts a comment line.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string>> Read()
        {
            Dictionary<string, Dictionary<string, string>> ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            string path = Environment.GetEnvironmentVariable("FLASHMONITOR_MACHINE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return ini;
            }
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    ini[line.Substring(1, line.Length - 2)] = section;
                }
                else if (section != null && line.IndexOf('=') > 0 && !line.StartsWith(";"))
                {
                    int split = line.IndexOf('=');
                    section[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            return ini;
        }
    }
}
