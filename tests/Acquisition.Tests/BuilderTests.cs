/*
 * Drives the acquisition tree builder, the tree normaliser and the file-backed vault registration
 * directly, without the SOAP service. Each test instance writes a source and a target vault into
 * its own temporary folder and registers both through VaultManager; Dispose deletes that folder
 * again. Trees are compared through Outline, which flattens nodes into "Kind SourceGuid" lines
 * with one leading dot per level of depth, so each expected array reads as an indented tree. The
 * tests cover building from folders and from revisions, item-link cycles, revision IDs taken from
 * the target's naming scheme, normalising, and the refusal of links into another vault.
 */
using System;
using System.IO;
using System.Linq;
using Melnotro.DxpAppServer.DataAcquisition;
using Melnotro.Sdk.DxpAppServer;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>The tree builder and the vault stand-in called directly, over the vaults of Vaults.</summary>
    public class BuilderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own folder;
        /// the "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "melnotro-vaults-" + Guid.NewGuid().ToString("N"));
        private readonly IVault source, target;

        public BuilderTests()
        {
            Vaults.WriteBoth(root, Vaults.SourceGuid);
            source = VaultManager.RegisterVault(Path.Combine(root, "Source"), "s");
            target = VaultManager.RegisterVault(Path.Combine(root, "Target"), "t");
        }

        public void Dispose()
        {
            // The recursive delete also removes the extra vaults that tests write under root, such
            // as Cycle and the per-link folders of LinksIntoAnotherVaultAreRefused.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Walks depth first, giving each node its line and then its children's lines with one more
        /// dot; for example, folder F1 holding folder F2 gives "Folder F1", ".Folder F2".
        /// </summary>
        private static string[] Outline(System.Collections.Generic.IEnumerable<AcquisitionNodeAbstract> nodes, string indent = "")
        {
            return nodes.SelectMany(n => new[] { indent + n.Kind + " " + n.SourceGuid }.Concat(Outline(n.Items, indent + "."))).ToArray();
        }

        [Fact]
        public void BuildFromFoldersGivesTheFoldersWithTheirItemsAndLinks()
        {
            // The expectation lists subfolder F2 and its items before item CMP1. Each revision
            // link is expanded into the linked revision and then that revision's item, and item
            // link IL1 is expanded into item FP1 and its revision.
            AcquisitionTree tree = new AcquisitionTreeBuilder(source, target).BuildFromFolders("F1");
            Assert.Equal(new[] {
                "Folder F1", ".Folder F2", "..Item SYM1", "...Revision SYM1R1", "..Item FP1", "...Revision FP1R2",
                ".Item CMP1", "..Revision CMP1R1", "...RevisionLink RL1", "....Revision SYM1R1", ".....Item SYM1", "...RevisionLink RL2", "....Revision FP1R2", ".....Item FP1",
                "..ItemLink IL1", "...Item FP1", "....Revision FP1R2" }, Outline(tree.Items));
        }

        [Fact]
        public void ItemLinksAreFollowedToTheEndAndACycleOnce()
        {
            // OUT1 and SIM1 of folder F3 link each other; builds that do not end fail the test
            IVault cycle = VaultManager.RegisterVault(Vaults.Write(Path.Combine(root, "Cycle"), Guid.NewGuid().ToString(), Vaults.SourceRows
                + "<ItemLink GUID='IL2' ParentItemGUID='OUT1' ChildItemGUID='SIM1'/><ItemLink GUID='IL3' ParentItemGUID='SIM1' ChildItemGUID='OUT1'/>"), "s");
            // The build runs on a background thread with a 1 GiB (1 << 30) stack, so deep
            // recursion does not overflow the test host at once, and a build that hangs does not
            // keep the process alive; Join gives up after 20 seconds and the assertion fails.
            AcquisitionTree[] trees = null;
            var build = new System.Threading.Thread(() => trees = new[] {
                new AcquisitionTreeBuilder(cycle, target).BuildFromFolders("F3"), new AcquisitionTreeBuilder(cycle, target).BuildFromRevisions(new[] { "OUTR1" }.ToList()) }, 1 << 30) { IsBackground = true };
            build.Start();
            Assert.True(build.Join(20000));
            // Each chain is followed until a link already on its own path turns up again, which is
            // then kept as a leaf. Starting from OUT1, the chain goes IL2 to SIM1, IL3 back to
            // OUT1, and then the second IL2 has no children.
            Assert.Equal(new[] {
                "Folder F3", ".Item OUT1", "..Revision OUTR1", "..ItemLink IL2", "...Item SIM1", "....Revision SIMR1", "....ItemLink IL3", ".....Item OUT1", "......Revision OUTR1", "......ItemLink IL2",
                ".Item SIM1", "..Revision SIMR1", "..ItemLink IL3", "...Item OUT1", "....Revision OUTR1", "....ItemLink IL2", ".....Item SIM1", "......Revision SIMR1", "......ItemLink IL3",
                ".Item PCL1", "..Revision PCLR1" }, Outline(trees[0].Items));
            Assert.Equal(new[] { "Revision OUTR1", ".Item OUT1", "..ItemLink IL2", "...Item SIM1", "....Revision SIMR1", "....ItemLink IL3", ".....Item OUT1", "......Revision OUTR1", "......ItemLink IL2" },
                Outline(trees[1].Items));
        }

        [Fact]
        public void BuildNormilizedNamesNewRevisionsFromTheTargetsNamingScheme()
        {
            AcquisitionTree tree = new AcquisitionTreeBuilder(source, target).BuildNormilized("CMP1R1");
            // ToDictionary throws on a duplicate key, so this line also checks that each source
            // revision shows up only once in the built tree.
            var revisions = tree.Recursive().OfType<AcquisitionNodeRevision>().ToDictionary(r => r.SourceGuid, r => r.TargetVaultData.RevisionId);
            Assert.Equal("1", revisions["CMP1R1"]);      // a new item: the scheme's initial ID (source: 3)
            Assert.Equal("8", revisions["FP1R2"]);     // an acquired item: after its effective target revision 7
            Assert.Equal("1", revisions["SYM1R1"]);    // acquired: the target's own
        }

        [Fact]
        public void NormalizingMovesItemsToTheRootOnceAndRevisionsUnderTheirItems()
        {
            AcquisitionTree tree = new AcquisitionTree();
            AcquisitionNodeAbstract item = new AcquisitionNodeItem("I");
            item.Add(new AcquisitionNodeItemLink("IL")).Add(new AcquisitionNodeItem("J"));
            tree.Add(item);
            tree.Add(new AcquisitionNodeItem("I"));
            tree.Add(new AcquisitionNodeRevision("R", "I"));
            new AcquisitionTreeNormalizer().Normalize(tree);
            Assert.Equal(new[] { "Item J", "Item I", ".ItemLink IL", ".Revision R" }, Outline(tree.Items));

            // Revision S names item K, which the tree does not contain, so Normalize throws;
            // Assert.Throws only passes if the exception is exactly of type Exception.
            tree.Items.Add(new AcquisitionNodeRevision("S", "K"));
            Assert.Throws<Exception>(() => new AcquisitionTreeNormalizer().Normalize(tree));
        }

        [Fact]
        public void LinksIntoAnotherVaultAreRefused()
        {
            foreach (string link in new[] { "ItemLink GUID='IL1'", "RevisionLink GUID='RL1'" })
            {
                // Gives IL1 or RL1 a ChildVaultGUID of OTHER and writes the rows into their own
                // folder, named from the first four characters of the link text ("Item" or
                // "Revi").
                string other = Vaults.Write(Path.Combine(root, link.Substring(0, 4)), Guid.NewGuid().ToString(), Vaults.SourceRows.Replace(link, link + " ChildVaultGUID='OTHER'"));
                AcquisitionTreeBuilder builder = new AcquisitionTreeBuilder(VaultManager.RegisterVault(other, "s"), target);
                Exception e = Assert.Throws<ApplicationException>(() => builder.BuildFromRevisions(new[] { "CMP1R1" }.ToList()));
                // The expected message comes from the element name: "ItemLink" becomes "Item
                // links" and "RevisionLink" becomes "Revision links".
                Assert.Equal(link.Split(' ')[0].Replace("Link", " links") + " to external vaults are not supported.", e.Message);
            }
        }
    }
}
