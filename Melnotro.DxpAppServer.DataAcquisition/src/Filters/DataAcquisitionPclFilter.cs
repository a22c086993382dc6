/*
 * Moves manufacturer part data between part catalogs for the PCL files found in a data folder. The
 * outer filter only declares its identity and supported content type. Each Process call builds a
 * fresh PclFilter, which opens catalog clients for the source and target vaults and then rewrites
 * every *.pcl file under the folder. Each file is stamped with the target vault and the configured
 * item and revision GUIDs. When the two vaults use different catalog URLs, the file's parts are
 * rebuilt in the target catalog from the source's pricing rows, grouped through MItemInfo and
 * SItemInfo, and its part list is replaced with the target GUIDs.
 */
using System;
using System.Collections.Generic;
using Melnotro.Sdk.DxpAppServer;
using System.IO;
using Melnotro.Sdk.DxpAppServer.PartCatalog;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Item migration between part catalogs.
    /// </summary>
    public class DataAcquisitionPclFilter : AcquisitionDataFilterAbstract, IAcquisitionFilterData
    {
        /// <summary>
        /// Registration key of this filter: FilterManager names its settings file ({guid}.xml under
        /// the settings path) and its registry entry after it, and lists it among the system
        /// filters.
        /// </summary>
        public const string ConstPCLFilterGuid = "1FE5F04D-B079-4CCC-9210-56C067144F98";

        /// <summary>
        /// The single supported content type is the key under which FilterManager files this filter
        /// in DataFilters at registration.
        /// </summary>
        public DataAcquisitionPclFilter() : base()
        {
            Guid = ConstPCLFilterGuid;
            Name = "PCL Migration";
            Description = "Moves all manufacturer items from source to target Catalog";
            IsSystem = true;
            SupportedContentTypes.Add("4CA36109-6D59-4C66-8F48-F874769D26CE");
        }


        public void Process(IFilterExecutionParameters configuration, string dataFolder)
        {
            // A new PclFilter per call keeps catalog clients and folder state from carrying over
            // between calls.
            new PclFilter(configuration, dataFolder).Run();
        }

        internal class PclFilter
        {
            PartCatalogClient sourceCatalog;
            PartCatalogClient targetCatalog;
            private IFilterExecutionParameters configuration;
            string dataFolder;


            public PclFilter(IFilterExecutionParameters configuration, string dataFolder)
            {
                this.configuration = configuration;
                this.dataFolder = dataFolder;
                // Both clients are opened here, with each vault's catalog URL and session ID, even
                // when no file ends up needing catalog work.
                InitCatalogClient(this.configuration.SourceVault, this.configuration.TargetVault, out sourceCatalog, out targetCatalog);
            }

            public void Run()
            {
                // Searches subfolders too; files are rewritten one at a time as the lazy
                // enumeration yields them.
                var pclFilesEnumerator = Directory.EnumerateFiles(dataFolder, "*.pcl", SearchOption.AllDirectories);
                foreach (var file in pclFilesEnumerator)
                {
                    ProcessSinglePclFile(file);
                }
            }

            private void ProcessSinglePclFile(string file)
            {
                var pclFile = new Melnotro.Sdk.DxpAppServer.PclFile(file);
                // configuration.Revision must be set here; FilterExecutionParameters leaves it
                // null unless one is given.
                pclFile.VaultGuid = configuration.TargetVault.Guid;
                pclFile.ItemGuid = configuration.Revision.ItemGUID;
                pclFile.RevisionGuid = configuration.Revision.GUID;

                // With the same catalog URL on both sides only the stamping above changes; the
                // file is saved either way and overwrites the original.
                if (configuration.SourceVault.PartCatalogUrl != configuration.TargetVault.PartCatalogUrl) ProcessMItems(pclFile);

                pclFile.SaveToFile(file);
            }

            private void InitCatalogClient(IVault sourceVault, IVault targetVault, out PartCatalogClient sourceCatalog, out PartCatalogClient targetCatalog)
            {
                sourceCatalog = new PartCatalogClient(sourceVault.PartCatalogUrl, sourceVault.SessionID);
                targetCatalog = new PartCatalogClient(targetVault.PartCatalogUrl, targetVault.SessionID);
            }

            private void ProcessMItems(Sdk.DxpAppServer.PclFile pclFile)
            {
                // Yields flat rows, one per price break of a supplier item of a manufacturer item,
                // for the parts listed in the file.
                var pricingDetails = sourceCatalog.GetPricingDetails("", pclFile.PartGuidList);
                var batch = new CATBatchedItemList();
                var miItems = new Dictionary<string, MItemInfo>();

                foreach (var pricingItem in pricingDetails)
                {
                    MItemInfo mi = null;
                    if (!miItems.TryGetValue(pricingItem.MItem_GUID, out mi))
                    {
                        mi = new MItemInfo(pricingItem);
                        miItems.Add(pricingItem.MItem_GUID, mi);
                    }
                    // Rows are folded by manufacturer item GUID, then by supplier item GUID.
                    // Example: rows (M1,S1,break 1), (M1,S1,break 10) and (M1,S2,break 1) give one
                    // MItemInfo M1 holding S1 with two prices and S2 with one. The first row seen
                    // for each GUID supplies its names and SKU.
                    mi.ImportSItem(pricingItem);
                }

                CATBatchedItem bi;
                CATBatchedSItem bsi; 
                foreach (var mi in miItems.Values)
                {
                    // One batched entry per manufacturer item; organization and category names
                    // fill both HRID and Name.
                    bi = new CATBatchedItem();
                    bi.BatchedMItem.MOrganization.HRID = mi.Organization;
                    bi.BatchedMItem.MOrganization.Name = mi.Organization;
                    bi.BatchedMItem.MItemCategory.HRID = mi.Category;
                    bi.BatchedMItem.MItemCategory.Name = mi.Category;
                    bi.BatchedMItem.MItem.SKU = mi.SKU;
                    bi.BatchedMItem.MItem.Description = mi.Description;

                    foreach (var si in mi.SItems.Values)
                    {
                        bsi = new CATBatchedSItem();
                        bsi.SItemCategory.HRID = si.Category;
                        bsi.SItemCategory.Name = si.Category;
                        bsi.Supplier = si.DataSourceName;
                        bsi.SOrganization.HRID = si.Organization;
                        bsi.SOrganization.Name = si.Organization;
                        bsi.SItem.SKU = si.SKU;
                        bi.BatchedSItems.Add(bsi);
                    }

                    batch.Add(bi);
                }

                // Passed by ref, so the list read below is whatever batch holds after the call,
                // not necessarily the one built above.
                targetCatalog.UpsertSupplierInformation(ref batch, new List<string>() {"SkipImmediatePriceUpdate" });

                // The file's part list is replaced outright and ends with one GUID per batched
                // manufacturer item, so a part with no pricing row in the source catalog is
                // dropped.
                pclFile.PartGuidList.Clear();
                foreach(var batchedItem in batch)
                {
                    pclFile.PartGuidList.Add(batchedItem.BatchedMItem.MItem.GUID);
                }
            }

            internal class MItemInfo
            {
                public string Organization;
                public string Category;
                public string SKU;
                public string Description;
                public Dictionary<string, SItemInfo> SItems = new Dictionary<string, SItemInfo>();

                public MItemInfo(CATPricingDetail pricingItem)
                {
                    Organization = pricingItem.MOrganization_Name;
                    Category = pricingItem.MItemCategory_Name;
                    SKU = pricingItem.MItem_SKU;
                    Description = pricingItem.MItem_Description;
                }

                public void ImportSItem(CATPricingDetail pricingItem)
                {
                    SItemInfo si = null;
                    if (!SItems.TryGetValue(pricingItem.SItem_GUID, out si))
                    {
                        si = new SItemInfo(pricingItem);
                        SItems.Add(pricingItem.SItem_GUID, si);
                    }
                    si.ImportPricing(pricingItem);
                }
            }

            internal class SItemInfo
            {
                public string DataSourceName;
                public string Organization;
                public string Category;
                public string SKU;
                public string Description;
                public int AvailbaleQuantity;
                public string Currency;

                /// <summary>
                /// Price per break quantity for this supplier item.
                /// </summary>
                private Dictionary<int, double> prices = new Dictionary<int, double>();

                public SItemInfo(CATPricingDetail pricingItem)
                {
                    DataSourceName = pricingItem.SItemSupplierName;
                    Organization = pricingItem.SOrganization_Name;
                    Category = pricingItem.SItemCategory_Name;
                    SKU = pricingItem.SItem_SKU;
                    Description = pricingItem.SItem_Description;
                    AvailbaleQuantity = pricingItem.SItemHistory_AvailableQuantity;
                    Currency = pricingItem.SItemHistory_Currency;
                }

                internal void ImportPricing(CATPricingDetail pricingItem)
                {
                    // Dictionary.Add throws ArgumentException if the same supplier item brings two
                    // rows with the same break quantity.
                    prices.Add(pricingItem.SItemPricing_BreakQuantity, pricingItem.SItemPricing_Price);
                }
            }


           
        }
    }
}
