/*
 * Exposes a PCB library through COM: components by index and count, a version number, four GUID
 * strings that can be read and replaced, and load and save of the library file.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport, Guid("C4D9A1BB-D737-4F8A-9A46-C0E463367CC8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPcbLibraryPublic
    {
        IPcbComponentPublic GetComponent(int argIndex);
        Int32 GetComponentsCount();
        String GetFolderGuid();
        Int32 GetLibraryVersion();
        String GetLifeCycleDefinitionGuid();
        String GetRevisionNamingSchemeGuid();
        String GetVaultGuid();

        /// <summary>
        /// Success is the bool result; native error text comes back through argErrorMsg.
        /// </summary>
        bool LoadFromFile(String argFileName, out String argErrorMsg);
        bool SaveToFile(String argFileName, out String argErrorMsg);

        void SetFolderGuid(String argValue);
        void SetLifeCycleDefinitionGuid(String argValue);
        void SetRevisionNamingSchemeGuid(String argValue);
        void SetVaultGuid(String argValue);
    }
}
