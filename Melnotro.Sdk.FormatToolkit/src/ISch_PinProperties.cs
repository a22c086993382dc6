/*
 * Exposes a native pin's electrical value, location, name and indexed parameters to managed code
 * through an IUnknown COM interface bound by slot order.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("D494FDED-B4EF-4B07-8FD1-2CD74936AB64"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISch_PinProperties
    {
        Byte GetElectrical();

        Int32 GetLocationX();

        Int32 GetLocationY();

        String GetName();

        /// <summary>
        /// The index is passed through unchanged and an ISch_Parameter wrapper is returned. The
        /// managed side does not check the index against GetParametersCount.
        /// </summary>
        ISch_Parameter GetParameter(Int32 argIndex);

        Int32 GetParametersCount();

        void SetElectrical(Byte argValue);

        void SetLocationX(Int32 argValue);

        void SetLocationY(Int32 argValue);

        void SetName(String argValue);
    }
}
