/*
 * Describes a pad primitive through COM. The first twenty-one members repeat the shared primitive
 * set of IPcbPrimitivesObject in the same order. The pad members after them cover top, middle and
 * bottom shape and X/Y size, hole size, plating, rotation, position, name, pad mode and
 * daisy-chain style, each with a setter. Swap ids, the swapped pad name and the
 * IPcbPrimitivesPad2Object view have no setters declared. Shapes, modes and styles travel as
 * Int32, so byte constants such as MelnotroPadMode widen implicitly and compare without a cast.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// Slots follow declaration order after the three of IUnknown, and a ComImport interface
    /// carries no inherited slots, which is why the shared members appear again here. Adding a
    /// member anywhere except at the end shifts every later slot onto another native function.
    /// Casting an IPcbPrimitivesObject reference to this interface performs QueryInterface with
    /// this GUID and throws InvalidCastException when the object does not support it.
    /// </summary>
    [ComImport, Guid("3FCD93C6-B0C2-499B-A3A9-E0309EC93262"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbPrimitivesPadObject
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






        // PcbPad

        // ReadFunction
        Int32 GetBottomShape();

        // ReadFunction
        Int32 GetBottomXSize();

        // ReadFunction
        Int32 GetBottomYSize();

        // ReadFunction
        Int32 GetDaisyChainStyle();

        // ReadFunction
        Int32 GetHoleSize();

        // ReadFunction
        Int32 GetMiddleShape();

        // ReadFunction
        Int32 GetMiddleXSize();

        // ReadFunction
        Int32 GetMiddleYSize();

        // ReadFunction
        String GetName();

        // ReadFunction
        Int32 GetPadMode();

        // ReadFunction
        bool GetPlated();

        // ReadFunction
        IPcbPrimitivesPad2Object GetPrimitivesPad2Object();

        // ReadFunction
        double GetRotation();

        // ReadFunction
        String GetSwapID_Gate();

        // ReadFunction
        String GetSwapID_Pad();

        // ReadFunction
        String GetSwappedPadName();

        // ReadFunction
        Int32 GetTopShape();

        // ReadFunction
        Int32 GetTopXSize();

        // ReadFunction
        Int32 GetTopYSize();

        // ReadFunction
        Int32 Getx();

        // ReadFunction
        Int32 Gety();

        // WriteFunction
        void SetBottomShape(Int32 argValue);

        // WriteFunction
        void SetBottomXSize(Int32 argValue);

        // WriteFunction
        void SetBottomYSize(Int32 argValue);

        // WriteFunction
        void SetDaisyChainStyle(Int32 argValue);

        // WriteFunction
        void SetHoleSize(Int32 argValue);

        // WriteFunction
        void SetMiddleShape(Int32 argValue);

        // WriteFunction
        void SetMiddleXSize(Int32 argValue);

        // WriteFunction
        void SetMiddleYSize(Int32 argValue);

        // WriteFunction
        void SetName(String argValue);

        // WriteFunction
        void SetPadMode(Int32 argValue);

        // WriteFunction
        void SetPlated(bool argValue);

        // WriteFunction
        void SetRotation(double argValue);

        // WriteFunction
        void SetTopShape(Int32 argValue);

        // WriteFunction
        void SetTopXSize(Int32 argValue);

        // WriteFunction
        void SetTopYSize(Int32 argValue);

        // WriteFunction
        void Setx(Int32 argValue);

        // WriteFunction
        void Sety(Int32 argValue);

    };
}
