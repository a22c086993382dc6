/*
 * Rewrites vault references in schematic sheet files. Process walks every file below the data
 * folder, and for each ".SCHDOC" ReplaceLinksInSchDoc loads the document. It maps the sheet's
 * release GUIDs, then every component, sheet symbol and implementation in the flat list, through
 * the replacement dictionary. Each group of lookups runs inside Safe, so a missing key is logged
 * to ErrorList and the remaining groups still run. CheckResults then throws all collected errors
 * before the save, leaving that sheet unchanged on disk and ending Process, so later files are not
 * visited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melnotro.Sdk.FormatToolkit;
using Melnotro.Sdk.DxpAppServer;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Change of the vault reference tags + GUIDs
    /// </summary>
    public class VaultLinkReplacerSchDoc : AcquisitionDataFilterAbstract, IAcquisitionFilterData, IAcquisitionFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VaultLinkReplacerSchDoc()
        {
            Guid          = "E5C70771-6BFE-4999-8554-9F5CF4CE98C6";
            Name          = "Sch link replacer";
            Description   = "Replace Vault references in schematic scheet file.";
            IsSystem      = true;
            SupportedContentTypes.Add("CB55DA5A-E317-11DF-B822-12313F0024A2");
            SupportedContentTypes.Add("864DA83E-1A67-4025-B131-2693EB12AAC6");
        }
        
        public void Process(IFilterExecutionParameters configuration, string dataFolder)
        {
            MelnotroDesignerParser parser = new MelnotroDesignerParser();
            // The search is recursive, and one parser instance is reused for every file.
            foreach(var file in Directory.EnumerateFiles(dataFolder, "*.*", SearchOption.AllDirectories)) 
            {
                // Upper-casing lets ".schdoc" and ".SchDoc" match as well.
                switch (Path.GetExtension(file).ToUpper())
                {
                    case ".SCHDOC" :
                        ReplaceLinksInSchDoc(configuration, parser, file);
                        break;
                }
            }
        }

        private static void ReplaceLinksInSchDoc(IFilterExecutionParameters configuration, MelnotroDesignerParser parser, string file)
        {
            ISchScheetProperties doc;
            doc = parser.LoadSchDocument(file);
            // If a lookup fails partway through, the setters before it have already changed the
            // in-memory document, but CheckResults stops it from being saved.
            configuration.Safe(Path.GetFileName(file), () => { 
                doc.SetReleaseVaultGuid(configuration.GetReplacementValue(doc.GetReleaseVaultGuid()));
                doc.SetReleaseItemGuid(configuration.GetReplacementValue(doc.GetReleaseItemGuid()));
                doc.SetItemRevisionGuid(configuration.GetReplacementValue(doc.GetItemRevisionGuid()));
            });
            for (int i = 0; i < doc.FlatWareHouseCount(); ++i)
            {
                ISchBasicContainerProperties subDoc;
                subDoc = doc.GetFlatWareHouseItem(i);
                // The checks are separate ifs, not else-ifs, so an item implementing more than one
                // of these interfaces goes through each matching branch.
                if (subDoc is ISchComponentProperties)
                {
                    var comp = subDoc as ISchComponentProperties;
                    configuration.Safe(comp.GetDesignItemId(), () => {
                        comp.SetVaultGuid(configuration.GetReplacementValue(comp.GetVaultGuid()));
                        comp.SetItemGuid(configuration.GetReplacementValue(comp.GetItemGuid()));
                        comp.SetRevisionGuid(configuration.GetReplacementValue(comp.GetRevisionGuid()));
                        // These two values are not looked up; they are overwritten with the
                        // current revision and target vault identifiers. The label for the next
                        // Safe call is read after this block, so it already shows the new design
                        // item id.
                        comp.SetDesignItemId(configuration.Revision.HRID);
                        comp.SetSourceLibraryName(configuration.TargetVault.VaultInfo.HRID);
                    });
                    configuration.Safe("Symbol of " + comp.GetDesignItemId(), () =>
                    {
                        comp.SetSymbolVaultGuid(configuration.GetReplacementValue(comp.GetSymbolVaultGuid()));
                        comp.SetSymbolItemGuid(configuration.GetReplacementValue(comp.GetSymbolItemGuid()));
                        comp.SetSymbolRevisionGuid(configuration.GetReplacementValue(comp.GetSymbolRevisionGuid()));
                    });
                }
                if (subDoc is ISchSheetSymbolProperties)
                {
                    var compDeviceSheet = subDoc as ISchSheetSymbolProperties;
                    configuration.Safe(compDeviceSheet.GetDesignItemId(), () =>
                    {
                        compDeviceSheet.SetVaultGuid(configuration.GetReplacementValue(compDeviceSheet.GetVaultGuid()));
                        compDeviceSheet.SetItemGuid(configuration.GetReplacementValue(compDeviceSheet.GetItemGuid()));
                        compDeviceSheet.SetRevisionGuid(configuration.GetReplacementValue(compDeviceSheet.GetRevisionGuid()));
                    });
                }
                if (subDoc is ISchImplementationProperties)
                {

                    var compFootprint = subDoc as ISchImplementationProperties;
                    configuration.Safe(compFootprint.GetModelName(), () =>
                    {
                        compFootprint.SetModelVaultGuid(configuration.GetReplacementValue(compFootprint.GetModelVaultGuid()));
                        compFootprint.SetModelItemGuid(configuration.GetReplacementValue(compFootprint.GetModelItemGuid()));
                        compFootprint.SetModelRevisionGuid(configuration.GetReplacementValue(compFootprint.GetModelRevisionGuid()));
                    });
                }
            }

            // Throws once, with every message recorded so far on its own line, before anything is
            // written.
            configuration.CheckResults();

            parser.SaveSchDocument(doc, file);
        }

        List<string> IAcquisitionFilterData.SupportedContentTypes
        {
            get {
                return base.SupportedContentTypes;
            }
        }
    }
}
