/*
 * Replaces colours in schematic sheets, templates and schematic libraries, following the filter's
 * parameter groups. DoProcessFile loads the file with the shared parser, recolours it in memory
 * and saves it back to the same path. When a component overrides colours, its own line, area and
 * pin colours are changed. Otherwise each of its child primitives is recoloured one by one. Each
 * parameter group is parsed on its own into a fill type, an old colour and a new colour. A group
 * without a usable new colour is skipped, and a missing old colour matches any current colour.
 */
using System;
using System.Collections.Generic;

using Melnotro.Sdk.DxpAppServer;
using Melnotro.Sdk.FormatToolkit;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    public class SchSampleColorReplacer : AcquisitionDataFilterFilesAbstract, IAcquisitionFilterData
    {
        #region SchColorFilterFillTypeName
        /// <summary>
        /// FILLTYPE values, compared after the input is upper-cased.
        /// </summary>
        private class SchColorFilterFillTypeName
        {
            public const string Line = "LINE";
            public const string Area = "AREA";
            public const string Pin = "PIN";
            public const string Text = "TEXT";
        }
        #endregion

        #region SchColorFilterFillType
        /// <summary>
        /// Internal fill-type codes. GetFillType returns 0 for a missing or unknown name, and the
        /// Change methods treat 0 as every kind at once.
        /// </summary>
        private class SchColorFilterFillType
        {
            public const byte Line = 1;
            public const byte Area = 2;
            public const byte Pin = 3;
            public const byte Text = 4;
        }
        #endregion

        #region SchColorFilterParamNames
        private class SchColorFilterParamNames
        {
            public const string FillType = "FILLTYPE";
            public const string OldColor = "OLDCOLOR";
            public const string NewColor = "NEWCOLOR";
        }
        #endregion

        /// <summary>
        /// One parser instance is reused for every file this filter instance processes.
        /// </summary>
        MelnotroDesignerParser parser = new MelnotroDesignerParser();

        /// <summary>
        /// Registers the filter's identity and the three content types it accepts.
        /// </summary>
        public SchSampleColorReplacer()
        {
            this.Guid = "13232895-E0FC-4344-86E0-B1B2C82E7681";
            this.Name = "Sample Sch Color Replacer";
            this.Description = "This filter provides simple color replacement for lines, pins, area fills and labels in acquired managed sheet and symbol Items.";
            this.SupportedContentTypes.Add("CB22DA24-E317-11DF-B822-12313F0024A2");
            this.SupportedContentTypes.Add("CB55DA5A-E317-11DF-B822-12313F0024A2");
            this.SupportedContentTypes.Add("864DA83E-1A67-4025-B131-2693EB12AAC6");
        }

        /// <summary>
        /// Extensions must match exactly. Any other extension leaves the file untouched and
        /// unsaved.
        /// </summary>
        protected override void DoProcessFile(IFilterExecutionParameters configuration, string extention, string filename)
        {
            ISchScheetProperties doc;
            ISchLibrary library;

            switch (extention)
            {
                case ".SCHDOC":
                case ".SCHDOT":
                    doc = parser.LoadSchDocument(filename);
                    ProcessDocument(doc, configuration);
                    parser.SaveSchDocument(doc, filename);
                    break;
                case ".SCHLIB":
                    library = parser.LoadSchLibrary(filename);
                    ProcessLibrary(library, configuration);
                    parser.SaveSchLibrary(library, filename);
                    break;
            }
        }

        /// <summary>
        /// Walks the document's flat object list, and only components act as entry points. A
        /// non-component entry is recoloured only when it belongs to a component that does not
        /// override colours.
        /// </summary>
        private void ProcessDocument(ISchScheetProperties doc, IFilterExecutionParameters configuration)
        {
            for (int pwCount = 0; pwCount < doc.FlatWareHouseCount(); pwCount++)
            {
                ISchBasicContainerProperties flatDocObj = doc.GetFlatWareHouseItem(pwCount);

                if (flatDocObj is ISchComponentProperties)
                {
                    ISchComponentProperties compObj = flatDocObj as ISchComponentProperties;
                    if (compObj.GetOverideColors())
                        ProcessComponentObject(ref compObj, configuration.FilterSettings.Params);
                    else
                    {
                        // The child scan starts at the component's own position. It picks out
                        // entries whose saved owner index equals that position, so only entries at
                        // or after the component count as its children.
                        for (int i = pwCount; i < doc.FlatWareHouseCount(); i++)
                        {
                            ISchBasicContainerProperties primitiveObj = doc.GetFlatWareHouseItem(i);
                            if (primitiveObj.GetOwnerIndexForSave() == pwCount)
                                ProcessPrimitiveObject(ref primitiveObj, configuration.FilterSettings.Params);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Library components are reached by index, and null entries are skipped. Children come
        /// straight from the component's own object list rather than through owner indexes.
        /// </summary>
        private void ProcessLibrary(ISchLibrary doc, IFilterExecutionParameters configuration)
        {
            for (int i = 0; i < doc.ComponentsCount(); i++)
            {
                ISchComponentProperties compObj = doc.GetComponentByIndex(i);

                if (compObj == null)
                    continue;

                if (compObj.GetOverideColors())
                    ProcessComponentObject(ref compObj, configuration.FilterSettings.Params);
                else
                {
                    for (int j = 0; j < compObj.GetObjectsCount(); j++)
                    {
                        ISchBasicContainerProperties primitiveObj = compObj.GetObject(j);
                        ProcessPrimitiveObject(ref primitiveObj, configuration.FilterSettings.Params);
                    }
                }
            }
        }

        /// <summary>
        /// Applies each group to the component separately. A group runs only if its NEWCOLOR
        /// parsed, because -1 marks a missing or unparsable value.
        /// </summary>
        private void ProcessComponentObject(ref ISchComponentProperties componentObject,
            List<AcquisitionFilterSettings.AcquisitionFilterParameter> groupFilterParams)
        {
            for (int i = 0; i < groupFilterParams.Count; i++)
            {
                // each group from its own values only
                byte fillType = 0;
                // -1 means no OLDCOLOR was given or it failed to parse, so any current colour is
                // replaced.
                int oldColor = -1;
                int newColor = -1;
                ProcessParams(groupFilterParams[i], ref fillType, ref oldColor, ref newColor);

                if (newColor != -1)
                    ChangeComponentColors(componentObject, ref fillType, ref oldColor, ref newColor);
            }
        }

        private void ProcessPrimitiveObject(ref ISchBasicContainerProperties compPrimitive,
            List<AcquisitionFilterSettings.AcquisitionFilterParameter> groupFilterParams)
        {
            for (int i = 0; i < groupFilterParams.Count; i++)
            {
                // each group from its own values only
                byte fillType = 0;
                int oldColor = -1;
                int newColor = -1;
                ProcessParams(groupFilterParams[i], ref fillType, ref oldColor, ref newColor);
                if (newColor != -1)
                    ChangePrimitivesColors(compPrimitive, ref fillType, ref oldColor, ref newColor);
            }
        }

        /// <summary>
        /// Only graphical objects are recoloured, and all other containers are ignored. With fill
        /// type 0, every branch below runs in turn against the same object.
        /// </summary>
        private static void ChangePrimitivesColors(ISchBasicContainerProperties compPrimitive,
            ref byte fillType, ref int oldColor, ref int newColor)
        {
            if (compPrimitive is ISchGraphicalObjectProperties)
            {
                ISchGraphicalObjectProperties graph = compPrimitive as ISchGraphicalObjectProperties;

                // The LINE branch checks no object kind, so it also recolours the main colour of
                // pins and labels.
                if (fillType == 0 || fillType == SchColorFilterFillType.Line)
                {
                    if (oldColor == -1 || oldColor == graph.GetColor())
                        graph.SetColor(newColor);
                }

                if (fillType == 0 || fillType == SchColorFilterFillType.Area)
                {
                    if (oldColor == -1 || oldColor == graph.GetAreaColor())
                        graph.SetAreaColor(newColor);
                }

                // Object ID 2 is a pin.
                if (fillType == 0 || (fillType == SchColorFilterFillType.Pin && graph.GetObjectID() == MelnotroSchematicObjectType.CodePin))
                {
                    if (oldColor == -1 || oldColor == graph.GetColor())
                        graph.SetColor(newColor);
                }

                // Label is a Graph Object too so extra verification will be required.
                bool labelObject = graph is ISchLabelProperties;

                if ((fillType == 0 || fillType == SchColorFilterFillType.Text) && labelObject != false && (oldColor == -1 || oldColor == graph.GetColor()))
                    graph.SetColor(newColor);
            }
        }

        /// <summary>
        /// Works on the component's own colour set. A TEXT fill type (4) matches none of these
        /// branches, so it leaves an overriding component unchanged.
        /// </summary>
        private static void ChangeComponentColors(ISchComponentProperties componentObject, ref byte fillType, ref int oldColor, ref int newColor)
        {
            if (fillType == 0 || fillType == SchColorFilterFillType.Line)
			{
                if (oldColor == -1 || oldColor == componentObject.GetColor())
                    componentObject.SetColor(newColor);
            }

            if (fillType == 0 || fillType == SchColorFilterFillType.Area)
            {
                if (oldColor == -1 || oldColor == componentObject.GetAreaColor())
                    componentObject.SetAreaColor(newColor);
            }

            if (fillType == 0 || fillType == SchColorFilterFillType.Pin)
            {
                if (oldColor == -1 || oldColor == componentObject.GetPinColor())
                    componentObject.SetPinColor(newColor);
            }
        }

        /// <summary>
        /// Fills the ref outputs from one group's items. If a name appears more than once, the last
        /// item wins, and unknown names are ignored.
        /// </summary>
        private void ProcessParams(AcquisitionFilterSettings.AcquisitionFilterParameter filterParameters, ref byte fillType, ref int oldColor, ref int newColor)
        {
            for (int i = 0; i < filterParameters.Items.Count; i++)
            {
                switch (filterParameters.Items[i].Name.ToUpper())
                {
                    case SchColorFilterParamNames.FillType:
                        fillType = GetFillType(filterParameters.Items[i].Value);
                        break;
                    case SchColorFilterParamNames.OldColor:
                        oldColor = GetColorValue(filterParameters.Items[i].Value);
                        break;
                    case SchColorFilterParamNames.NewColor:
                        newColor = GetColorValue(filterParameters.Items[i].Value);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a bare hex string, for example "FF0000" gives 16711680. AllowHexSpecifier rejects
        /// a "0x" prefix, and any failure, including empty text, null text or overflow, is caught
        /// and turned into -1.
        /// </summary>
        private int GetColorValue(string colorValueStr)
        {
            int colorValue = -1;
            try
            {
                colorValue = Int32.Parse(colorValueStr, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                colorValue = -1;
                return colorValue;
            }

            return colorValue;
        }

        /// <summary>
        /// Maps a name to its code case-insensitively. For example, "pin" gives 3, and any unknown
        /// name gives 0, which means all kinds.
        /// </summary>
        private byte GetFillType(string fillTypeName)
        {
            byte fillType = 0;

            switch (fillTypeName.ToUpper())
            {
                case SchColorFilterFillTypeName.Line:
                    fillType = SchColorFilterFillType.Line;
                    break;
                case SchColorFilterFillTypeName.Area:
                    fillType = SchColorFilterFillType.Area;
                    break;
                case SchColorFilterFillTypeName.Pin:
                    fillType = SchColorFilterFillType.Pin;
                    break;
                case SchColorFilterFillTypeName.Text:
                    fillType = SchColorFilterFillType.Text;
                    break;
            }

            return fillType;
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
