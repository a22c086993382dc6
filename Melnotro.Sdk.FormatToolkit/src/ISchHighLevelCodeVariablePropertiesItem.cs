/*
 * Gets and sets a variable's name, memory name and absolute address, all as strings. Any numeric
 * use of the address needs parsing by the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit 
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("850438B7-2C59-4ACD-9014-4583C3817286")]
    public interface ISchHighLevelCodeVariablePropertiesItem
    {
        string GetAbsoluteAddress();
        string GetMemoryName();
        string GetName();
        void SetAbsoluteAddress(string argValue);
        void SetMemoryName(string argValue);
        void SetName(string argValue);
    }
}
