/*
 * Moves primitives inside PCB library components from one layer to another, following the filter's
 * parameter groups. DoProcessFile loads a .PCBLIB file through the shared parser and edits it in
 * memory with ProcessLibrary. It then saves the result back to the same path. For every primitive,
 * each parameter group is parsed again by ProcessParams into a primitive type, a designator flag
 * and source and target layers, and ProcessPrimitiveLayer moves the primitive when the source
 * layer matches. Groups run in list order, so a primitive moved by one group can be matched again
 * by a later group that uses the new layer as its source.
 */
using System;
using System.Collections.Generic;

using Melnotro.Sdk.DxpAppServer;
using Melnotro.Sdk.FormatToolkit;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    public class PcbSampleLayerChanger : AcquisitionDataFilterFilesAbstract, IAcquisitionFilterData
    {
        /// <summary>
        /// Marker value that GetPrimitiveType returns for "DESIGNATOR". ProcessParams turns it into
        /// the text type plus a designator flag, so it never reaches a comparison with a real
        /// object type.
        /// </summary>
        private const byte DesignatorObject = 255;

        #region PcbPrimitiveNames
        /// <summary>
        /// Accepted PRIMITIVETYPE values. They are compared after the input is upper-cased, so
        /// "pad" and "Pad" both match PadObject.
        /// </summary>
        private class PcbPrimitiveNames
        {
            public const string ArcObject = "ARC";
            public const string PadObject = "PAD";
            public const string ViaObject = "VIA";
            public const string TrackObject = "TRACK";
            public const string TextObject = "TEXT";
            public const string FillObject = "FILL";
            public const string ComponentBodyObject = "COMPONENTBODY";
            public const string DesignatorObject = "DESIGNATOR";
        }
        #endregion

        #region PcbLayerFilterParamNames
        /// <summary>
        /// Parameter item names, matched case-insensitively because ProcessParams upper-cases each
        /// item name before the switch.
        /// </summary>
        private class PcbLayerFilterParamNames
        {
            public const string PrimitiveName = "PRIMITIVETYPE";
            public const string SourceLayer = "SOURCELAYER";
            public const string TargetLayer = "TARGETLAYER";
        }
        #endregion

        /// <summary>
        /// One parser instance is reused for every file this filter instance processes.
        /// </summary>
        MelnotroDesignerParser parser = new MelnotroDesignerParser();

        public PcbSampleLayerChanger()
        {
            this.Guid = "07D691D0-66DE-4E8F-B70A-0AF17B259C13";
            this.Name = "Sample PCB Layer Changer";
            this.Description = "This filter moves all objects from the Top Overlay layer to the Mechanical 1 layer.";
            this.SupportedContentTypes.Add("CB09A478-E317-11DF-B822-12313F0024A2");
        }

        /// <summary>
        /// The extension is compared as given, so only the exact string ".PCBLIB" is handled. Any
        /// other extension leaves the file untouched and unsaved.
        /// </summary>
        protected override void DoProcessFile(IFilterExecutionParameters configuration, string extention, string filename)
        {
            IPcbLibraryPublic pcbLibrary;

            switch (extention)
            {
                case ".PCBLIB":
                    pcbLibrary = parser.LoadPcbLibrary(filename);
                    ProcessLibrary(pcbLibrary, configuration);
                    // Writes the in-place layer changes over the file that was loaded.
                    parser.SavePcbLibrary(pcbLibrary, filename);
                    break;
            }
        }

        /// <summary>
        /// Tries every parameter group against every primitive of every component. The counts are
        /// read again on each loop pass.
        /// </summary>
        private void ProcessLibrary(IPcbLibraryPublic doc, IFilterExecutionParameters configuration)
        {
            byte primitiveType;
            bool primitiveTextIsDesignator;
            byte startPrimitiveLayer, endPrimitveLayer;

            for (int i = 0; i < doc.GetComponentsCount(); i++)
            {
                IPcbComponentPublic pcbComponent = doc.GetComponent(i);

                for (int j = 0; j < pcbComponent.GetPrimitiveObjectsCount(); j++)
                {
                    IPcbPrimitivesObject primitiveObject = pcbComponent.GetPrimitiveObject(j);
                    for (int k = 0; k < configuration.FilterSettings.Params.Count; k++)
                    {
                        // Values are reset for each group so nothing carries over from the
                        // previous one. A group without SOURCELAYER keeps V6_NoLayer, which
                        // ProcessPrimitiveLayer treats as "any layer".
                        primitiveType = 0;
                        primitiveTextIsDesignator = false;
                        startPrimitiveLayer = MelnotroLayers.V6_NoLayer;
                        endPrimitveLayer = MelnotroLayers.V6_NoLayer;

                        ProcessParams(configuration.FilterSettings.Params[k], ref primitiveType, ref primitiveTextIsDesignator, 
                            ref startPrimitiveLayer, ref endPrimitveLayer);

                        // Check if target layer was defined.
                        if (endPrimitveLayer == MelnotroLayers.V6_NoLayer)
                            continue;

                        // A zero type means PRIMITIVETYPE was missing or not recognised, and the
                        // group then applies to every primitive. For example, a group holding only
                        // TARGETLAYER moves every primitive onto that layer.
                        if (primitiveType != 0)
                        {
                            byte objectPrimitiveType = primitiveObject.GetPrimetiveType();

                            // designator is a special case as it has the same type as other text objects.
                            if (objectPrimitiveType == MelnotroPrimitiveType.TextObject)
                            {
                                // Plain text and designators share one object type, so
                                // GetIsDesignator decides between them. A "TEXT" request moves
                                // only non-designator text, and a "DESIGNATOR" request moves only
                                // designators.
                                IPcbPrimitivesTextObject primitiveTextObject = primitiveObject as IPcbPrimitivesTextObject;

                                // Check that a text was requested and that its designator flag matches.
                                if (primitiveType == MelnotroPrimitiveType.TextObject &&
                                    primitiveTextIsDesignator == primitiveTextObject.GetIsDesignator())
                                    ProcessPrimitiveLayer(primitiveObject, startPrimitiveLayer, endPrimitveLayer);
                            }
                            else
                            {
                                // For non-text objects the type codes must be equal. A "TEXT" or
                                // "DESIGNATOR" request therefore never matches here.
                                if (objectPrimitiveType == primitiveType)
                                  ProcessPrimitiveLayer(primitiveObject, startPrimitiveLayer, endPrimitveLayer);
                            }
                        }
                        else
                        {
                            ProcessPrimitiveLayer(primitiveObject, startPrimitiveLayer, endPrimitveLayer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// V6_NoLayer as the source acts as a wildcard. Otherwise the primitive moves only if it
        /// currently sits on the source layer.
        /// </summary>
        private void ProcessPrimitiveLayer(IPcbPrimitivesObject primitiveObject, byte sourceLayer, byte targetLayer)
        {
            if (sourceLayer == MelnotroLayers.V6_NoLayer || sourceLayer == primitiveObject.GetLayer())
                primitiveObject.SetLayer(targetLayer);
        }

        /// <summary>
        /// Fills the ref outputs from one group's items. If a name appears more than once, the last
        /// item wins, and unknown names are ignored. Convert.ToByte throws on non-numeric text or
        /// values above 255, and that exception leaves DoProcessFile before the save.
        /// </summary>
        private void ProcessParams(AcquisitionFilterSettings.AcquisitionFilterParameter filterParameters,
            ref byte primitiveType, ref bool textIsDesignator, ref byte sourceLayer, ref byte targetLayer)
        {
            for (int i = 0; i < filterParameters.Items.Count; i++)
            {
                switch (filterParameters.Items[i].Name.ToUpper())
                {
                    case PcbLayerFilterParamNames.PrimitiveName:
                        primitiveType = GetPrimitiveType(filterParameters.Items[i].Value);
                        if (primitiveType == DesignatorObject)
                        {
                            primitiveType = MelnotroPrimitiveType.TextObject;
                            textIsDesignator = true;
                        }
                        break;
                    case PcbLayerFilterParamNames.SourceLayer:
                        sourceLayer = Convert.ToByte(filterParameters.Items[i].Value);
                        break;
                    case PcbLayerFilterParamNames.TargetLayer:
                        targetLayer = Convert.ToByte(filterParameters.Items[i].Value);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a type name to its code and returns 0 for unknown names. For example, "via" becomes
        /// "VIA" and maps to ViaObject, while "POLYGON" gives 0, which ProcessLibrary treats as
        /// "all types".
        /// </summary>
        private byte GetPrimitiveType(string primitiveName)
        {
            byte primitiveType = 0;

            switch (primitiveName.ToUpper())
            {
                case PcbPrimitiveNames.ArcObject:
                    primitiveType = MelnotroPrimitiveType.ArcObject;
                	break;
                case PcbPrimitiveNames.PadObject:
                    primitiveType = MelnotroPrimitiveType.PadObject;
                	break;
                case PcbPrimitiveNames.ViaObject:
                    primitiveType = MelnotroPrimitiveType.ViaObject;
                	break;
                case PcbPrimitiveNames.TrackObject:
                    primitiveType = MelnotroPrimitiveType.TrackObject;
                	break;
                case PcbPrimitiveNames.TextObject:
                    primitiveType = MelnotroPrimitiveType.TextObject;
                    break;
                case PcbPrimitiveNames.FillObject:
                    primitiveType = MelnotroPrimitiveType.FillObject;
                    break;
                case PcbPrimitiveNames.ComponentBodyObject:
                    primitiveType = MelnotroPrimitiveType.ComponentBodyObject;
                    break;
                case PcbPrimitiveNames.DesignatorObject:
                    primitiveType = DesignatorObject;
                    break;
            }

            return primitiveType;
        }

        // Explicit members
        void IAcquisitionFilterData.Process(IFilterExecutionParameters configuration, string filePath)
        {
            // The explicit interface members forward to the base class implementations.
            base.Process(configuration, filePath);
        }
        List<string> IAcquisitionFilterData.SupportedContentTypes
        {
            get { return base.SupportedContentTypes; }
        }
    }
}
