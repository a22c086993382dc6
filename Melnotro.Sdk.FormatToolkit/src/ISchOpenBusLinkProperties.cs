/*
 * Declares the COM interface for reading and writing a bus link object's properties from managed
 * code. It holds the common run shared with the sibling interfaces, then port-in, port-out and
 * unique-id strings. As with the others, the native vtable is bound by declaration order.
 */
namespace Melnotro.Sdk.FormatToolkit {
    using System;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("16C6B582-63A7-4199-9DE0-DD83B3705F8F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISchOpenBusLinkProperties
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
        /// The strings cross the boundary as COM BSTRs by default. Because PreserveSig is off, a
        /// failing HRESULT from any call here surfaces as an exception instead of a return code.
        /// </summary>
        string GetPortIn();        
        string GetPortOut(); 
        string GetUniqueId(); 
        void SetPortIn(string argValue); 
        void SetPortOut(string argValue); 
        void SetUniqueId(string argValue);
    }
}
