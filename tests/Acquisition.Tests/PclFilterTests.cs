/*
 * Runs the PCL filter directly on a .pcl file in a temporary data folder and checks how it
 * rewrites the vault, item and revision lines. Each test instance gets its own temporary root,
 * created in the constructor and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Melnotro.DxpAppServer.DataAcquisition.Filters;
using Melnotro.Sdk.DxpAppServer;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// The PCL filter, called as the tree executor calls it: one revision's data folder, the
    /// source-to-target GUID dictionary, the two vaults (ExecuteTreeTests runs it through the service).
    /// </summary>
    public class PclFilterTests : IDisposable
    {
        const string SourceVault = "5A1C0D2E-0000-4000-8000-000000000001", TargetVault = "7B2D1E3F-0000-4000-8000-000000000002";
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, making a folder name unique to this
        /// instance.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "melnotro-filters-" + Guid.NewGuid().ToString("N"));

        public PclFilterTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "data"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        // A vault folder holding only its vault.xml, naming its part catalog.
        IVault Vault(string name, string guid, string catalog)
        {
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            // The catalog path is only named and never created. Here both vaults name the same
            // root/Catalog.
            new XElement("Vault", new XAttribute("GUID", guid), new XAttribute("HRID", name), new XAttribute("PartCatalogUrl", Path.Combine(root, catalog))).Save(Path.Combine(folder, "vault.xml"));
            return VaultManager.RegisterVault(folder, "session");
        }

        [Fact]
        public void PclFilterNamesTheTargetButKeepsThePartsWhenBothVaultsShareTheCatalog()
        {
            // LF-separated lines naming the source vault and S- identifiers.
            const string pcl = "VaultGUID=" + SourceVault + "\nItemGUID=S-ITEM\nRevisionGUID=S-REV\nPartGUID=S-M1\n";
            string file = Path.Combine(root, "data", "Part.pcl");
            File.WriteAllText(file, pcl);
            // The dictionary maps the source vault GUID to the target's. The given revision
            // supplies the T-REV and T-ITEM values that replace the S- ones.
            var parameters = new FilterExecutionParameters(new Dictionary<string, string> { { SourceVault, TargetVault } },
                Vault("Source", SourceVault, "Catalog"), Vault("Target", TargetVault, "Catalog"), new VaultItemRevision { GUID = "T-REV", ItemGUID = "T-ITEM" });

            ((IAcquisitionFilterData)new DataAcquisitionPclFilter()).Process(parameters, Path.Combine(root, "data"));

            // Only the three header lines change; PartGUID stays S-M1 because both vaults name the
            // same catalog.
            Assert.Equal("VaultGUID=" + TargetVault + "\nItemGUID=T-ITEM\nRevisionGUID=T-REV\nPartGUID=S-M1\n", File.ReadAllText(file));
        }
    }
}
