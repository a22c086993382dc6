using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Melnotro.Tests
{
    /// <summary>
    /// Writes vault folders by hand: vault.xml, revision archives and part catalogs. The source vault
    /// holds a component CMP1 (revision CMP1R1) linked to a symbol SYM1 (SYM1R1) and a footprint FP1
    /// (FP1R2, the effective one of FP1R1..FP1R3); an output job OUT1 (OUTR1), a simulation model
    /// SIM1 (SIMR1) and a part choice list PCL1 (PCLR1) in folder F3.
    /// The target has acquired SYM1 with SYM1R1 and FP1 with FP1R1. No source ID is part of another:
    /// the OutJob and SimModel replacers replace text.
    /// </summary>
    public static class Vaults
    {
        public const string Component = "CB3C11C4-E317-11DF-B822-12313F0024A2";
        public const string Symbol = "CB22DA24-E317-11DF-B822-12313F0024A2";
        public const string Footprint = "CB09A478-E317-11DF-B822-12313F0024A2";
        // The content types of the OutJob, SimModel, PCL and SchDoc filters (their SupportedContentTypes).
        public const string OutJob = "DBFEA7B9-79E6-49F3-9107-9C259A6B26DE";
        public const string SimModel = "CB8A2ED6-E317-11DF-B822-12313F0024A2";
        public const string Pcl = "4CA36109-6D59-4C66-8F48-F874769D26CE";
        public const string SubCircuit = "CB55DA5A-E317-11DF-B822-12313F0024A2";
        // Fresh per run: the file cache is kept per source vault GUID.
        public static readonly string SourceGuid = Guid.NewGuid().ToString().ToUpper();
        public static readonly string TargetGuid = Guid.NewGuid().ToString().ToUpper();

        private const string Common =
            "<ContentType GUID='" + Component + "' HRID='Component'/><ContentType GUID='" + Symbol + "' HRID='Symbol'/><ContentType GUID='" + Footprint + "' HRID='Footprint'/>"
            + "<ContentType GUID='" + OutJob + "' HRID='OutputJob'/><ContentType GUID='" + SimModel + "' HRID='SimModel'/><ContentType GUID='" + Pcl + "' HRID='PCL'/>"
            + "<ContentType GUID='" + SubCircuit + "' HRID='SubCircuit'/>"
            + "<LifeCycleDefinition GUID='L1' HRID='Basic'/><RevisionNamingScheme GUID='N1' HRID='Numeric' InitialRevisionId='1'/>";

        private const string Item = "' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>";

        public const string SourceRows =
            "<Folder GUID='F1' HRID='Components'/><Folder GUID='F2' HRID='Models' ParentFolderGUID='F1'/><Folder GUID='F3' HRID='Outputs'/>"
            + "<Item GUID='CMP1' HRID='CMP-001' ContentTypeGUID='" + Component + "' FolderGUID='F1" + Item
            + "<Item GUID='SYM1' HRID='SYM-001' ContentTypeGUID='" + Symbol + "' FolderGUID='F2" + Item
            + "<Item GUID='FP1' HRID='PCC-001' ContentTypeGUID='" + Footprint + "' FolderGUID='F2" + Item
            + "<Item GUID='OUT1' HRID='OUT-001' ContentTypeGUID='" + OutJob + "' FolderGUID='F3" + Item
            + "<Item GUID='SIM1' HRID='SIM-001' ContentTypeGUID='" + SimModel + "' FolderGUID='F3" + Item
            + "<Item GUID='PCL1' HRID='PCL-001' ContentTypeGUID='" + Pcl + "' FolderGUID='F3" + Item
            + "<Revision GUID='CMP1R1' HRID='CMP-001-3' ItemGUID='CMP1' RevisionId='3'/><Revision GUID='SYM1R1' HRID='SYM-001-2' ItemGUID='SYM1' RevisionId='2'/>"
            + "<Revision GUID='FP1R1' HRID='PCC-001-1' ItemGUID='FP1' RevisionId='1'/><Revision GUID='FP1R2' HRID='PCC-001-2' ItemGUID='FP1' RevisionId='2'/>"
            + "<Revision GUID='FP1R3' HRID='PCC-001-3' ItemGUID='FP1' RevisionId='3' Released='false'/>"
            + "<Revision GUID='OUTR1' HRID='OUT-001-1' ItemGUID='OUT1' RevisionId='1'/><Revision GUID='SIMR1' HRID='SIM-001-1' ItemGUID='SIM1' RevisionId='1'/>"
            + "<Revision GUID='PCLR1' HRID='PCL-001-1' ItemGUID='PCL1' RevisionId='1'/>"
            + "<ItemLink GUID='IL1' ParentItemGUID='CMP1' ChildItemGUID='FP1'/>"
            + "<RevisionLink GUID='RL1' ParentItemRevisionGUID='CMP1R1' ChildItemRevisionGUID='SYM1R1'/><RevisionLink GUID='RL2' ParentItemRevisionGUID='CMP1R1' ChildItemRevisionGUID='FP1R2'/>"
            + "<Parameter OwnerGUID='CMP1R1' HRID='Value' Value='10k'/>";

        public const string TargetRows =
            "<Item GUID='T-SYM1' HRID='SYM-001' ContentTypeGUID='" + Symbol + "' FolderGUID='TF" + Item
            + "<Item GUID='T-FP1' HRID='PCC-001' ContentTypeGUID='" + Footprint + "' FolderGUID='TF" + Item
            + "<Revision GUID='T-SYM1R1' ItemGUID='T-SYM1' RevisionId='1'/><Revision GUID='T-FP1R1' ItemGUID='T-FP1' RevisionId='7'/>"
            + "<AcquisitionPointer GUID='T-SYM1' ObjectType='0' SourceVault='{source}' SourceGUID='SYM1'/><AcquisitionPointer GUID='T-SYM1R1' ObjectType='1' SourceVault='{source}' SourceGUID='SYM1R1'/>"
            + "<AcquisitionPointer GUID='T-FP1' ObjectType='0' SourceVault='{source}' SourceGUID='FP1'/><AcquisitionPointer GUID='T-FP1R1' ObjectType='1' SourceVault='{source}' SourceGUID='FP1R1'/>";

        /// <summary>The archives of the non-component revisions: revision, file, content ({source}: the source vault GUID), written in Latin-1.</summary>
        public static readonly string[][] Archives =
        {
            new[] { "SYM1R1", "SYM1R1.txt", "SYM1R1" },
            new[] { "FP1R2", "FP1R2.txt", "FP1R2" },
            new[] { "OUTR1", "Release.OutJob", "[OutputGroup1]\r\nVaultGUID={source}\r\nItemGUID=SIM1\r\nRevisionGUID=SIMR1\r\n" },
            new[] { "SIMR1", "Diode.SimModel", ".MODEL D1 D\r\n* 25\u00B0C Vault={source} Item=SIM1 Revision=SIMR1\r\n" },
            new[] { "PCLR1", "Parts.pcl", "VaultGUID={source}\nItemGUID=PCL1\nRevisionGUID=PCLR1\nPartGUID=S-M1\nPartGUID=S-M2\n" },
        };

        private const string SourceCatalog = "<PartCatalog>"
            + "<MItem GUID='S-M1' Organization='Acme' SKU='R100' Category='Resistor'><SItem GUID='S-S1' Supplier='Digi' Organization='Digi' SKU='R100-ND' Category='Resistor'>"
            + "<PriceBreak Quantity='1' Price='0.1'/><PriceBreak Quantity='100' Price='0.05'/></SItem></MItem>"
            + "<MItem GUID='S-M2' Organization='Acme' SKU='L22' Category='Inductor'><SItem GUID='S-S2' Supplier='Digi' Organization='Digi' SKU='L22-ND' Category='Inductor'>"
            + "<PriceBreak Quantity='1' Price='0.2'/></SItem></MItem></PartCatalog>";

        private const string TargetCatalog = "<PartCatalog><MItem GUID='T-M1' Organization='Acme' SKU='R100' Category='Resistor'/></PartCatalog>";

        /// <summary>Writes folder/vault.xml with the common content types, life cycle and naming scheme plus rows.</summary>
        public static string Write(string folder, string guid, string rows, string catalog = "")
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "vault.xml"),
                "<Vault GUID='" + guid + "' HRID='" + Path.GetFileName(folder) + "' PartCatalogUrl='" + catalog + "'>" + Common + rows + "</Vault>");
            return folder;
        }

        /// <summary>
        /// The source vault root/Source (with its archives and part catalog root/SourceCatalog) and
        /// the target root/Target (part catalog root/TargetCatalog) that acquired from it.
        /// </summary>
        public static void WriteBoth(string root, string sourceGuid)
        {
            string source = Write(Path.Combine(root, "Source"), sourceGuid, SourceRows, Path.Combine(root, "SourceCatalog"));
            Write(Path.Combine(root, "Target"), TargetGuid, TargetRows.Replace("{source}", sourceGuid), Path.Combine(root, "TargetCatalog"));
            foreach (string[] archive in Archives)
            {
                File.Delete(Path.Combine(source, archive[0] + ".zip"));
                using (ZipArchive zip = ZipFile.Open(Path.Combine(source, archive[0] + ".zip"), ZipArchiveMode.Create))
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(archive[1]).Open(), Encoding.GetEncoding("iso-8859-1")))
                    w.Write(archive[2].Replace("{source}", sourceGuid));
            }
            foreach (string catalog in new[] { "SourceCatalog", "TargetCatalog" })
            {
                Directory.CreateDirectory(Path.Combine(root, catalog));
                File.WriteAllText(Path.Combine(root, catalog, "Catalog.xml"), catalog == "SourceCatalog" ? SourceCatalog : TargetCatalog);
            }
        }

        /// <summary>Points the server's VaultServiceURL (the target vault) at root/Target.</summary>
        public static void SetTargetVault(string hostPath, string root)
        {
            string ini = Path.Combine(hostPath, "LocalVault.ini");
            File.WriteAllText(ini, Regex.Replace(File.ReadAllText(ini), "(?m)^VaultServiceURL=.*$", "VaultServiceURL=" + Path.Combine(root, "Target")));
        }

        /// <summary>A vault's rows other than folders, and its archives.</summary>
        public static string[] Objects(string folder)
        {
            return XElement.Load(Path.Combine(folder, "vault.xml")).Elements().Where(e => e.Name != "Folder").Select(e => e.ToString()).OrderBy(e => e)
                .Concat(Directory.GetFiles(folder, "*.zip").Select(Path.GetFileName).OrderBy(f => f)).ToArray();
        }
    }
}
