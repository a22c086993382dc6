/*
 * Rewrites vault references in schematic library files. Process walks every file below the data
 * folder and, for each ".SCHLIB", loads the library and sets its release and property GUIDs and
 * each component's vault, item and revision GUIDs, then checks for errors and saves. When the
 * configuration carries a revision, everything points at the target vault and that one revision.
 * Otherwise each existing GUID is mapped through the replacement dictionary. Lookups run inside
 * Safe, so missing keys are collected, and CheckResults throws before the library is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melnotro.Sdk.FormatToolkit;
using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Change of the vault reference tags + GUIDs in schematic library files
    /// </summary>
    public class VaultLinkReplacerSchLib : AcquisitionDataFilterAbstract, IAcquisitionFilterData, IAcquisitionFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VaultLinkReplacerSchLib()
        {
            Guid          = "A67A8F39-AE0E-4AB4-8914-0D284E73EB8B";
            Name          = "SchLib link replacer";
            Description   = "Replace Vault references in SchLib.";
            IsSystem      = true;
            SupportedContentTypes.Add("CB22DA24-E317-11DF-B822-12313F0024A2");
        }
        
        public void Process(IFilterExecutionParameters configuration, string dataFolder)
        {
            MelnotroDesignerParser parser = new MelnotroDesignerParser();
            foreach(var file in Directory.EnumerateFiles(dataFolder, "*.*", SearchOption.AllDirectories)) 
            {
                switch (Path.GetExtension(file).ToUpper())
                {
                    case ".SCHLIB" :
                        {
                            ISchLibrary library = parser.LoadSchLibrary(file);
                            configuration.Safe(Path.GetFileName(file), () =>
                            {
                                // With a revision present, the values come straight from it and
                                // the target vault, and no dictionary lookup takes place.
                                if (configuration.Revision != null)
                                {
                                    library.SetReleaseVaultGuid(configuration.TargetVault.Guid);
                                    library.SetPropsVaultGuid(configuration.Revision.ItemGUID);
                                    library.SetPropsRevisionGuid(configuration.Revision.GUID);
                                }
                                else
                                {
                                    library.SetReleaseVaultGuid(configuration.GetReplacementValue(library.GetReleaseVaultGuid()));
                                    library.SetPropsVaultGuid(configuration.GetReplacementValue(library.GetPropsVaultGuid()));
                                    library.SetPropsRevisionGuid(configuration.GetReplacementValue(library.GetPropsRevisionGuid()));
                                }
                            });
                            // Each component gets the same treatment. With a revision set, all of
                            // them end up with identical vault, item and revision GUIDs.
                            for (int i = 0; i < library.ComponentsCount(); ++i)
                            {
                                var comp = library.GetComponentByIndex(i);
                                configuration.Safe(comp.GetDesignItemId(), () =>
                                {
                                    if (configuration.Revision != null)
                                    {
                                        comp.SetVaultGuid(configuration.TargetVault.Guid);
                                        comp.SetItemGuid(configuration.Revision.ItemGUID);
                                        comp.SetRevisionGuid(configuration.Revision.GUID);
                                    }
                                    else
                                    {
                                        // An empty GUID stays empty. Any other value must be a
                                        // dictionary key, or the error is logged under this
                                        // component's design item id.
                                        comp.SetVaultGuid(configuration.GetReplacementValue(comp.GetVaultGuid()));
                                        comp.SetItemGuid(configuration.GetReplacementValue(comp.GetItemGuid()));
                                        comp.SetRevisionGuid(configuration.GetReplacementValue(comp.GetRevisionGuid()));
                                    }
                                });
                            }
                            // Errors are checked per library. A failure throws out of Process, so
                            // the failing file is not saved and later files are not visited.
                            configuration.CheckResults();
                            parser.SaveSchLibrary(library, file);
                        }break;
                }
            }
        }

        List<string> IAcquisitionFilterData.SupportedContentTypes
        {
            get {
                return base.SupportedContentTypes;
            }
        }
    }
}
