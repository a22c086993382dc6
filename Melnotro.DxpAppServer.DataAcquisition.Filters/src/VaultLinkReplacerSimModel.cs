/*
 * Sets up the text substitution filter for SPICE simulation model files. The constructor sets the
 * filter identity, one supported content type and the extension. The explicit interface members
 * forward to the inherited Process and SupportedContentTypes, so the base class does the file
 * handling.
 */
using System;
using System.Collections.Generic;
using Melnotro.Sdk.FormatToolkit;
using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Vault reference handling of spice simulation model files
    /// </summary>
    public class VaultLinkReplacerSimModel : VaultLinkReplacerBinaryReplacer, IAcquisitionFilterData, IAcquisitionFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VaultLinkReplacerSimModel()
        {
            Guid          = "155EE049-E530-42C6-A085-59621E9B44A6";
            Name          = "SimModel link replacer";
            Description   = "Replace Vault references in SimModel.";
            IsSystem      = true;
            SupportedContentTypes.Add("CB8A2ED6-E317-11DF-B822-12313F0024A2");
            
            // Mixed case works here because the extension check upper-cases both the configured
            // and the actual extension.
            FileExtention = ".SimModel";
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
