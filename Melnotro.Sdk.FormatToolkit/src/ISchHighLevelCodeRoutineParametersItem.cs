/*
 * Gets and sets one routine parameter's identifier, width, and byte-coded type and role.
 * GetParameter on the routine interface returns objects of this type.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit 
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("5C13AC84-336C-47E3-907D-9BF068E0D534")]
    public interface ISchHighLevelCodeRoutineParametersItem
    {
        string GetDataIdentifier();
        byte GetDataType();
        int GetDataWidth();
        byte GetRole();
        void SetDataIdentifier(string argValue);
        void SetDataType(byte argValue);
        void SetDataWidth(int argValue);
        void SetRole(byte argValue);
    }
}
