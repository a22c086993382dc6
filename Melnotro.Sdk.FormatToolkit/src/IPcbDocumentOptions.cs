/*
 * Gets and sets four document options through COM as Int32 and bool values.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("8E0AC8AA-6D0F-4B8B-A18F-E895EFDA4CA0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbDocumentOptions
    {
        Int32 GetDisplayUnit();
        bool GetElectricalGridUseAllLayers();
        Int32 GetRouteToolPathLayer();
        Int32 GetDesignatorDisplayMode();

        void SetDisplayUnit(Int32 argValue);
        void SetElectricalGridUseAllLayers(bool argValue);
        /// <summary>
        /// Setter order differs from getter order; COM slots follow declaration order, so keep both
        /// orders as they are.
        /// </summary>
        void SetDesignatorDisplayMode(int argMode);
        void SetRouteToolPathLayer(int argRouteToolPathLayer);
        
    }
}
