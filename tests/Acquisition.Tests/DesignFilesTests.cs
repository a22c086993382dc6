/*
 * Runs acquisition end to end through the shared service fixture, using design files in the text
 * format. The constructor writes a source vault of four items and their revisions, each with a zip
 * archive holding one file in which {source} is replaced by a fresh source vault GUID, plus an
 * empty target vault. The tests call ExecuteTree over SOAP and then map source GUIDs to target
 * GUIDs through the acquisition pointers in the target's vault.xml (T). Acquired archives are
 * compared with the source text rewritten by Replaced. IClassFixture shares one server between the
 * tests, so filter settings saved by one test are cleared again before the next one runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// ExecuteTree of design files in the format stand-in's text format: a sheet (SchDoc, content type
    /// of the SchDoc replacer and colour replacer), a component, a symbol library (SchLib) and a
    /// footprint library (PcbLib). Each test writes a fresh source vault and an empty target.
    /// </summary>
    public class DesignFilesTests : IClassFixture<AcquisitionFixture>
    {
        /// <summary>
        /// Item is a const, so Rows can use it even though it is declared below. Each
        /// "FolderGUID='F1" + Item closes the folder attribute and adds the life-cycle and
        /// naming-scheme GUIDs.
        /// </summary>
        private const string Rows = "<Folder GUID='F1' HRID='Design'/>"
            + "<Item GUID='ISHT' HRID='SCH-001' ContentTypeGUID='" + Vaults.SubCircuit + "' FolderGUID='F1" + Item
            + "<Item GUID='ICMP' HRID='CMP-001' ContentTypeGUID='" + Vaults.Component + "' FolderGUID='F1" + Item
            + "<Item GUID='ISYM' HRID='SYM-001' ContentTypeGUID='" + Vaults.Symbol + "' FolderGUID='F1" + Item
            + "<Item GUID='IFP' HRID='PCC-001' ContentTypeGUID='" + Vaults.Footprint + "' FolderGUID='F1" + Item
            + "<Revision GUID='RSHT' HRID='SCH-001-1' ItemGUID='ISHT' RevisionId='1'/><Revision GUID='RCMP' HRID='CMP-001-1' ItemGUID='ICMP' RevisionId='1'/>"
            + "<Revision GUID='RSYM' HRID='SYM-001-1' ItemGUID='ISYM' RevisionId='1'/><Revision GUID='RFP' HRID='PCC-001-1' ItemGUID='IFP' RevisionId='1'/>";
        private const string Item = "' LifeCycleDefinitionGUID='L1' RevisionNamingSchemeGUID='N1'/>";

        /// <summary>Revision, file, content ({source}: the source vault GUID).</summary>
        private static readonly string[][] Archives =
        {
            new[] { "RSHT", "Sheet.SchDoc", "SchDoc|ReleaseVaultGuid={source}|ReleaseItemGuid=ISHT|ItemRevisionGuid=RSHT\n"
                + "Component|DesignItemId=R1|VaultGuid={source}|ItemGuid=ICMP|RevisionGuid=RCMP|SymbolVaultGuid={source}|SymbolItemGuid=ISYM|SymbolRevisionGuid=RSYM\n"
                + "Implementation|Owner=0|ModelName=SOT23|ModelVaultGuid={source}|ModelItemGuid=IFP|ModelRevisionGuid=RFP\nPin|Owner=0|Color=255\nLine|Owner=0|Color=255\n"
                + "SheetSymbol|VaultGuid={source}|ItemGuid=ISYM|RevisionGuid=RSYM|DesignItemId=S1\n" },
            new[] { "RSYM", "Symbols.SchLib", "SchLib|ReleaseVaultGuid={source}|PropsVaultGuid=ISYM|PropsRevisionGuid=RSYM\n"
                + "Component|DesignItemId=RES|VaultGuid={source}|ItemGuid=ISYM|RevisionGuid=RSYM\nPin|Owner=0|Color=255\nLine|Owner=0|Color=255\n" },
            new[] { "RFP", "Footprints.PcbLib", "PcbLib|VaultGuid={source}\nComponent|VaultGuid={source}|ItemGuid=IFP|ItemRevisionGuid=RFP\n"
                + "Text|Owner=0|Layer=33|IsDesignator=1\nTrack|Owner=0|Layer=33\n" },
        };

        private readonly AcquisitionFixture server;
        /// <summary>
        /// This GUID is new for each test instance and upper-cased; it replaces {source} in the
        /// archives.
        /// </summary>
        private readonly string source = Guid.NewGuid().ToString().ToUpper();
        private readonly string target;

        public DesignFilesTests(AcquisitionFixture server)
        {
            this.server = server;
            string folder = Vaults.Write(Path.Combine(server.DataPath, "Source"), source, Rows);
            foreach (string[] archive in Archives)
            {
                // ZipFile.Open in Create mode fails when the file already exists, so any earlier
                // archive at this path is removed first; File.Delete does nothing when the file is
                // absent.
                File.Delete(Path.Combine(folder, archive[0] + ".zip"));
                using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, archive[0] + ".zip"), ZipArchiveMode.Create))
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(archive[1]).Open()))
                    w.Write(archive[2].Replace("{source}", source));
            }
            target = Vaults.Write(Path.Combine(server.DataPath, "Target"), Vaults.TargetGuid, "");
        }

        /// <summary>The target's GUID of a source object (its acquisition pointer), the target vault's for the source vault.</summary>
        private string T(string sourceGuid)
        {
            // Single throws when the target has no pointer for the GUID, or has several, so a
            // source object that was not acquired fails the test here.
            return sourceGuid == source ? Vaults.TargetGuid : (string)XElement.Load(Path.Combine(target, "vault.xml")).Elements("AcquisitionPointer")
                .Single(p => (string)p.Attribute("SourceGUID") == sourceGuid).Attribute("GUID");
        }

        /// <summary>The acquired file of a source revision (the one file of its archive in the target).</summary>
        private string Acquired(string revision)
        {
            // The acquired archive is named after the target revision GUID, and Single asserts
            // that it holds exactly one entry.
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(target, T(revision) + ".zip")))
            using (StreamReader r = new StreamReader(zip.Entries.Single().Open()))
                return r.ReadToEnd();
        }

        /// <summary>The source file with every source GUID replaced by the target's.</summary>
        private string Replaced(int archive)
        {
            // Each source item and revision GUID is swapped for its target GUID before {source} is
            // replaced by the target vault GUID. For example, "ItemGuid=ICMP" becomes the GUID
            // that the pointer for ICMP names.
            string text = Archives[archive][2];
            foreach (string guid in new[] { "ISHT", "RSHT", "ICMP", "RCMP", "ISYM", "RSYM", "IFP", "RFP" })
                text = text.Replace(guid, T(guid));
            return text.Replace("{source}", Vaults.TargetGuid);
        }

        /// <summary>Saves a sample filter's settings, one parameter of "NAME=VALUE" items per group.</summary>
        private void Save(string guid, params string[] groups)
        {
            // Each group such as "PRIMITIVETYPE=Track SOURCELAYER=33 TARGETLAYER=57" becomes one
            // AcquisitionFilterParameter with one ParameterItem per space-separated pair. Calling
            // Save with no groups writes empty Params, which is how the finally block clears the
            // settings.
            string parameters = string.Concat(groups.Select(g => "<AcquisitionFilterParameter><Items>" + string.Concat(g.Split(' ').Select(i =>
                "<ParameterItem><Name>" + i.Split('=')[0] + "</Name><Value>" + i.Split('=')[1] + "</Value></ParameterItem>")) + "</Items></AcquisitionFilterParameter>"));
            Assert.Null(Soap.FaultDetail(ServiceTests.Call(server, "SaveFilterSettings",
                "<filterSettings><Guid>" + guid + "</Guid><IsSystem>false</IsSystem><IsEnabled>true</IsEnabled><Params>" + parameters + "</Params></filterSettings>")));
        }

        /// <summary>
        /// The GUIDs of the two sample filters whose settings Save writes.
        /// </summary>
        private const string LayerChanger = "07D691D0-66DE-4E8F-B70A-0AF17B259C13", ColorReplacer = "13232895-E0FC-4344-86E0-B1B2C82E7681";

        [Fact]
        public void SheetSymbolAndFootprintLibrariesNameTheTargetsGuids()
        {
            Assert.Null(Soap.FaultDetail(ServiceTests.ExecuteTree(server, "RSHT", "RCMP", "RSYM", "RFP")));

            string sheetRevision = (string)XElement.Load(Path.Combine(target, "vault.xml")).Elements("Revision").Single(r => (string)r.Attribute("GUID") == T("RSHT")).Attribute("HRID");
            // Beyond the GUID swaps, the component's "DesignItemId=R1" is expected to carry the
            // HRID of the target's sheet revision. The component line, which ends with the symbol
            // revision GUID, is also expected to gain "SourceLibraryName=Target".
            Assert.Equal(Replaced(0).Replace("=R1|", "=" + sheetRevision + "|").Replace(T("RSYM") + "\n", T("RSYM") + "|SourceLibraryName=Target\n"), Acquired("RSHT"));
            Assert.Equal(Replaced(1), Acquired("RSYM"));
            Assert.Equal(Replaced(2), Acquired("RFP"));
        }

        [Fact]
        public void SavedSampleSettingsMoveTheChosenPrimitivesAndChangeTheChosenColours()
        {
            // Only Track primitives move from layer 33 to 57, so the designator Text stays on 33.
            // Only Pin colours change, from FF (255) to FF00 (65280), while Line keeps 255, as the
            // assertions below check.
            Save(LayerChanger, "PRIMITIVETYPE=Track SOURCELAYER=33 TARGETLAYER=57");
            Save(ColorReplacer, "FILLTYPE=Pin OLDCOLOR=FF NEWCOLOR=FF00");
            try
            {
                Assert.Null(Soap.FaultDetail(ServiceTests.ExecuteTree(server, "RSHT", "RCMP", "RSYM", "RFP")));
            }
            finally
            {
                // The settings are cleared even when the call fails, so other tests sharing the
                // fixture run without these filters.
                Save(LayerChanger);
                Save(ColorReplacer);
            }
            Assert.Contains("Pin|Owner=0|Color=65280\nLine|Owner=0|Color=255\n", Acquired("RSHT"));
            Assert.EndsWith("Pin|Owner=0|Color=65280\nLine|Owner=0|Color=255\n", Acquired("RSYM"));
            Assert.EndsWith("Text|Owner=0|Layer=33|IsDesignator=1\nTrack|Owner=0|Layer=57\n", Acquired("RFP"));
        }

        [Fact]
        public void ASheetNamingAGuidOutsideTheTreeFailsTheCall()
        {
            // RCMP is left out, so the ICMP that the sheet's component line names is not in the
            // tree. The fault message names the sheet revision's HRID, the designator R1 and the
            // item GUID.
            XElement fault = Soap.FaultDetail(ServiceTests.ExecuteTree(server, "RSHT", "RSYM", "RFP"));
            Assert.Contains("Could not resolve key references in SCH-001-1 for R1 (ICMP)", fault.Element("ExceptionMessage").Value);
        }
    }
}
