/*
 * Reads and writes one memory entry on an unmanaged object, bound by vtable position. Widths and
 * the MAU are int; type, interface and scope are byte codes. Offset and size travel as strings, so
 * any arithmetic on them needs the caller to parse the text first.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit 
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4DDE3954-BA50-4BBE-BD5D-8C3CE2003BAF")]
    public interface ISchHighLevelCodeMemoryPropertiesItem
    {
        int GetAddressWidth();
        string GetBusMode();
        int GetDataWidth();
        byte GetIFace();
        bool GetIsReserved();
        int GetMau();
        byte GetMemType();
        string GetName();
        string GetOffset();
        byte GetScope();
        string GetSize();
        void SetAddressWidth(int argValue);
        void SetBusMode(string argValue);
        void SetDataWidth(int argValue);
        void SetIFace(byte argValue);
        void SetIsReserved(bool argValue);
        void SetMau(int argValue);
        void SetMemType(byte argValue);
        void SetName(string argValue);
        void SetOffset(string argValue);
        void SetScope(byte argValue);
        void SetSize(string argValue);
    }
}
