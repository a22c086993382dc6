/*
 * Tests the DataAcquisitionService SOAP methods against a server whose target vault is the
 * hand-written Target folder. AcquisitionFixture writes both vaults and points LocalVault.ini at
 * the target. The static helpers build each SOAP body as raw XML in the namespace M. ExecuteTree
 * chains GetAcuisitionData into ExecuteTree, so the server receives a normalized tree it produced
 * itself. Outline flattens a returned tree to one line per node for the assertions here and in
 * ExecuteTreeTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// The server with the hand-written source and target vaults under its data folder.
    /// </summary>
    public class AcquisitionFixture : ServerFixture
    {
        public AcquisitionFixture()
        {
            // Uses the fixed per-run SourceGuid, so this fixture's file cache lies under
            // VaultFileCache\<SourceGuid>.
            Vaults.WriteBoth(DataPath, Vaults.SourceGuid);
            // The multiline regex replaces every VaultServiceURL line in the host's LocalVault.ini
            // and keeps the other lines.
            Vaults.SetTargetVault(HostPath, DataPath);
        }
    }

    public class ServiceTests : IClassFixture<AcquisitionFixture>
    {
        /// <summary>
        /// Every request and response element is in this namespace.
        /// </summary>
        public static readonly XNamespace M = "http://melnotro.com/";
        private readonly AcquisitionFixture server;

        public ServiceTests(AcquisitionFixture server)
        {
            this.server = server;
        }

        private XDocument Call(string method, string innerXml)
        {
            return Call(server, method, innerXml);
        }

        public static XDocument Call(ServerFixture server, string method, string innerXml)
        {
            return Soap.Call(server.Url("DataAcquisitionService.asmx"), M.NamespaceName, method, innerXml);
        }

        /// <summary>The trees of the revisions from the source vault (named by its file URL).</summary>
        public static XDocument GetAcuisitionData(ServerFixture server, params string[] revisions)
        {
            // The source vault is named by a file URI built from root/Source, and the sessions are
            // fixed strings. Each GUID is wrapped in a <string> element, so "CMP1R1" becomes
            // <string>CMP1R1</string>.
            return Call(server, "GetAcuisitionData", "<sourceVaultUrl>" + new Uri(Path.Combine(server.DataPath, "Source")).AbsoluteUri + "</sourceVaultUrl><sourceVaultGuid>" + Vaults.SourceGuid
                + "</sourceVaultGuid><sourceVaultSession>s</sourceVaultSession><targetVaultSession>t</targetVaultSession><revisionGuids>"
                + string.Concat(revisions.Select(r => "<string>" + r + "</string>")) + "</revisionGuids>");
        }

        /// <summary>GetAcuisitionData of the revisions, then ExecuteTree of its normalized tree.</summary>
        public static XDocument ExecuteTree(ServerFixture server, params string[] revisions)
        {
            // Single requires exactly one normalizedTree in the answer.
            XElement tree = GetAcuisitionData(server, revisions).Descendants(M + "normalizedTree").Single();
            tree.Name = M + "acquisitionTree";
            return Call(server, "ExecuteTree", "<sourceVaultSession>s</sourceVaultSession><targetVaultSession>t</targetVaultSession>" + tree);
        }

        /// <summary>"Kind SourceGuid State" of each node, depth-first, one dot per level below the root.</summary>
        public static string[] Outline(XElement parent, string indent = "")
        {
            // Reads Items/AcquisitionNodeAbstract at each level and recurses with one more dot. An
            // Item node with a Revision child gives "Item FP1 Acquired" and then ".Revision FP1R2
            // New".
            return parent.Elements(M + "Items").Elements(M + "AcquisitionNodeAbstract")
                .SelectMany(n => new[] { indent + n.Element(M + "Kind").Value + " " + n.Element(M + "SourceGuid").Value + " " + n.Element(M + "State").Value }.Concat(Outline(n, indent + ".")))
                .ToArray();
        }

        [Fact]
        public void GetAcuisitionDataGivesFullAndNormalizedTrees()
        {
            XDocument answer = GetAcuisitionData(server, "CMP1R1");
            XElement full = answer.Descendants(M + "fullTree").Single(), normalized = answer.Descendants(M + "normalizedTree").Single();

            Assert.Equal(new[] { Vaults.SourceGuid, Vaults.TargetGuid }, new[] { full.Element(M + "SourceVaultGuid").Value, full.Element(M + "TargetVaultGuid").Value });
            // The full tree starts at the revision and repeats FP1R2 under both IL1 and RL2. FP1R2
            // is New because the target has acquired only FP1R1.
            Assert.Equal(new[] {
                "Revision CMP1R1 New", ".Item CMP1 New", "..ItemLink IL1 New", "...Item FP1 Acquired", "....Revision FP1R2 New",
                ".RevisionLink RL1 New", "..Revision SYM1R1 Acquired", "...Item SYM1 Acquired", ".RevisionLink RL2 New", "..Revision FP1R2 New", "...Item FP1 Acquired" }, Outline(full));
            // The normalized tree lists each item once, with its revisions below it and links
            // under their owners.
            Assert.Equal(new[] {
                "Item FP1 Acquired", ".Revision FP1R2 New", "Item SYM1 Acquired", ".Revision SYM1R1 Acquired",
                "Item CMP1 New", ".ItemLink IL1 New", ".Revision CMP1R1 New", "..RevisionLink RL1 New", "..RevisionLink RL2 New" }, Outline(normalized));
            // acquired nodes carry the target's objects, new ones new objects
            XElement[] targets = normalized.Elements(M + "Items").Elements().Select(n => n.Element(M + "TargetVaultData")).ToArray();
            Assert.Equal(new[] { "T-FP1", "T-SYM1" }, targets.Take(2).Select(t => t.Element(M + "GUID").Value));
            // The new CMP1 item's FolderGUID holds a folder path rather than a GUID.
            Assert.Equal(@"[ContentCart]\Components", targets[2].Element(M + "FolderGUID").Value);
            // "10k" comes from the Parameter row owned by CMP1R1, the full tree's single root.
            Assert.Equal("10k", full.Element(M + "Items").Elements().Single().Element(M + "SourceVaultData").Descendants(M + "Value").Single().Value);

            // the archives of the non-component revisions land in the file cache
            string cache = Path.Combine(Path.GetTempPath(), "VaultFileCache", Vaults.SourceGuid);
            // Polls up to 50 × 200 ms = 10 s for both archives, since the cache can fill after the
            // answer returns.
            for (int i = 0; i < 50 && !(File.Exists(Path.Combine(cache, "SYM1R1", "SYM1R1.zip")) && File.Exists(Path.Combine(cache, "FP1R2", "FP1R2.zip"))); i++)
                Thread.Sleep(200);
            // Exactly these two folders are expected; the component revision CMP1R1 adds none.
            Assert.Equal(new[] { "FP1R2", "SYM1R1" }, Directory.GetDirectories(cache).Select(Path.GetFileName).OrderBy(d => d));
        }

        [Fact]
        public void FilterSettingsSurviveARestartAndAnUnknownFilterIsRefused()
        {
            const string layerChanger = "07D691D0-66DE-4E8F-B70A-0AF17B259C13";  // a sample filter of .Samples in the plug-ins folder
            const string pclFilter = "1FE5F04D-B079-4CCC-9210-56C067144F98";  // a built-in filter
            // The same parameter list is sent with every save below.
            string item = "<Params><AcquisitionFilterParameter><Items><ParameterItem><Name>NEWCOLOR</Name><Value>255</Value></ParameterItem></Items></AcquisitionFilterParameter></Params>";
            Assert.Null(Soap.FaultDetail(Call("SaveFilterSettings", "<filterSettings><Guid>" + pclFilter + "</Guid><Name>PCL</Name><IsSystem>true</IsSystem><IsEnabled>true</IsEnabled>" + item + "</filterSettings>")));
            Assert.Null(Soap.FaultDetail(Call("SaveFilterSettings", "<filterSettings><Guid>" + layerChanger + "</Guid><Name>Layer changer</Name><IsSystem>false</IsSystem><IsEnabled>false</IsEnabled>" + item + "</filterSettings>")));
            // a plug-in whose abstract filter class comes before its filter
            Assert.False(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new[] { Path.Combine(server.HostPath, "bin", "Melnotro.Sdk.DxpAppServer.dll") },
                Path.Combine(server.HostPath, "bin", "plugins", "Plugin.dll")), "public abstract class A : Melnotro.Sdk.DxpAppServer.AcquisitionFilterAbstract {} public class B : A { public B() { Guid = \"B\"; } }").Errors.HasErrors);
            // Restarts the server so settings and plug-ins are read back from disk.
            server.Restart();

            XElement settings = Call("GetFilterSettings", "").Descendants(M + "AcquisitionFilterSettings").Single(s => s.Element(M + "Guid").Value == layerChanger);
            // The disabled state and Guid survived the restart.
            Assert.Equal(new[] { layerChanger, "false" }, new[] { "Guid", "IsEnabled" }.Select(e => settings.Element(M + e).Value));
            Assert.Equal(new[] { "NEWCOLOR", "255" }, settings.Descendants(M + "ParameterItem").Single().Elements().Select(e => e.Value));
            // B is listed, so the abstract A ahead of it did not stop B from loading.
            Assert.Contains(Call("GetFilterSettings", "").Descendants(M + "Guid"), g => g.Value == "B");
            // a save writes every filter's settings: the built-in filter's as loaded after the restart
            Assert.Null(Soap.FaultDetail(Call("SaveFilterSettings", "<filterSettings><Guid>" + layerChanger + "</Guid><Name>Layer changer</Name><IsSystem>false</IsSystem><IsEnabled>false</IsEnabled>" + item + "</filterSettings>")));
            // Each filter's settings live in settings/plugins/<guid>.xml.
            Assert.Contains("NEWCOLOR", File.ReadAllText(Path.Combine(server.DataPath, "settings", "plugins", pclFilter + ".xml")));

            XElement fault = Soap.FaultDetail(Call("SaveFilterSettings", "<filterSettings><Guid>NONE</Guid><Name>None</Name><IsSystem>false</IsSystem><IsEnabled>true</IsEnabled></filterSettings>"));
            // The message text is matched exactly as the service words it.
            Assert.Contains("Unknow filter None with Guid NONE", fault.Value);
        }

        [Fact]
        public void GetServerDefaultsListsTheTenDefaultsAndTestTouchesTheFilters()
        {
            XElement[] defaults = Call("GetServerDefaults", "").Descendants(M + "AcquisitionServerDefault").ToArray();
            Assert.Equal(10, defaults.Length);
            // Symbol items default to the Symbols folder and to SYM- names with five-digit
            // numbering.
            Assert.Contains(defaults, d => d.Element(M + "ContentTypeGuid").Value == Vaults.Symbol && d.Element(M + "FolderPath").Value == @"[ContentCart]\Components\Models\Symbols"
                && d.Element(M + "ItemNamingTemplate").Value == "SYM-{00000}");
            // Any data is accepted; only the absence of a fault is checked.
            Assert.Null(Soap.FaultDetail(Call("Test", "<data>x</data>")));
        }

        [Fact]
        public void ApplicationStartAndFaultsAreLoggedInTheDailyLogFile()
        {
            // LOGGED names no known filter, so the call faults and the fault is logged; the answer
            // itself is ignored.
            Call("SaveFilterSettings", "<filterSettings><Guid>LOGGED</Guid><Name>Logged</Name></filterSettings>");
            // Single requires exactly one .log file in the folder.
            string log = Directory.GetFiles(Path.Combine(server.DataPath, "logs", "DataAcquisition"), "*.log").Single();
            // FileShare.ReadWrite lets the file open even while the server still holds it open for
            // writing.
            using (StreamReader r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string text = r.ReadToEnd();
                Assert.Contains("INFO --> Application_Start", text);
                Assert.Contains("FATAL --> ", text);
                Assert.Contains("Unknow filter Logged with Guid LOGGED", text);
            }
        }
    }
}
