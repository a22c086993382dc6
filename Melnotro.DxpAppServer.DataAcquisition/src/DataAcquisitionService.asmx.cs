/*
 * Exposes an ASMX web service that moves data from a source vault to a target vault in two calls.
 * GetAcuisitionData builds a full tree from revision GUIDs, clones and normalizes it, names its
 * revisions and starts caching revision files. ExecuteTree then runs a tree that the client passes
 * back. Both calls resolve sourceVault and targetVault through InitVaults before using them, and
 * the builder, executor and file cache all share those fields. Other methods read and save filter
 * settings and return server defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using Melnotro.Sdk.DxpAppServer;
using Melnotro.DxpAppServer.DataAcquisition.Filters;
using System.IO;
using NLog;

using NLog.Config;
using Melnotro.Classes;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    [WebService(Namespace = "http://melnotro.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class DataAcquisitionService : WebService
    {
        public static NLog.Logger Logger;

        private string targetVaultUrl;
        private IVault sourceVault;
        private IVault targetVault;

        /// <summary>
        /// The NLog global variable CynovioLogPath is set to the configured logs folder before the
        /// logger is fetched. If reading the configuration throws, the system temp folder is used
        /// and the error is logged as fatal.
        /// </summary>
        static DataAcquisitionService()
        {
            string cynovioLogPath = "";
            try
            {
                cynovioLogPath = AppsServerConfigWrapper.Instance.GetDataPath("logs");
                NLog.GlobalDiagnosticsContext.Set("CynovioLogPath", cynovioLogPath);

                Logger = NLog.LogManager.GetCurrentClassLogger();
                Logger.Info("DataAcquisitionService class has been initialized");
            }
            catch (Exception e)
            {
                NLog.GlobalDiagnosticsContext.Set("CynovioLogPath", System.IO.Path.GetTempPath());
                Logger = NLog.LogManager.GetCurrentClassLogger();
                Logger.FatalException("Error initializing preferences", e);
            }
        }

        public DataAcquisitionService()
        {
            // The target vault URL comes from configuration, so callers pass only the source URL.
            targetVaultUrl = AppsServerConfigWrapper.Instance.VaultServiceUrl;

            DataAcquisitionService.Logger.Info("VaultServiceURL {0}", targetVaultUrl);
        }

        [WebMethod(Description = "Returns full and normalized trees for first sprint goals.")]
        public void GetAcuisitionData(string sourceVaultUrl, 
            string sourceVaultGuid, string sourceVaultSession, string targetVaultSession, 
            string[] revisionGuids, out AcquisitionTree fullTree, out AcquisitionTree normalizedTree)
        {
            AcquisitionTree fTree = null;
            AcquisitionTree nTree = null;

            // Registering by URL and session yields each vault's Guid. InitVaults then uses those
            // GUIDs to create the vault objects kept in the fields.
            sourceVault = VaultManager.RegisterVault(sourceVaultUrl, sourceVaultSession);
            targetVault = VaultManager.RegisterVault(targetVaultUrl, targetVaultSession);
            InitVaults(sourceVault.Guid, sourceVaultSession, targetVault.Guid, targetVaultSession);

           
            AcquisitionTreeBuilder builder = new AcquisitionTreeBuilder(sourceVault, targetVault);
            AcquisitionTreeNormalizer normalizer = new AcquisitionTreeNormalizer();

            fTree = builder.BuildFromRevisions(revisionGuids.ToList());
            // The full tree is cloned so that normalization and naming change only the copy, while
            // fullTree keeps the builder's structure.
            nTree = (AcquisitionTree)fTree.Clone();

            normalizer.Normalize(nTree);
            // Names are generated after normalization, and only on the normalized tree.
            builder.GenerateRevisionNames(nTree);

            // Downloads run on background tasks, and this method returns both trees without
            // waiting for them.
            DownloadRevisionIntoCacheForNextStep(nTree);

            fullTree = fTree;
            normalizedTree = nTree;
        }

        [WebMethod(Description = "Start acquiring of given tree.")]
        public void ExecuteTree(
            string sourceVaultSession, string targetVaultSession,
            AcquisitionTree acquisitionTree)
        {
            // Vaults are resolved from the GUIDs carried in the tree plus the caller's sessions,
            // so no URL is needed here.
            InitVaults(acquisitionTree.SourceVaultGuid, sourceVaultSession, acquisitionTree.TargetVaultGuid, targetVaultSession);

            AcquisitionTreeExecutor executor = new AcquisitionTreeExecutor(sourceVault, targetVault);
            executor.Execute(acquisitionTree);
        }


        /// <summary>
        /// Возвращает список настроек фильтров
        /// </summary>
        [WebMethod]
        public List<AcquisitionFilterSettings> GetFilterSettings()
        {
            List<AcquisitionFilterSettings> result = new List<AcquisitionFilterSettings>();
            foreach(AcquisitionFilterSettings filterSettings in FilterManager.FilterSettings.Values)
            {
                // System filters are left out, so only the others reach the client.
                if (!filterSettings.IsSystem)
                    result.Add( filterSettings );
            }
            return result;
        }

        [WebMethod]
        public void SaveFilterSettings(AcquisitionFilterSettings filterSettings)
        {
            AcquisitionFilterSettings oldFilterSettings = null;
            // The incoming settings are matched by Guid and copied into the stored instance
            // through Assign, and then all settings are saved. An unknown Guid throws
            // ApplicationException, and nothing is saved.
            if( FilterManager.FilterSettings.TryGetValue(filterSettings.Guid, out oldFilterSettings) )
            {
                oldFilterSettings.Assign(filterSettings);
                FilterManager.SaveSettings();
            }
            else
                throw new ApplicationException(
                    String.Format("Unknow filter {0} with Guid {1}",
                    filterSettings.Name, filterSettings.Guid));
        }

        [WebMethod]
        public List<AcquisitionServerDefault> GetServerDefaults()
        {
            return AcquisitionServerDefaultsManager.Instance.ServerDefaults;
        }

        [WebMethod]
        public void Test(string data)
        {
            FilterManager.Filters.ToString();
        }
        void InitVaults(
            string sourceVaultGuid, string sourceVaultSession, 
            string targetVaultGuid, string targetVaultSession)
        {
            // Both fields are overwritten on each call, so the last InitVaults call decides which
            // vaults this instance uses.
            sourceVault = VaultManager.CreateVault(sourceVaultGuid, sourceVaultSession);
            targetVault = VaultManager.CreateVault(targetVaultGuid, targetVaultSession);
        }

        void DownloadRevisionIntoCacheForNextStep(AcquisitionTree normalizedTree)
        {
            string cacheFolder = Path.Combine(Path.GetTempPath(), "VaultFileCache");
            // One cache under the system temp folder is shared by every download task started
            // below.
            VaultFileCache vaultFileCache = new VaultFileCache(cacheFolder, sourceVault);

            // Every descendant is walked depth-first. Each qualifying revision is fetched by its
            // SourceGuid on its own task, and any failures stay inside those tasks.
            foreach (var node in normalizedTree.Recursive())
            {
                if ((node.Kind == AcquisitionNodeKind.Revision)
                    && (((AcquisitionNodeRevision)node).SourceVaultData.ContentTypeGUID != "CB3C11C4-E317-11DF-B822-12313F0024A2")) // check for non-schematic revisions
                    System.Threading.Tasks.Task.Factory.StartNew(() => { vaultFileCache.GetRevisionFile(node.SourceGuid); });
            }
        }
    }
}
