/*
 * Exposes one component through COM: its name, its item, item revision and vault GUID strings,
 * which can also be replaced, and its primitives, read one at a time by index next to a count.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("40BBDC27-F3FB-4C1E-8DC3-2B3A7DFEFA58")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbComponentPublic
    {
        String GetComponentName();

        String GetItemGuid();

        String GetItemRevisionGuid();

        IPcbPrimitivesObject GetPrimitiveObject(int argIndex);
        Int32 GetPrimitiveObjectsCount();

        String GetVaultGuid();

        // WriteFunction
        void SetItemGuid(String argValue);

        // WriteFunction
        void SetItemRevisionGuid(String argValue);

        // WriteFunction
        void SetVaultGuid(String argValue);

        
    }
}
