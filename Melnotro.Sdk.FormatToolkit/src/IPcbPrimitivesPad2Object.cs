/*
 * Reads and writes a pad's hole and per-layer stack settings through COM; GetPrimitivesPad2Object
 * on IPcbPrimitivesPadObject returns this interface. The five settings without a layer parameter
 * apply to the whole pad, while each stack getter takes a layer and each stack setter takes that
 * layer first and the value second.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("FA3F4AE2-EE66-4390-9B16-81CAD71F676B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbPrimitivesPad2Object
    {
        Int32 GetDrillType();
        Double GetHoleRotation();
        Int32 GetHoleType();
        Int32 GetHoleWidth();
        Boolean GetOverrideRequired();
        /// <summary>
        /// Layer numbers pass through as plain Int32; the managed side does no range check.
        /// </summary>
        Int32 GetOverrideStackShape(Int32 argLayer);
        Int32 GetStackCRPct(Int32 argLayer);
        Int32 GetStackShape(Int32 argLayer);
        Int32 GetStackSizeX(Int32 argLayer);
        Int32 GetStackSizeY(Int32 argLayer);
        Int32 GetXPadOffset(Int32 argLayer);
        Int32 GetYPadOffset(Int32 argLayer);

        void SetDrillType(Int32 argValue);
        void SetHoleRotation(Double argValue);
        void SetHoleType(Int32 argValue);
        void SetHoleWidth(Int32 argValue);
        void SetOverrideRequired(Boolean argValue);
        void SetOverrideStackShape(Int32 argLayer, Int32 argValue);
        void SetStackCRPct(Int32 argLayer, Int32 argValue);
        void SetStackShape(Int32 argLayer, Int32 argValue);
        void SetStackSizeX(Int32 argLayer, Int32 argValue);
        void SetStackSizeY(Int32 argLayer, Int32 argValue);
        void SetXPadOffset(Int32 argLayer, Int32 argValue);
        void SetYPadOffset(Int32 argLayer, Int32 argValue);
    }
}
