using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Melnotro.Tests
{
    /// <summary>
    /// Writes vault folders by hand: vault.xml and revision archives. The source vault holds a
    /// component C1 (revision C1R1) linked to a symbol SYM1 (SYM1R1) and a footprint FP1 (FP1R2, the
    /// effective one of FP1R1..FP1R3); the target has acquired SYM1 with SYM1R1 and FP1 with FP1R1.
    /// </summary>
    public static class Vaults
    {
        public const string Component = "CB3C11C4-E317-11DF-B822-12313F0024A2";
        public const string Symbol = "CB22DA24-E317-11DF-B822-12313F0024A2";
        public const string Footprint = "CB09A478-E317-11DF-B822-12313F0024A2";
        // Fresh per run: the file cache is kept per source vault GUID.
        public static readonly string SourceGuid = Guid.NewGuid().ToString().ToUpper();
        public static readonly string TargetGuid = Guid.NewGuid().ToString().ToUpper();

        private const string Common =
            "<ContentType GUID='" + Component + "' HRID='Component'/><ContentType GUID='" + Symbol + "' HRID='Symbol'/><ContentType GUID='" + Footprint + "' HRID='Footprint'/>"
            + "<LifeCycleDefinition GUID='L1' HRID='Basic'/><RevisionNamingScheme GUID='N1' HRID='Numeric' InitialRevisionId='1'/>";

        public const string SourceRows =
            "<Folder GUID='F1' HRID='Components'/><Folder GUID='F2' HRID='Models' ParentFolderGUID='F1'/>"
            + "<Item GUID='C1' HRID='CMP-001' ContentTypeGUID='" + Component + "' FolderGUID='F1' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>"
            + "<Item GUID='SYM1' HRID='SYM-001' ContentTypeGUID='" + Symbol + "' FolderGUID='F2' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>"
            + "<Item GUID='FP1' HRID='PCC-001' ContentTypeGUID='" + Footprint + "' FolderGUID='F2' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>"
            + "<Revision GUID='C1R1' HRID='CMP-001-3' ItemGUID='C1' RevisionId='3'/><Revision GUID='SYM1R1' HRID='SYM-001-2' ItemGUID='SYM1' RevisionId='2'/>"
            + "<Revision GUID='FP1R1' HRID='PCC-001-1' ItemGUID='FP1' RevisionId='1'/><Revision GUID='FP1R2' HRID='PCC-001-2' ItemGUID='FP1' RevisionId='2'/>"
            + "<Revision GUID='FP1R3' HRID='PCC-001-3' ItemGUID='FP1' RevisionId='3' Released='false'/>"
            + "<ItemLink GUID='IL1' ParentItemGUID='C1' ChildItemGUID='FP1'/>"
            + "<RevisionLink GUID='RL1' ParentItemRevisionGUID='C1R1' ChildItemRevisionGUID='SYM1R1'/><RevisionLink GUID='RL2' ParentItemRevisionGUID='C1R1' ChildItemRevisionGUID='FP1R2'/>"
            + "<Parameter OwnerGUID='C1R1' HRID='Value' Value='10k'/>";

        public const string TargetRows =
            "<Item GUID='T-SYM1' HRID='SYM-001' ContentTypeGUID='" + Symbol + "' FolderGUID='TF' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>"
            + "<Item GUID='T-FP1' HRID='PCC-001' ContentTypeGUID='" + Footprint + "' FolderGUID='TF' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>"
            + "<Revision GUID='T-SYM1R1' ItemGUID='T-SYM1' RevisionId='1'/><Revision GUID='T-FP1R1' ItemGUID='T-FP1' RevisionId='7'/>"
            + "<AcquisitionPointer GUID='T-SYM1' ObjectType='0' SourceVault='{source}' SourceGUID='SYM1'/><AcquisitionPointer GUID='T-SYM1R1' ObjectType='1' SourceVault='{source}' SourceGUID='SYM1R1'/>"
            + "<AcquisitionPointer GUID='T-FP1' ObjectType='0' SourceVault='{source}' SourceGUID='FP1'/><AcquisitionPointer GUID='T-FP1R1' ObjectType='1' SourceVault='{source}' SourceGUID='FP1R1'/>";

        /// <summary>Writes folder/vault.xml with the common content types, life cycle and naming scheme plus rows.</summary>
        public static string Write(string folder, string guid, string rows)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "vault.xml"),
                "<Vault GUID='" + guid + "' HRID='" + Path.GetFileName(folder) + "'>" + Common + rows.Replace("{source}", SourceGuid) + "</Vault>");
            return folder;
        }

        /// <summary>The source and target vaults under root, with archives of the non-component revisions.</summary>
        public static void WriteBoth(string root)
        {
            string source = Write(Path.Combine(root, "Source"), SourceGuid, SourceRows);
            Write(Path.Combine(root, "Target"), TargetGuid, TargetRows);
            foreach (string revision in new[] { "SYM1R1", "FP1R2" })
                using (ZipArchive zip = ZipFile.Open(Path.Combine(source, revision + ".zip"), ZipArchiveMode.Create))
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(revision + ".txt").Open()))
                    w.Write(revision);
        }

        /// <summary>Points the server's VaultServiceURL (the target vault) at root/Target.</summary>
        public static void SetTargetVault(string hostPath, string root)
        {
            string ini = Path.Combine(hostPath, "LocalVault.ini");
            File.WriteAllText(ini, Regex.Replace(File.ReadAllText(ini), "(?m)^VaultServiceURL=.*$", "VaultServiceURL=" + Path.Combine(root, "Target")));
        }
    }
}
