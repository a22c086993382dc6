/*
 * Exposes the members shared by every primitive through COM: five short group values, flags, the
 * owning component index, the layer as Int32, as string and as a separate V7 Int32, and a
 * primitive type byte with no setter. GetPrimitiveObject and GetDocumentPrimitiveObject return
 * this view.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// Under default COM interop a failing HRESULT from any method is raised as an exception, and
    /// each declared return value is taken from the native out parameter.
    /// </summary>
    [ComImport, Guid("7FA5E749-11B7-4637-8C8A-5995D4650C42"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbPrimitivesObject
    {
        // ReadFunction
        short GetComponentGroup();

        // ReadFunction
        short GetCoordinateGroup();

        // ReadFunction
        short GetDimensionGroup();

        // ReadFunction
        short GetFlags();

        // ReadFunction
        Int32 GetIndexComponentOwner();

        // ReadFunction
        Int32 GetLayer();

        // ReadFunction
        String GetLayerAsString();

        // ReadFunction
        Int32 GetLayerV7();

        // ReadFunction
        short GetNetGroup();

        // ReadFunction
        short GetPolygonGroup();

        // ReadFunction
        byte GetPrimetiveType();

        // WriteFunction
        void SetComponentGroup(short argValue);

        // WriteFunction
        void SetCoordinateGroup(short argValue);

        // WriteFunction
        void SetDimensionGroup(short argValue);

        // WriteFunction
        void SetFlags(short argValue);

        // WriteFunction
        void SetIndexComponentOwner(Int32 argIndex);

        // WriteFunction
        void SetLayer(Int32 argLayer);

        // WriteFunction
        void SetLayerAsString(String argLayerAsString);

        // WriteFunction
        void SetLayerV7(Int32 argLayer);

        // WriteFunction
        void SetNetGroup(short argValue);

        // WriteFunction
        void SetPolygonGroup(short argValue);
    }
}
