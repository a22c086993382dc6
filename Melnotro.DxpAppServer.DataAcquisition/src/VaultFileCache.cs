using Melnotro.Sdk.DxpAppServer;
using System;
using System.IO;
using System.Net;
using System.Web;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    /// <summary>
    /// Caches revision archives per vault under the cache root, keyed by vault Guid, so revisions
    /// from different vaults never share a folder.
    /// </summary>
    public class VaultFileCache
    {
        public VaultFileCache(string cachePath, IVault vault)
        {
            cacheVaultPath = Path.Combine(cachePath, vault.Guid);
            this.vault = vault;

            if (!Directory.Exists(cacheVaultPath))
            {
                Directory.CreateDirectory(cacheVaultPath);
            }
        }

        public string GetRevisionFile(string revisionGuid)
        {
            string cacheFileName = GetRevisionFileName(revisionGuid);
            // Creates the per-revision folder before any check, so it exists even when the
            // download later fails.
            Directory.CreateDirectory(Path.GetDirectoryName(cacheFileName));

            // Check if the file is in the cache
            // If the file was not cached download it

            if (!RevisionFileExistsInCache(revisionGuid))
            {
                // Get the URL of the file
                string downloadUrl = vault.GetItemRevisionDownloadUrl(revisionGuid);

                // Download the file into the temp directory
                string tmpFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // The download goes to a random temp file first, so a failed or partial transfer
                // never leaves an incomplete archive at the cache path.
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(downloadUrl, tmpFileName);
                }

                // Move the file from the temp directory to the cache directory
                if (!File.Exists(cacheFileName))
                {
                    // If another caller cached the same revision during the download, even between
                    // the check and the move, the existing file is kept and this temp copy is deleted
                    // below.
                    try
                    {
                        File.Move(tmpFileName, cacheFileName);
                    }
                    catch (IOException)
                    {
                        if (!File.Exists(cacheFileName)) throw;
                    }
                }
                File.Delete(tmpFileName);
            }

            return cacheFileName;
        }

        /// <summary>
        /// Throws if the destination already exists, since File.Copy is called without overwrite.
        /// </summary>
        public void GetRevisionFile(string revisionGuid, string destFile)
        {
            // Get file from cache

            string srcFile = GetRevisionFile(revisionGuid);

            // Copy file to destination

            File.Copy(srcFile, destFile);
        }

        public bool TryGetRevisionFile(string revisionGuid, string destFile)
        {
            // Get file from cache

            string srcFile = GetRevisionFile(revisionGuid);

            // Copy file to destination

            try
            {
                // Only the copy is guarded; download errors from GetRevisionFile still propagate,
                // and an existing destination file makes the copy fail.
                File.Copy(srcFile, destFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string GetRevisionFileName(string revisionGuid)
        {
            // Layout is <cache>/<vault>/<revision>/<revision>.zip, one folder per revision.
            return Path.Combine(cacheVaultPath, revisionGuid, revisionGuid + ".zip");
        }

        // Return true if the file is in the cache

        private bool RevisionFileExistsInCache(string revisionGuid)
        {
            return File.Exists(GetRevisionFileName(revisionGuid));
        }

        // Private attributes

        string cacheVaultPath;
        IVault vault;
    }
}
