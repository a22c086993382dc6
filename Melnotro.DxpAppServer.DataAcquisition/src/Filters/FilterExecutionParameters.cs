using System.Collections.Concurrent;
using Melnotro.Sdk.DxpAppServer;
using System.Collections.Generic;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Acquisition filter parameters class inplementation.
    /// </summary>
    public class FilterExecutionParameters : IFilterExecutionParameters
    {
        /// <summary>
        /// Revision and settings may be left null; filters that read Revision or FilterSettings
        /// need the caller to supply them.
        /// </summary>
        public FilterExecutionParameters(Dictionary<string, string> replaceDictionary, IVault sourceVault, IVault targetVault, VaultItemRevision revision = null, AcquisitionFilterSettings settings = null)
        {
            Dictionary = replaceDictionary;
            Revision = revision;
            SourceVault = sourceVault;
            TargetVault = targetVault;
            // Always starts as a fresh thread-safe bag, so filters running in parallel can add
            // errors without locking.
            ErrorList = new ConcurrentBag<string>();
            // Settings can be set only here or by a subclass, as the setter is protected.
            FilterSettings = settings;
        }

        /// <summary>
        /// Gets and sets item and contents relocation guid dictionary.
        /// </summary>
        public Dictionary<string, string> Dictionary { get; set; }

        /// <summary>
        /// Get and sets source vault.
        /// </summary>
        public Melnotro.Sdk.DxpAppServer.IVault SourceVault { get; set; }

        /// <summary>
        /// Gets and sets target vault
        /// </summary>
        public Melnotro.Sdk.DxpAppServer.IVault TargetVault { get; set; }

        /// <summary>
        /// Gets and sets item revision
        /// </summary>
        public VaultItemRevision Revision { get; set; }

        /// <summary>
        /// Gets and sets error list object
        /// </summary>
        public ConcurrentBag<string> ErrorList { get; set; }

        /// <summary>
        /// Gets acquisition filters settings data.
        /// </summary>
        public AcquisitionFilterSettings FilterSettings { get; protected set; }
    }
}
