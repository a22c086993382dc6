/*
 * Describes an arc primitive through COM. Its first twenty-one members repeat the shared set of
 * IPcbPrimitivesObject in the same order. The arc members after them give two angles as doubles,
 * the centre, radius and line width as Int32, and selection memory flags plus sub-polygon and
 * union indexes, each with a setter.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// Slots are taken in declaration order after the three of IUnknown, and a ComImport interface
    /// gets no slots from a base interface, so the shared members are redeclared rather than
    /// inherited. Moving, removing or inserting a declaration above the last one shifts every later
    /// call to another native function. Casting a primitive obtained as IPcbPrimitivesObject to
    /// this type performs QueryInterface with this GUID and throws InvalidCastException if the
    /// object does not support it.
    /// </summary>
    [ComImport, Guid("D298C4B2-AD80-43A9-954E-76CB633834F5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbPrimitivesArcObject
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






        // PcbArc

        // ReadFunction
        double GetAngle1();

        // ReadFunction
        double GetAngle2();

        // ReadFunction
        Int32 GetLineWidth();

        // ReadFunction
        Int32 GetRadius();

        // ReadFunction
        byte GetSelectionMemoryFlags();

        // ReadFunction
        Int32 GetSubPolyIndex();

        // ReadFunction
        Int32 GetUnionIndex();

        // ReadFunction
        Int32 Getx(); // Center x-value

        // ReadFunction
        Int32 Gety(); // Center y-value

        // WriteFunction
        void SetAngle1(double argValue);

        // WriteFunction
        void SetAngle2(double argValue);

        // WriteFunction
        void SetLineWidth(Int32 argValue);

        // WriteFunction
        void SetRadius(Int32 argValue);

        // WriteFunction
        void SetSelectionMemoryFlags(byte argValue);

        // WriteFunction
        void SetSubPolyIndex(Int32 argValue);

        // WriteFunction
        void SetUnionIndex(Int32 argValue);

        // WriteFunction
        void Setx(Int32 argValue);

        // WriteFunction
        void Sety(Int32 argValue);
    }
}
