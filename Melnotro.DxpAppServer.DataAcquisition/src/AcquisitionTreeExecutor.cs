/*
 * Carries out an acquisition tree, copying its item and revision nodes from a source vault into a
 * target vault. Execute runs fixed stages over shared fields. It checks that the tree is non-empty
 * and that every system filter is loaded, makes a random temp folder, resolves each item's target
 * folder to a GUID, builds the source-to-target GUID map and collects disabled filter GUIDs. It
 * then downloads and unzips source revision files into per-revision subfolders, and runs metadata
 * filters followed by data filters, which read that map. Finally AcquisitionScriptBuilder turns
 * the tree and temp folder into a script that is executed on the target vault, and the temp folder
 * is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnotro.Sdk.DxpAppServer;
using System.IO;
using Melnotro.DxpAppServer.DataAcquisition.Filters;
using NLog;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Ionic.Zip;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    public class AcquisitionTreeExecutor
    {
        private AcquisitionTree acquisitionTree;
        private string destFolder;
        private IVault sourceVault;
        private IVault targetVault;
        /// <summary>
        /// Created once per executor, in the VaultFileCache directory under the system temp path,
        /// and bound to the source vault.
        /// </summary>
        private VaultFileCache sourceVaultFileCache;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public AcquisitionTreeExecutor(IVault sourceVault, IVault targetVault)
        {
            this.sourceVault = sourceVault;
            this.targetVault = targetVault;
            this.sourceVaultFileCache = new VaultFileCache(Path.Combine(Path.GetTempPath(), "VaultFileCache"), sourceVault);
        }

        /// <summary>
        /// Maps source GUIDs to target GUIDs for the filters; rebuilt by BuildReplaceDictionary on
        /// each Execute.
        /// </summary>
        Dictionary<string, string> replaceDictionary = new Dictionary<string, string>();
        /// <summary>
        /// GUIDs of filters whose settings mark them disabled; refilled on each Execute.
        /// </summary>
        List<string> disabledFilters = new List<string>();

        public void Execute(AcquisitionTree acquisitionTree)
        {
            this.acquisitionTree = acquisitionTree;

            if (acquisitionTree.Items.Count == 0)
            {
                throw new ApplicationException("Acquisition tree is empty!");
            }

            if (!CheckSystemFilters())
            {
                throw new ApplicationException("Required system filter not loaded!");
            }

            // destFolder is set here and is used by the download, the data filters and the script
            // builder. replaceDictionary and disabledFilters must be filled before either filter
            // pass runs.
            InitializeTempFolder();
            CheckFolders();
            BuildReplaceDictionary();
            InitializeDisabledFilters();

            DownloadRevisionFiles();

            ProcessMetadataFilters();
            ProcessDataFilters();

            targetVault.ExecuteScript(BuildVaultScript());

            try
            {
                // Runs only after the script has executed; a failed delete is logged as a warning
                // and does not fail the acquisition.
                Directory.Delete(destFolder, true);
            }
            catch (Exception e)
            {
                logger.WarnException(string.Format(@"Failed deleting temp acqusition tree folder {0}", destFolder), e);
            }
        }

        /// <summary>
        /// True when each GUID in SystemFiltersGUIDList matches the Guid of a loaded filter, and
        /// also when that list is empty.
        /// </summary>
        private bool CheckSystemFilters()
        {
            foreach (var systemFilterGuid in FilterManager.SystemFiltersGUIDList)
            {
                if (FilterManager.Filters.FirstOrDefault(f => f.Guid == systemFilterGuid) == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Handles Item nodes only. A FolderGUID that holds a backslash path is resolved to the
        /// GUID of its last folder, with missing folders created in the target vault, and written
        /// back so that the node carries a GUID from then on.
        /// </summary>
        private void CheckFolders()
        {
            foreach (AcquisitionNodeAbstract obj in acquisitionTree.Recursive())
            {
                switch (obj.Kind)
                {
                    case AcquisitionNodeKind.Item:

                        AcquisitionNodeItem item = obj as AcquisitionNodeItem;

                        string folder = item.TargetVaultData.FolderGUID;

                        //check folder guid-path
                        if (!AcquisitionServerDefaultsManager.Instance.IsGuid(folder))
                        {
                            // Throws KeyNotFoundException when no default is registered for the
                            // item's content type.
                            folder = AcquisitionServerDefaultsManager.Instance.CreateIfNotExists(folder, item.TargetVaultData.ContentTypeGUID, targetVault);
                        }

                        // An empty FolderGUID, or a path made only of backslashes, resolves to an
                        // empty string and stops the run here.
                        if (string.IsNullOrEmpty(folder))
                        {
                            throw new ApplicationException(
                                    string.Format("Folder is empty for {0}", item.TargetVaultData.HRID));
                        }

                        item.TargetVaultData.FolderGUID = folder;
                        break;
                }
            }
        }

        /// <summary>
        /// Only settings with IsEnabled false are listed, so a filter that has no settings entry is
        /// not treated as disabled.
        /// </summary>
        private void InitializeDisabledFilters()
        {
            disabledFilters.Clear();
            var settings = FilterManager.FilterSettings.Values;
            foreach (AcquisitionFilterSettings setting in settings)
            {
                if (!setting.IsEnabled)
                {
                    disabledFilters.Add(setting.Guid);
                }
            }
        }
        private VaultScript BuildVaultScript()
        {
            AcquisitionScriptBuilder scriptBuilder = new AcquisitionScriptBuilder(targetVault, acquisitionTree, destFolder);
            return scriptBuilder.Build();
        }

        private void InitializeTempFolder()
        {
            // GetRandomFileName gives a random name under the system temp path, so each run gets
            // its own folder.
            destFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(destFolder);
        }

        /// <summary>
        /// Runs enabled data filters per content type over non-acquired revisions. System filters
        /// run even when their settings mark them disabled.
        /// </summary>
        private void ProcessDataFilters()
        {
            var itemsToProcess = new Dictionary<string, List<VaultItemRevision>>();
            GetRevisionsGroupedByContentType(itemsToProcess);

            foreach (KeyValuePair<string, List<VaultItemRevision>> kvp in itemsToProcess)
            {
                // Filters are looked up by the revisions' target content type; a null entry means
                // that type has no data filters and is skipped.
                List<IAcquisitionFilterData> filtersForContenType = FilterManager.DataFilters[kvp.Key];
                if (filtersForContenType == null)
                    continue;

                // Filters run one after another, and each finishes over all revisions of the type
                // before the next one starts.
                foreach (IAcquisitionFilterData filter in filtersForContenType)
                {
                    if (filter.IsSystem || !disabledFilters.Contains(filter.Guid))
                    {
                        ApplyFilterForEachRevisionInParallel(kvp.Value, filter);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one filter over the revisions concurrently, so filter.Process may be called on
        /// several threads at once. A failing revision does not stop the others; every failure is
        /// logged, and once all have finished the first queued exception is rethrown.
        /// </summary>
        private void ApplyFilterForEachRevisionInParallel(List<VaultItemRevision> revisions, IAcquisitionFilterData filter)
        {
            ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();

            // The settings are fetched once, before any revision is processed, and shared by all
            // parallel calls.
            var filterSetting = FilterManager.FilterSettings[filter.Guid];
            Parallel.ForEach(revisions, obj =>
            {
                try
                {
                    filter.Process(new FilterExecutionParameters(replaceDictionary, sourceVault, targetVault, obj, filterSetting), GetRevisionFolder(obj));
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                    logger.ErrorException(string.Format("Error processing filter {0} on {1} files", filter.Name, obj.HRID), ex);
                }
            });

            if (!exceptions.IsEmpty)
                throw exceptions.FirstOrDefault();
        }

        /// <summary>
        /// Per-revision working folder destFolder\&lt;revision GUID&gt;; RevisionDownloader
        /// extracts each revision under destFolder joined with the target object's GUID.
        /// </summary>
        private string GetRevisionFolder(VaultItemRevision obj)
        {
            return Path.Combine(destFolder, obj.GUID);
        }

        /// <summary>
        /// Fills the caller's dictionary with the target revisions of non-acquired revision nodes,
        /// grouped by ContentTypeGUID and kept in tree pre-order within each group.
        /// </summary>
        private void GetRevisionsGroupedByContentType(Dictionary<string, List<VaultItemRevision>> itemsToProcess)
        {
            foreach (AcquisitionNodeAbstract obj in acquisitionTree.Recursive())
            {
                if (obj.State == AcquisitionNodeState.Acquired
                    || obj.Kind != AcquisitionNodeKind.Revision)
                    continue;

                var revisionNode = obj as AcquisitionNodeRevision;
                VaultItemRevision revision = revisionNode.TargetVaultData;
                var contentType = revision.ContentTypeGUID;
                List<VaultItemRevision> typeItems;
                if (!itemsToProcess.TryGetValue(contentType, out typeItems))
                {
                    typeItems = new List<VaultItemRevision>();
                    itemsToProcess.Add(contentType, typeItems);
                }

                typeItems.Add(revision);
            }
        }

        /// <summary>
        /// Metadata filters see every non-acquired node's target object, filter by filter in
        /// FilterManager order. System status is not checked here, unlike data filters.
        /// </summary>
        private void ProcessMetadataFilters()
        {
            // Acquired nodes are left out; only their target objects are passed to the
            // metafilters.
            List<VaultObject> items = new List<VaultObject>();
            foreach (AcquisitionNodeAbstract node in acquisitionTree.Recursive())
            {
                if (node.State == AcquisitionNodeState.Acquired)
                    continue;

                items.Add(node.TargetVaultObject);
            }
            // Shared by every metafilter and object; it passes null for the revision and the
            // filter settings, unlike the per-revision parameters given to data filters.
            IFilterExecutionParameters parameters = new FilterExecutionParameters(replaceDictionary, sourceVault, targetVault, null, null);

            foreach (IAcquisitionFilterMeta metafilter in FilterManager.MetaFilters)
            {
                if (!disabledFilters.Contains(metafilter.Guid))
                {
                    foreach (VaultObject vaultObject in items)
                    {
                        metafilter.ProcessItem(parameters, vaultObject);
                    }
                }
            }
        }

        /// <summary>
        /// Collects source-to-target GUID pairs for the revision nodes, then downloads and extracts
        /// them in parallel into destFolder.
        /// </summary>
        private void DownloadRevisionFiles()
        {
            var revisionDownloader = new RevisionDownloader(destFolder);

            var revisions = new Dictionary<string, string>();
            foreach (AcquisitionNodeAbstract obj in acquisitionTree.Recursive())
            {
                if (obj.Kind == AcquisitionNodeKind.Revision)
                {
                    var node = obj as AcquisitionNodeRevision;

                    // Revisions of this content type, the one AcquisitionServerDefaultsManager
                    // places under [ContentCart]\Components, are not downloaded; the test reads
                    // the source-side content type.
                    if (node.SourceVaultData.ContentTypeGUID == "CB3C11C4-E317-11DF-B822-12313F0024A2")
                        continue;

                    // Dictionary.Add throws ArgumentException if two revision nodes share a source
                    // GUID.
                    revisions.Add(obj.SourceGuid, obj.TargetVaultObject.GUID);
                }
            }

            revisionDownloader.Download(sourceVaultFileCache, revisions);
        }

        /// <summary>
        /// Maps the source vault GUID to the target vault GUID, then maps each item and revision
        /// node's source GUID to its target object's GUID.
        /// </summary>
        private void BuildReplaceDictionary()
        {
            replaceDictionary.Clear();
            replaceDictionary.Add(acquisitionTree.SourceVaultGuid, acquisitionTree.TargetVaultGuid);

            // For this one source vault GUID, a second GUID is also mapped to the target vault.
            if (acquisitionTree.SourceVaultGuid == "B7D15EC3-160A-466F-A46C-7801FE6295A7")
                replaceDictionary.Add("9F0439D8-5E13-4286-B92A-0416224E50A9", acquisitionTree.TargetVaultGuid);

            foreach (AcquisitionNodeAbstract node in acquisitionTree.Recursive())
            {
                switch (node.Kind)
                {
                    case AcquisitionNodeKind.Item:
                    case AcquisitionNodeKind.Revision:
                        // Add throws ArgumentException on a repeated key, such as two nodes with
                        // the same SourceGuid.
                        replaceDictionary.Add(node.SourceGuid, node.TargetVaultObject.GUID);
                        break;
                }
            }
        }

        /// <summary>
        /// Fetches revision archives through the file cache and unpacks each into
        /// destPath\&lt;target GUID&gt;, deleting the archive afterwards.
        /// </summary>
        internal class RevisionDownloader
        {
            private string destPath;

            public RevisionDownloader(string destPath)
            {
                this.destPath = destPath;

                Directory.CreateDirectory(destPath);
            }

            public void Download(VaultFileCache vaultCache, Dictionary<string, string> revisions)
            {
                // Pairs are handled concurrently; an exception from any pair reaches the caller
                // wrapped in an AggregateException.
                Parallel.ForEach(revisions, sourceTargetPair =>
                    {
                        // Example: a pair whose target GUID is T lands at destPath\T\data.zip and
                        // is extracted into destPath\T.
                        string filename = Path.Combine(destPath, sourceTargetPair.Value, "data.zip");
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));

                        //no files downloaded
                        if (!vaultCache.TryGetRevisionFile(sourceTargetPair.Key, filename) && !File.Exists(filename))
                        {
                            throw new ApplicationException("Could not get revision file with VaultFileCache.");
                        }
                        else
                        {
                            ExtractFile(filename);
                        }
                    });
            }

            private void ExtractFile(string filename)
            {
                // The zip is disposed before the delete so that its file handle is released.
                using (ZipFile zip = new ZipFile(filename))
                {
                    zip.ExtractAll(Path.GetDirectoryName(filename));
                }

                File.Delete(filename);
            }
        }
    }
}
