/*
 * Rewrites vault references in footprint library files. For each file it is given with the
 * extension ".PCBLIB", DoProcessFile loads the library through the designer parser. It maps the
 * library vault GUID and each component's vault, item and revision GUIDs through the replacement
 * dictionary, then saves over the original file. Unlike the schematic filters, these lookups are
 * not wrapped in Safe, so a missing key throws straight out of DoProcessFile and the file is not
 * saved.
 */
using System;
using System.Collections.Generic;
using Melnotro.Sdk.FormatToolkit;
using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Vault reference handling in footprint library files
    /// </summary>
    public class VaultLinkReplacerPcbLib : AcquisitionDataFilterFilesAbstract, IAcquisitionFilterData, IAcquisitionFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VaultLinkReplacerPcbLib()
        {
            Guid          = "55698794-F52C-4103-9A5D-4E5EEC8079FE";
            Name          = "PcbLib link replacer";
            Description   = "Replace Vault references in PcbLib.";
            IsSystem      = true;
            SupportedContentTypes.Add("CB09A478-E317-11DF-B822-12313F0024A2");
        }

        protected override void DoProcessFile(IFilterExecutionParameters configuration, string extention, string filename)
        {
            var parser = new MelnotroDesignerParser();
            // The match is case-sensitive, so an extension not spelled exactly ".PCBLIB" falls
            // through and leaves the file untouched.
            switch (extention)
            {
                case ".PCBLIB":
                    IPcbLibraryPublic library;
                    library = parser.LoadPcbLibrary(filename);
                    // An empty GUID stays empty. Any other value must be a dictionary key, or
                    // GetReplacementValue throws.
                    library.SetVaultGuid(configuration.GetReplacementValue( library.GetVaultGuid()));
                    for (int i = 0; i < library.GetComponentsCount(); i++)
                    {
                        var comp = library.GetComponent(i);
                        comp.SetVaultGuid(configuration.GetReplacementValue(comp.GetVaultGuid()));
                        comp.SetItemGuid(configuration.GetReplacementValue(comp.GetItemGuid()));
                        comp.SetItemRevisionGuid(configuration.GetReplacementValue(comp.GetItemRevisionGuid()));
                    }
                    // Writes back to the same path, replacing the original library.
                    parser.SavePcbLibrary(library, filename);
                    break;
            }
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
