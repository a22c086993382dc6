// Stand-in for the part catalog client of the maker's Vault SDK, which cannot be had. A catalog is
// the folder named by its URL (a file URL or a path, relative to the application's folder) holding
// Catalog.xml: manufacturer items (<MItem>) with their supplier items (<SItem>) and price breaks
// (<PriceBreak>), see the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Melnotro.Sdk.DxpAppServer.PartCatalog
{
    public class PartCatalogClient
    {
        // Filters run in parallel over revisions: one catalog file is read or written at a time.
        private static readonly object FileLock = new object();
        private string fileName;

        public PartCatalogClient(string url, string sessionId)
        {
            fileName = Path.Combine(FolderVault.FolderOf(url), "Catalog.xml");
        }

        /// <summary>
        /// One row per price break of each supplier item of each listed manufacturer item, in the
        /// order of the list; unknown GUIDs give no rows. The first argument (always "") is not used.
        /// </summary>
        public List<CATPricingDetail> GetPricingDetails(string filter, List<string> partGuids)
        {
            XElement root;
            lock (FileLock) root = XElement.Load(fileName);
            var result = new List<CATPricingDetail>();
            foreach (var guid in partGuids.Distinct())
            {
                foreach (var m in root.Elements("MItem").Where(e => A(e, "GUID") == guid))
                    foreach (var s in m.Elements("SItem"))
                        foreach (var p in s.Elements("PriceBreak"))
                            result.Add(new CATPricingDetail
                            {
                                MItem_GUID = guid, MOrganization_Name = A(m, "Organization"), MItemCategory_Name = A(m, "Category"),
                                MItem_SKU = A(m, "SKU"), MItem_Description = A(m, "Description"),
                                SItem_GUID = A(s, "GUID"), SItemSupplierName = A(s, "Supplier"), SOrganization_Name = A(s, "Organization"),
                                SItemCategory_Name = A(s, "Category"), SItem_SKU = A(s, "SKU"), SItem_Description = A(s, "Description"),
                                SItemHistory_Currency = A(s, "Currency"), SItemHistory_AvailableQuantity = (int?)s.Attribute("AvailableQuantity") ?? 0,
                                SItemPricing_BreakQuantity = (int)p.Attribute("Quantity"), SItemPricing_Price = (double)p.Attribute("Price")
                            });
            }
            return result;
        }

        /// <summary>
        /// Finds each manufacturer item by organization and SKU, and each of its supplier items by
        /// supplier and SKU, adds what is missing, saves the catalog and writes their GUIDs into
        /// the batch. Prices are not taken over (options are not used).
        /// </summary>
        public void UpsertSupplierInformation(ref CATBatchedItemList batch, List<string> options)
        {
            lock (FileLock)
            {
                var root = XElement.Load(fileName);
                foreach (var bi in batch)
                {
                    var mi = bi.BatchedMItem;
                    var m = Find(root, "MItem", "Organization", mi.MOrganization.Name, mi.MItem.SKU);
                    if (m == null)
                    {
                        m = New("MItem", "Organization", mi.MOrganization.Name, mi.MItem.SKU);
                        m.Add(new XAttribute("Category", mi.MItemCategory.Name ?? ""), new XAttribute("Description", mi.MItem.Description ?? ""));
                        root.Add(m);
                    }
                    mi.MItem.GUID = A(m, "GUID");
                    foreach (var bsi in bi.BatchedSItems)
                    {
                        var s = Find(m, "SItem", "Supplier", bsi.Supplier, bsi.SItem.SKU);
                        if (s == null)
                        {
                            s = New("SItem", "Supplier", bsi.Supplier, bsi.SItem.SKU);
                            s.Add(new XAttribute("Organization", bsi.SOrganization.Name ?? ""), new XAttribute("Category", bsi.SItemCategory.Name ?? ""));
                            m.Add(s);
                        }
                        bsi.SItem.GUID = A(s, "GUID");
                    }
                }
                root.Save(fileName);
            }
        }

        private static string A(XElement e, string name)
        {
            return (string)e.Attribute(name) ?? "";
        }

        private static XElement Find(XElement parent, string element, string owner, string ownerValue, string sku)
        {
            return parent.Elements(element).FirstOrDefault(e => A(e, owner) == (ownerValue ?? "") && A(e, "SKU") == (sku ?? ""));
        }

        private static XElement New(string element, string owner, string ownerValue, string sku)
        {
            return new XElement(element, new XAttribute("GUID", Guid.NewGuid().ToString().ToUpper()),
                new XAttribute(owner, ownerValue ?? ""), new XAttribute("SKU", sku ?? ""));
        }
    }

    public class CATPricingDetail
    {
        public string MItem_GUID, MOrganization_Name, MItemCategory_Name, MItem_SKU, MItem_Description;
        public string SItem_GUID, SItemSupplierName, SOrganization_Name, SItemCategory_Name, SItem_SKU, SItem_Description;
        public string SItemHistory_Currency;
        public int SItemHistory_AvailableQuantity;
        public int SItemPricing_BreakQuantity;
        public double SItemPricing_Price;
    }

    public class CATBatchedItemList : List<CATBatchedItem>
    {
    }

    public class CATBatchedItem
    {
        public CATBatchedMItem BatchedMItem = new CATBatchedMItem();
        public List<CATBatchedSItem> BatchedSItems = new List<CATBatchedSItem>();
    }

    public class CATBatchedMItem
    {
        public CATNamed MOrganization = new CATNamed();
        public CATNamed MItemCategory = new CATNamed();
        public CATItem MItem = new CATItem();
    }

    public class CATBatchedSItem
    {
        public CATNamed SItemCategory = new CATNamed();
        public string Supplier;
        public CATNamed SOrganization = new CATNamed();
        public CATItem SItem = new CATItem();
    }

    public class CATNamed
    {
        public string HRID, Name;
    }

    public class CATItem
    {
        public string GUID, SKU, Description;
    }
}
