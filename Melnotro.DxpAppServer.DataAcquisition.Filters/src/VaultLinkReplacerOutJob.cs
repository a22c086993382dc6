/*
 * Sets up the text substitution filter for OutJob files. The constructor sets the filter identity,
 * registers one supported content type and sets the extension that DoProcessFile matches. The
 * explicit interface members forward to the inherited Process and SupportedContentTypes, so
 * callers using IAcquisitionFilterData get the base behaviour.
 */
using System;
using System.Collections.Generic;
using Melnotro.Sdk.FormatToolkit;
using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Vault reference handling of OutJob files
    /// </summary>
    public class VaultLinkReplacerOutJob : VaultLinkReplacerBinaryReplacer, IAcquisitionFilterData, IAcquisitionFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VaultLinkReplacerOutJob()
        {
            Guid          = "B3EFFD98-D36D-4579-89AE-A4DAF67D4D97";
            Name          = "OutJob link replacer";
            Description   = "Replace Vault references in OutJob.";
            IsSystem      = true;
            SupportedContentTypes.Add("DBFEA7B9-79E6-49F3-9107-9C259A6B26DE");
            
            // Compared to each file's extension ignoring case, so files ending in ".OutJob" are
            // also rewritten.
            FileExtention = ".OUTJOB";
        }

        void IAcquisitionFilterData.Process(IFilterExecutionParameters configuration, string dataFolder)
        {
            base.Process(configuration, dataFolder);
        }

        List<string> IAcquisitionFilterData.SupportedContentTypes
        {
            get {
                return base.SupportedContentTypes;
            }
        }
    }
}
