using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>ExecuteTree changes the target vault, so it has a server and vaults of its own.</summary>
    public class ExecuteTreeTests : IClassFixture<AcquisitionFixture>
    {
        private readonly AcquisitionFixture server;

        public ExecuteTreeTests(AcquisitionFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ExecuteTreeAcquiresTheNormalizedTreeIntoTheTargetVault()
        {
            XElement tree = ServiceTests.GetAcuisitionData(server).Descendants(ServiceTests.M + "normalizedTree").Single();
            tree.Name = ServiceTests.M + "acquisitionTree";
            Assert.Null(Soap.FaultDetail(ServiceTests.Call(server, "ExecuteTree", "<sourceVaultSession>s</sourceVaultSession><targetVaultSession>t</targetVaultSession>" + tree)));

            string target = Path.Combine(server.DataPath, "Target");
            XElement vault = XElement.Load(Path.Combine(target, "vault.xml"));
            Assert.Equal(new[] { "[ContentCart]", "Components", "Models", "Footprints", "Symbols" }, vault.Elements("Folder").Select(f => (string)f.Attribute("HRID")));
            string revision = (string)vault.Elements("AcquisitionPointer").Single(p => (string)p.Attribute("SourceGUID") == "FP1R2").Attribute("GUID");
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(target, revision + ".zip")))
                Assert.Equal("FP1R2.txt", zip.Entries.Single().FullName);

            // asked again, the builder finds everything acquired (revision links are never looked up)
            Assert.Equal(new[] {
                "Item FP1 Acquired", ".Revision FP1R2 Acquired", "Item SYM1 Acquired", ".Revision SYM1R1 Acquired",
                "Item C1 Acquired", ".ItemLink IL1 Acquired", ".Revision C1R1 Acquired", "..RevisionLink RL1 New", "..RevisionLink RL2 New" },
                ServiceTests.Outline(ServiceTests.GetAcuisitionData(server).Descendants(ServiceTests.M + "normalizedTree").Single()));
        }
    }
}
