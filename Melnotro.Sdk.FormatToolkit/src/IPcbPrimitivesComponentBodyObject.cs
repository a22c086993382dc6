/*
 * Declares an IUnknown-based COM interface with read and write accessors for a primitive's group
 * values, flags, owning component index and layer; the layer is exposed three ways, as a number,
 * as a string and in a V7 form. The primitive type can be read but has no setter. Because the
 * interface derives only from IUnknown, its declaration order fixes the vtable slots, so
 * reordering, inserting or removing members changes which native function each call reaches. None
 * of the methods uses PreserveSig, so a failing HRESULT surfaces as a .NET exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("2334F592-9BD7-4877-A205-85EE0D567464"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbPrimitivesComponentBodyObject
    {
        // Primitive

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
