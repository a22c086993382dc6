/*
 * Binds an unmanaged implementation-map object through the IID in its Guid attribute, exposing
 * only the leading object block. Its twenty-six methods are the same, in the same order, as the
 * first twenty-six of each other property interface here, and nothing follows them. Any addition
 * belongs after SetOwnerIndexForSaveAdditionalList so existing slots keep their positions.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit 
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("C9B7F136-5292-4471-A2C4-EBCC8F663A07")]
    public interface ISchImplementationMapProperties
    {
        ushort GetGeneralField();
        ushort GetGeneralField2();
        bool GetIgnoreOnLoad();
        int GetIndexAtDeletion();
        int GetIndexInSheetForSave();
        bool GetIsAccessible();
        bool GetIsEditable();
        int GetLongGeneralField();
        int GetLongGeneralField2();
        /// <summary>
        /// The returned object is a runtime callable wrapper holding a COM reference. The runtime
        /// releases it when the wrapper is collected, unless the caller frees it earlier with
        /// Marshal.ReleaseComObject.
        /// </summary>
        ISchBasicContainerProperties GetObject(int argIndex);
        byte GetObjectID();
        int GetObjectsCount();
        int GetOwnerIndexForSave();
        bool GetOwnerIndexForSaveAdditionalList();
        void SetGeneralField(ushort argValue);
        void SetGeneralField2(ushort argValue);
        void SetIgnoreOnLoad(bool argValue);
        void SetIndexAtDeletion(int argValue);
        void SetIndexInSheetForSave(int argValue);
        void SetIsAccessible(bool argValue);
        void SetIsEditable(bool argValue);
        void SetLongGeneralField(int argValue);
        void SetLongGeneralField2(int argValue);
        void SetObjectID(byte argValue);
        void SetOwnerIndexForSave(int argValue);
        void SetOwnerIndexForSaveAdditionalList(bool argValue);
    }
}
