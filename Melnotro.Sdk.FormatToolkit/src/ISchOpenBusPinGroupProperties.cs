/*
 * Declares the COM interface for reading and writing a bus pin group's properties from managed
 * code. It holds the common run, then designator, harness-type and unique-id strings. The order of
 * the using directives and attributes has no effect; only member order fixes the vtable.
 */
namespace Melnotro.Sdk.FormatToolkit {
    using System.Runtime.InteropServices;
    using System;

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("618F36CE-6FC1-466A-B2A6-0FAC9B2B5BA3")]
    public interface ISchOpenBusPinGroupProperties
    {
        ushort GetGeneralField(); 
        ushort GetGeneralField2(); 
        bool GetIgnoreOnLoad();  
        Int32 GetIndexAtDeletion(); 
        Int32 GetIndexInSheetForSave(); 
        bool GetIsAccessible();  
        bool GetIsEditable(); 
        Int32 GetLongGeneralField(); 
        Int32 GetLongGeneralField2(); 
        ISchBasicContainerProperties GetObject(Int32 argIndex); 
        byte GetObjectID(); 
        Int32 GetObjectsCount(); 
        Int32 GetOwnerIndexForSave(); 
        bool GetOwnerIndexForSaveAdditionalList(); 
        void SetGeneralField(ushort argValue); 
        void SetGeneralField2(ushort argValue); 
        void SetIgnoreOnLoad(bool argValue); 
        void SetIndexAtDeletion(Int32 argValue); 
        void SetIndexInSheetForSave(Int32 argValue); 
        void SetIsAccessible(bool argValue); 
        void SetIsEditable(bool argValue); 
        void SetLongGeneralField(Int32 argValue); 
        void SetLongGeneralField2(Int32 argValue); 
        void SetObjectID(byte argValue);
        void SetOwnerIndexForSave(Int32 argValue); 
        void SetOwnerIndexForSaveAdditionalList(bool argValue); 
        /// <summary>
        /// These six members follow the 26 common members, so GetDesignator sits at slot 29 (the 3
        /// IUnknown slots plus 26).
        /// </summary>
        string GetDesignator();
        string GetHarnessType();
        string GetUniqueId(); 
        void SetDesignator(string argValue); 
        void SetHarnessType(string argValue); 
        void SetUniqueId(string argValue);
    }
}
