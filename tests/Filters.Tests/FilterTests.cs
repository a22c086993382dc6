using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melnotro.DxpAppServer.DataAcquisition.Filters;
using Melnotro.Sdk.DxpAppServer;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// The system data filters of A3, called as the tree executor calls them: one revision's data
    /// folder, the source-to-target GUID dictionary, the two vaults.
    /// </summary>
    public class FilterTests : IDisposable
    {
        const string SourceVault = "5A1C0D2E-0000-4000-8000-000000000001", TargetVault = "7B2D1E3F-0000-4000-8000-000000000002";
        readonly string root = Path.Combine(Path.GetTempPath(), "melnotro-filters-" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<string, string> dictionary = new Dictionary<string, string>
        {
            { SourceVault, TargetVault },
            { "11111111-AAAA-4000-8000-000000000001", "22222222-BBBB-4000-8000-000000000001" },
            { "11111111-AAAA-4000-8000-000000000002", "22222222-BBBB-4000-8000-000000000002" },
        };

        public FilterTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "data", "Sub"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        string Data(string name)
        {
            return Path.Combine(root, "data", name);
        }

        static void Process(IAcquisitionFilterData filter, FilterExecutionParameters parameters, string folder)
        {
            filter.Process(parameters, folder);
        }

        [Fact]
        public void OutJobAndSimModelReplacersRewriteTheReferencesOfTheirOwnFiles()
        {
            string text = "[OutputGroup1]\r\nVaultGUID={0}\r\nItemGUID={1}\r\nRevisionGUID={2}\r\nOther=33333333-CCCC-4000-8000-000000000003\r\n";
            string source = string.Format(text, SourceVault, "11111111-AAAA-4000-8000-000000000001", "11111111-AAAA-4000-8000-000000000002");
            string target = string.Format(text, TargetVault, "22222222-BBBB-4000-8000-000000000001", "22222222-BBBB-4000-8000-000000000002");
            File.WriteAllText(Data("Sub/Release.OutJob"), source);
            File.WriteAllText(Data("Diode.SimModel"), source);

            Process(new VaultLinkReplacerOutJob(), new FilterExecutionParameters(dictionary, null, null), Data(""));
            Assert.Equal(target, File.ReadAllText(Data("Sub/Release.OutJob")));
            Assert.Equal(source, File.ReadAllText(Data("Diode.SimModel")));

            Process(new VaultLinkReplacerSimModel(), new FilterExecutionParameters(dictionary, null, null), Data(""));
            Assert.Equal(target, File.ReadAllText(Data("Diode.SimModel")));
        }

        // A vault folder holding only its vault.xml, and a part catalog folder holding Catalog.xml.
        IVault Vault(string name, string guid, string catalog)
        {
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            new XElement("Vault", new XAttribute("GUID", guid), new XAttribute("HRID", name), new XAttribute("PartCatalogUrl", Path.Combine(root, catalog))).Save(Path.Combine(folder, "vault.xml"));
            return VaultManager.RegisterVault(folder, "session");
        }

        void Catalog(string name, string xml)
        {
            Directory.CreateDirectory(Path.Combine(root, name));
            File.WriteAllText(Path.Combine(root, name, "Catalog.xml"), xml);
        }

        const string Pcl = "VaultGUID=" + SourceVault + "\nItemGUID=S-ITEM\nRevisionGUID=S-REV\nPartGUID=S-M1\nPartGUID=S-M2\nPartGUID=S-M1\n";

        [Fact]
        public void PclFilterMovesTheManufacturerItemsToTheTargetCatalog()
        {
            Catalog("SourceCatalog", @"<PartCatalog>
  <MItem GUID='S-M1' Organization='Acme' SKU='R100' Category='Resistor' Description='100R 0603'>
    <SItem GUID='S-S1' Supplier='Digi' Organization='Digi' SKU='R100-ND' Category='Resistor' Currency='USD' AvailableQuantity='500'>
      <PriceBreak Quantity='1' Price='0.1' /><PriceBreak Quantity='100' Price='0.05' />
    </SItem>
    <SItem GUID='S-S2' Supplier='Mouse' Organization='Mouse' SKU='71-R100' Category='Resistor' Currency='EUR' AvailableQuantity='20'>
      <PriceBreak Quantity='1' Price='0.12' />
    </SItem>
  </MItem>
  <MItem GUID='S-M2' Organization='Acme' SKU='C10' Category='Capacitor' Description='10nF'>
    <SItem GUID='S-S3' Supplier='Digi' Organization='Digi' SKU='C10-ND' Category='Capacitor' Currency='USD' AvailableQuantity='7'>
      <PriceBreak Quantity='1' Price='0.2' />
    </SItem>
  </MItem>
  <MItem GUID='S-M3' Organization='Acme' SKU='L1' Category='Inductor' Description='not in the pcl' />
</PartCatalog>");
            Catalog("TargetCatalog", @"<PartCatalog>
  <MItem GUID='T-M1' Organization='Acme' SKU='R100' Category='Resistor' Description='100R 0603'>
    <SItem GUID='T-S1' Supplier='Digi' Organization='Digi' SKU='R100-ND' Category='Resistor' />
  </MItem>
</PartCatalog>");
            File.WriteAllText(Data("Sub/Part.pcl"), Pcl);
            var revision = new VaultItemRevision { GUID = "T-REV", ItemGUID = "T-ITEM" };
            var parameters = new FilterExecutionParameters(dictionary, Vault("Source", SourceVault, "SourceCatalog"), Vault("Target", TargetVault, "TargetCatalog"), revision);

            Process(new DataAcquisitionPclFilter(), parameters, Data(""));

            var items = XElement.Load(Path.Combine(root, "TargetCatalog", "Catalog.xml")).Elements("MItem").ToList();
            Assert.Equal(new[] { "R100", "C10" }, items.Select(m => (string)m.Attribute("SKU")));
            Assert.Equal(new[] { "Digi", "Mouse" }, items[0].Elements("SItem").Select(s => (string)s.Attribute("Supplier")));
            Assert.Equal("T-S1", (string)items[0].Element("SItem").Attribute("GUID"));
            Assert.Equal(new[] { "C10-ND" }, items[1].Elements("SItem").Select(s => (string)s.Attribute("SKU")));
            Assert.Equal("VaultGUID=" + TargetVault + "\nItemGUID=T-ITEM\nRevisionGUID=T-REV\nPartGUID=T-M1\nPartGUID=" + (string)items[1].Attribute("GUID") + "\n",
                File.ReadAllText(Data("Sub/Part.pcl")).Replace("\r", ""));
        }

        [Fact]
        public void PclFilterLeavesThePclAloneWhenBothVaultsShareTheCatalog()
        {
            File.WriteAllText(Data("Part.pcl"), Pcl);
            var parameters = new FilterExecutionParameters(dictionary, Vault("Source", SourceVault, "Catalog"), Vault("Target", TargetVault, "Catalog"), new VaultItemRevision());

            Process(new DataAcquisitionPclFilter(), parameters, Data(""));

            Assert.Equal(Pcl, File.ReadAllText(Data("Part.pcl")));
        }
    }
}
