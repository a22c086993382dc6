// Stand-in for the PclFile class of the maker's Vault SDK, which cannot be had: reads and writes
// a .pcl file (a component's part choice list) in a plain text format of Key=Value lines:
// VaultGUID, ItemGUID, RevisionGUID, then one PartGUID line per part (see the README).
using System.Collections.Generic;
using System.IO;

namespace Melnotro.Sdk.DxpAppServer
{
    public class PclFile
    {
        public string VaultGuid { get; set; }
        public string ItemGuid { get; set; }
        public string RevisionGuid { get; set; }
        public List<string> PartGuidList { get; private set; }

        public PclFile(string path)
        {
            PartGuidList = new List<string>();
            foreach (var line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i < 0) continue;
                string value = line.Substring(i + 1).Trim();
                switch (line.Substring(0, i).Trim())
                {
                    case "VaultGUID": VaultGuid = value; break;
                    case "ItemGUID": ItemGuid = value; break;
                    case "RevisionGUID": RevisionGuid = value; break;
                    case "PartGUID": PartGuidList.Add(value); break;
                }
            }
        }

        public void SaveToFile(string path)
        {
            var lines = new List<string> { "VaultGUID=" + VaultGuid, "ItemGUID=" + ItemGuid, "RevisionGUID=" + RevisionGuid };
            foreach (var part in PartGuidList)
            {
                lines.Add("PartGUID=" + part);
            }
            File.WriteAllLines(path, lines);
        }
    }
}
