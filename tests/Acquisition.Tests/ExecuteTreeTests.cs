/*
 * Drives the service's ExecuteTree through ServiceTests.ExecuteTree, which first asks
 * GetAcuisitionData for the normalized tree of the given roots and then sends that tree back. Each
 * test then reads what landed in the target: vault.xml rows, revision archives and the target part
 * catalog. The constructor rewrites both vaults for every test, so edits a test makes to the
 * source vault.xml affect only that test. The assertions skip the target's preexisting rows (two
 * items, two revisions, four pointers), so only the added rows are compared, in document order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// ExecuteTree changes the target vault, so it has a server of its own; each test writes the
    /// vaults afresh with a new source GUID (the file cache is kept per source vault).
    /// </summary>
    public class ExecuteTreeTests : IClassFixture<AcquisitionFixture>
    {
        private readonly AcquisitionFixture server;
        private readonly string target;

        public ExecuteTreeTests(AcquisitionFixture server)
        {
            this.server = server;
            target = Path.Combine(server.DataPath, "Target");
            // WriteBoth also writes this GUID into the target's four existing pointers as their
            // SourceVault, so they keep matching the rewritten source.
            Vaults.WriteBoth(server.DataPath, Guid.NewGuid().ToString().ToUpper());
        }

        private static string A(XElement e, string name)
        {
            // A missing attribute casts to null rather than throwing, so it compares unequal to
            // every string, "" included.
            return (string)e.Attribute(name);
        }

        [Fact]
        public void ExecuteTreeAcquiresTheNormalizedTreeIntoTheTargetVault()
        {
            string[] roots = { "CMP1R1", "OUTR1", "SIMR1", "PCLR1" };
            // A null fault detail is how a successful SOAP answer is recognised.
            Assert.Null(Soap.FaultDetail(ServiceTests.ExecuteTree(server, roots)));

            XElement vault = XElement.Load(Path.Combine(target, "vault.xml"));
            // Single throws when the GUID is absent or repeated, so every lookup also asserts that
            // the row is unique.
            Func<string, string, XElement> row = (table, guid) => vault.Elements(table).Single(e => A(e, "GUID") == guid);
            // Maps a source GUID to the target object acquired for it through its pointer;
            // T("FP1") would give "T-FP1".
            Func<string, string> T = source => A(vault.Elements("AcquisitionPointer").Single(p => A(p, "SourceGUID") == source), "GUID");
            // Declared null first so that the lambda on the next line can call itself.
            Func<string, string> folder = null;
            // Builds a full path by recursing to the root. A folder with ParentFolderGUID "" gives
            // just its HRID, so a Symbols folder under Models gives
            // "[ContentCart]\Components\Models\Symbols". Root folders must carry an empty
            // ParentFolderGUID: a missing one yields null, and row("Folder", null) finds nothing.
            folder = guid => (A(row("Folder", guid), "ParentFolderGUID") == "" ? "" : folder(A(row("Folder", guid), "ParentFolderGUID")) + @"\") + A(row("Folder", guid), "HRID");
            Func<string, string> files = revision =>
            {
                // Revisions without an archive, such as the component CMP1R1, show as "-".
                if (!File.Exists(Path.Combine(target, revision + ".zip"))) return "-";
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(target, revision + ".zip")))
                    return string.Join(",", zip.Entries.Select(e => e.FullName));
            };
            // Only leaf folders are compared, meaning those that no folder names as its parent;
            // each is expanded to its full path.
            Assert.Equal(new[] { @"[ContentCart]\Components\Models\Footprints", @"[ContentCart]\Components\Models\Symbols",
                @"[ContentCart]\Content\OutputJob", @"[ContentCart]\Components\Models\Simulation", @"[ContentCart]\Components\PCL" },
                vault.Elements("Folder").Where(f => !vault.Elements("Folder").Any(c => A(c, "ParentFolderGUID") == A(f, "GUID"))).Select(f => folder(A(f, "GUID"))));
            // Skip(2) drops T-SYM1 and T-FP1. Each new item is shown with the HRID of its
            // immediate folder only.
            Assert.Equal(new[] { "CMP-001 Components", "OUT-001 OutputJob", "SIM-001 Simulation", "PCL-001 PCL" },
                vault.Elements("Item").Skip(2).Select(i => A(i, "HRID") + " " + A(row("Folder", A(i, "FolderGUID")), "HRID")));
            // revision IDs from the target's scheme: a new item's first, the one after an acquired item's effective 7
            Assert.Equal(new[] { "PCC-001 8 Release FP1R2.txt", "CMP-001 1 Release -", "OUT-001 1 Release Release.OutJob", "SIM-001 1 Release Diode.SimModel", "PCL-001 1 Release Parts.pcl" },
                vault.Elements("Revision").Skip(2).Select(r => A(row("Item", A(r, "ItemGUID")), "HRID") + " " + A(r, "RevisionId") + (A(r, "Released") == "true" ? " Release " : " - ") + files(A(r, "GUID"))));
            // IL1 arrives with its parent remapped to the new CMP1 item and its child to the
            // already acquired T-FP1.
            Assert.Equal(new[] { T("CMP1"), "T-FP1", Vaults.TargetGuid, Vaults.TargetGuid }, new[] { "ParentItemGUID", "ChildItemGUID", "ParentVaultGUID", "ChildVaultGUID" }.Select(c => A(vault.Elements("ItemLink").Single(), c)));
            // RL1's child resolves to the existing T-SYM1R1, while RL2's child resolves to the
            // newly acquired FP1R2.
            Assert.Equal(new[] { T("CMP1R1") + ">T-SYM1R1", T("CMP1R1") + ">" + T("FP1R2") },
                vault.Elements("RevisionLink").Select(l => A(l, "ParentItemRevisionGUID") + ">" + A(l, "ChildItemRevisionGUID")));
            // ObjectType 0 marks items, 1 revisions and 2 item links. Revision links get no
            // pointer, and FP1R2 comes before the CMP1 item.
            Assert.Equal(new[] { "1 FP1R2", "0 CMP1", "2 IL1", "1 CMP1R1", "0 OUT1", "1 OUTR1", "0 SIM1", "1 SIMR1", "0 PCL1", "1 PCLR1" },
                vault.Elements("AcquisitionPointer").Skip(4).Select(p => A(p, "ObjectType") + " " + A(p, "SourceGUID")));

            // the OutJob and SimModel files name the target's GUIDs and keep their other bytes, the .pcl file the target catalog's parts
            Func<string, string> text = revision =>
            {
                // Single requires exactly one entry in the archive. Reading in Latin-1, as Vaults
                // writes, lets the ° in the SimModel compare as the same character, and CRLF is
                // normalised so line endings don't matter.
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(target, T(revision) + ".zip")))
                using (StreamReader r = new StreamReader(zip.Entries.Single().Open(), Encoding.GetEncoding("iso-8859-1")))
                    return r.ReadToEnd().Replace("\r\n", "\n");
            };
            // {source} becomes the target vault GUID and the SIM identifiers become their target
            // GUIDs. OUTR1's text names SIM1/SIMR1 too, so it must be remapped to the same
            // targets.
            foreach (string[] archive in Vaults.Archives.Where(a => a[0] == "OUTR1" || a[0] == "SIMR1"))
                Assert.Equal(archive[2].Replace("{source}", Vaults.TargetGuid).Replace("SIMR1", T("SIMR1")).Replace("SIM1", T("SIM1")).Replace("\r\n", "\n"), text(archive[0]));
            XElement[] parts = XElement.Load(Path.Combine(server.DataPath, "TargetCatalog", "Catalog.xml")).Elements("MItem").ToArray();
            // The existing T-M1 (R100) gains S-S1's supplier Digi, while L22 is added under a GUID
            // of its own. Only T-M1's GUID is printed because the new one isn't known in advance.
            Assert.Equal(new[] { "T-M1 R100 Digi", "L22 Digi" }, parts.Select(m => (A(m, "GUID") == "T-M1" ? "T-M1 " : "") + A(m, "SKU") + " " + string.Join(",", m.Elements("SItem").Select(s => A(s, "Supplier")))));
            // The PartGUID lines name T-M1 and the new L22 part, in catalog order.
            Assert.Equal("VaultGUID=" + Vaults.TargetGuid + "\nItemGUID=" + T("PCL1") + "\nRevisionGUID=" + T("PCLR1") + "\nPartGUID=T-M1\nPartGUID=" + A(parts[1], "GUID") + "\n", text("PCLR1"));

            // asked again, the builder finds everything acquired (revision links are never looked up)
            Assert.Equal(new[] {
                "Item FP1 Acquired", ".Revision FP1R2 Acquired", "Item SYM1 Acquired", ".Revision SYM1R1 Acquired",
                "Item CMP1 Acquired", ".ItemLink IL1 Acquired", ".Revision CMP1R1 Acquired", "..RevisionLink RL1 New", "..RevisionLink RL2 New",
                "Item OUT1 Acquired", ".Revision OUTR1 Acquired", "Item SIM1 Acquired", ".Revision SIMR1 Acquired", "Item PCL1 Acquired", ".Revision PCLR1 Acquired" },
                ServiceTests.Outline(ServiceTests.GetAcuisitionData(server, roots).Descendants(ServiceTests.M + "normalizedTree").Single()));
        }

        [Fact]
        public void ARevisionReachedTwiceIsAcquiredOnce()
        {
            // SIM1 links OUT1, so OUTR1 sits under its item before it comes again as a root
            string source = Path.Combine(server.DataPath, "Source", "vault.xml");
            // Adds IL2 as one more row before the closing tag; the constructor restores the source
            // for the next test.
            File.WriteAllText(source, File.ReadAllText(source).Replace("</Vault>", "<ItemLink GUID='IL2' ParentItemGUID='SIM1' ChildItemGUID='OUT1'/></Vault>"));
            Assert.Null(Soap.FaultDetail(ServiceTests.ExecuteTree(server, "SIMR1", "OUTR1")));
            // Single with a predicate fails on zero or two matches, so OUTR1 must be acquired
            // exactly once despite the two paths to it.
            Assert.Single(XElement.Load(Path.Combine(target, "vault.xml")).Elements("AcquisitionPointer"), p => A(p, "SourceGUID") == "OUTR1");
        }

        [Fact]
        public void LinksThatFormACycleAreAcquiredOnce()
        {
            // OUTR1 links SIMR1, and SIM1 links OUT1 back
            string source = Path.Combine(server.DataPath, "Source", "vault.xml");
            File.WriteAllText(source, File.ReadAllText(source).Replace("</Vault>", "<RevisionLink GUID='RL3' ParentItemRevisionGUID='OUTR1' ChildItemRevisionGUID='SIMR1'/><ItemLink GUID='IL2' ParentItemGUID='SIM1' ChildItemGUID='OUT1'/></Vault>"));
            Assert.Null(Soap.FaultDetail(ServiceTests.ExecuteTree(server, "OUTR1")));
            XElement vault = XElement.Load(Path.Combine(target, "vault.xml"));
            // Sorted because traversal order around the cycle isn't asserted. Each of the five
            // source objects must appear exactly once.
            Assert.Equal(new[] { "IL2", "OUT1", "OUTR1", "SIM1", "SIMR1" }, vault.Elements("AcquisitionPointer").Skip(4).Select(p => A(p, "SourceGUID")).OrderBy(g => g));
            // The target starts with no revision links, so this one is RL3.
            Assert.Single(vault.Elements("RevisionLink"));
        }

        /// <summary>
        /// The executor makes the target folders before anything can fail, so only folders may be
        /// added; the items, revisions, links, pointers and archives stay as they were.
        /// </summary>
        [Theory]
        [InlineData("SourceCatalog/Catalog.xml", "Catalog.xml")]  // a failing filter: the PCL filter finds no source catalog
        [InlineData("Source/PCLR1.zip", "PCLR1.zip")]             // a missing archive
        public void AFailingStepFailsTheCallAndLeavesTheTargetsObjects(string missing, string message)
        {
            // Only a source-side file is removed; the target folder is untouched before the
            // snapshot.
            File.Delete(Path.Combine(server.DataPath, missing));
            // Vaults.Objects leaves out Folder rows, so folders made before the failure don't
            // break the comparison.
            string[] before = Vaults.Objects(target);

            XElement fault = Soap.FaultDetail(ServiceTests.ExecuteTree(server, "CMP1R1", "PCLR1"));
            Assert.Contains(message, fault.Element("ExceptionMessage").Value);
            // Compares the sorted rows and archive names, which must match exactly.
            Assert.Equal(before, Vaults.Objects(target));
        }
    }
}
