using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CysaVex._0
{
    /// <summary>
    /// The rules that tell a Pelvanex drive apart and read its SMART data, loaded from the rules
    /// file that ships beside the executable.
    /// </summary>
    public class Pelvanex
    {
        /// <summary>
        /// Model prefixes of Pelvanex drives.
        /// </summary>
        public List<string> Model = new List<string>();
        public List<PECycle> PECycles = new List<PECycle>();
        public List<Controller> Controllers = new List<Controller>();

        public static Pelvanex Load(string strPath)
        {
            using (FileStream fs = File.OpenRead(strPath))
            {
                return (Pelvanex)new XmlSerializer(typeof(Pelvanex)).Deserialize(fs);
            }
        }
    }

    /// <summary>
    /// Rated P/E cycles for the NAND type whose letter starts the model's third word.
    /// </summary>
    public class PECycle
    {
        public string Type = "";
        public string Value = "";
    }

    /// <summary>
    /// One controller: Name as GetController reports it, FW a firmware prefix that names it, Value
    /// a prefix of the reported name, and the ids of the attributes behind the health figures.
    /// </summary>
    public class Controller
    {
        public string Name = "";
        public string FW = "";
        public string Value = "";
        public string Hours = "";
        public string Counts = "";
        public string Erase = "";
        public List<SMARTInfo> SMARTS;
    }

    /// <summary>
    /// One attribute: ID as two upper-case hex digits (a byte offset label for NVMe), its Length in
    /// bytes and StartBit, the offset inside the attribute entry or the NVMe health log.
    /// </summary>
    public class SMARTInfo
    {
        public string ID = "";
        public string Name = "";
        public int Length;
        public int StartBit;
    }
}
