/*
 * Declares a COM interface for reading and writing the fields of a track primitive through paired
 * Get and Set methods: two endpoints, width, layer (as an int, a string and a separate V7 int),
 * group numbers, flags and indices. The runtime dispatches each call through the native object's
 * vtable.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// ComImport with this GUID makes the runtime obtain the interface from a COM object by
    /// QueryInterface rather than from a managed implementation.
    /// </summary>
    [ComImport, Guid("3D45E6AC-162E-46E0-90DA-EA77E33F2B2F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbPrimitivesTrackObject
    {
        /// <summary>
        /// Slots follow declaration order after the IUnknown methods, so inserting or reordering
        /// members misroutes every later call.
        /// </summary>
        short GetComponentGroup();
        short GetCoordinateGroup();
        short GetDimensionGroup();
        short GetFlags();
        int GetIndexComponentOwner();
        int GetLayer();
        /// <summary>
        /// With no MarshalAs attribute, COM interop marshals this string as a BSTR.
        /// </summary>
        string GetLayerAsString();
        int GetLayerV7();
        short GetNetGroup();
        short GetPolygonGroup();
        byte GetPrimetiveType();
        void SetComponentGroup(short argValue);
        void SetCoordinateGroup(short argValue);
        void SetDimensionGroup(short argValue);
        void SetFlags(short argValue);
        void SetIndexComponentOwner(int argIndex);
        void SetLayer(int argLayer);
        void SetLayerAsString(string argLayerAsString);
        void SetLayerV7(int argLayer);
        void SetNetGroup(short argValue);
        void SetPolygonGroup(short argValue);
        byte GetSelectionMemoryFlags();
        /// <summary>
        /// A bool on a COM interface method marshals by default as a two-byte VARIANT_BOOL.
        /// </summary>
        bool GetSubnetJumper();
        int GetSubPolyIndex();
        int GetUnionIndex();
        int GetWidth();
        int Getx1();
        int Getx2();
        int Gety1();
        int Gety2();
        void SetSelectionMemoryFlags(byte argValue);
        void SetSubnetJumper(bool argValue);
        void SetSubPolyIndex(int argValue);
        void SetUnionIndex(int argValue);
        void SetWidth(int argValue);
        void Setx1(int argValue);
        void Setx2(int argValue);
        void Sety1(int argValue);
        void Sety2(int argValue);
    };
}
