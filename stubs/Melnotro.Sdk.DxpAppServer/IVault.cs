/*
 * Stand-in for the vault interface and vault registry of the maker's Vault SDK
 * (Melnotro.Sdk.DxpAppServer), which cannot be had. Behind IVault stands FolderVault, a small
 * working vault kept in a folder (see FolderVault.cs).
 */
using System.Collections.Generic;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;

namespace Melnotro.Sdk.DxpAppServer
{
    public interface IVault
    {
        string Guid { get; }
        string PartCatalogUrl { get; }
        string SessionID { get; }
        VaultInfo VaultInfo { get; }

        string NewGuid();
        VaultFolderList GetFolders(string filter, VaultRequestOptions options = null);
        void AddFolder(VaultFolder folder);
        VaultItemList GetItems(string filter, VaultRequestOptions options);
        VaultItemLinkList GetItemLinks(string filter, VaultRequestOptions options);
        VaultItemRevisionList GetItemRevisions(string filter, VaultRequestOptions options);
        VaultItemRevisionLinkList GetItemRevisionLinks(string filter, VaultRequestOptions options);
        List<VaultLifeCycleDefinition> GetLifeCycleDefinitions(string filter, VaultRequestOptions options);
        List<VaultRevisionNamingScheme> GetRevisionNamingSchemes(string filter, VaultRequestOptions options);
        List<VaultContentType> GetContentTypes(string filter, VaultRequestOptions options);
        _ALU_AcquisitionPointerList GetAcqusitionPointers(string filter);
        string GetItemRevisionDownloadUrl(string revisionGuid);
        void ExecuteScript(VaultScript script);
    }

    public class VaultInfo
    {
        public string HRID { get; set; }
    }

    /// <summary>
    /// The vaults this process has opened, by GUID: ExecuteTree arrives as a separate request and
    /// knows only the GUIDs.
    /// </summary>
    public static class VaultManager
    {
        private static readonly Dictionary<string, IVault> vaults = new Dictionary<string, IVault>();

        /// <summary>Opens the vault at url (a file URL or a folder path) and registers it by its GUID.</summary>
        public static IVault RegisterVault(string url, string session)
        {
            IVault vault = new FolderVault(url, session);
            lock (vaults)
                vaults[vault.Guid] = vault;
            return vault;
        }

        public static IVault CreateVault(string vaultGuid, string session)
        {
            lock (vaults)
            {
                IVault vault;
                if (!vaults.TryGetValue(vaultGuid ?? "", out vault))
                    throw new System.ApplicationException(string.Format("Vault {0} is not registered.", vaultGuid));
                return vault;
            }
        }
    }
}
