/*
 * Declares the COM interface for reading and writing a bus port's properties from managed code.
 * After the common run come address and data widths, then flags for input, output, select lines
 * and text, then placement values and identifying strings. Members are still laid out as
 * getter-then-setter runs and bound by vtable position.
 */
namespace Melnotro.Sdk.FormatToolkit {
    using System.Runtime.InteropServices;
    using System;

    [ComImport]
    [Guid("357E6128-F24C-4E55-868B-D4D943A6C470")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISchOpenBusPortProperties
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
        /// The port run begins at slot 29, and its nineteen getters precede its nineteen setters,
        /// so SetAddrBase is slot 48.
        /// </summary>
        Int32 GetAddrBase(); 
        Int32 GetAddrDecodeWidth(); 
        Int32 GetAddrMode(); 
        Int32 GetAddrWidth();
        string GetCaption(); 
        Int32 GetDataWidth(); 
        bool GetHasInputData(); 
        bool GetHasOutputData(); 
        bool GetHasSelectLines();
        bool GetHasText(); 
        Int32 GetIndex(); 
        string GetLinkId();  
        Int32 GetNumber(); 
        Int32 GetPortType(); 
        /// <summary>
        /// Position is the only single-precision float in this interface. A double passed to
        /// SetPosition needs an explicit cast, which rounds it to about seven significant digits.
        /// </summary>
        float GetPosition(); 
        string GetPrefix(); 
        Int32 GetSide(); 
        string GetUniqueId(); 
        bool GetZeroDelay(); 
        void SetAddrBase(Int32 argValue); 
        void SetAddrDecodeWidth(Int32 argValue); 
        void SetAddrMode(Int32 argValue); 
        void SetAddrWidth(Int32 argValue); 
        void SetCaption(string argValue);
        void SetDataWidth(Int32 argValue); 
        void SetHasInputData(bool argValue); 
        void SetHasOutputData(bool argValue); 
        void SetHasSelectLines(bool argValue);
        void SetHasText(bool argValue); 
        void SetIndex(Int32 argValue); 
        void SetLinkId(string argValue);
        void SetNumber(Int32 argValue); 
        void SetPortType(Int32 argValue);
        void SetPosition(float argValue); 
        void SetPrefix(string argValue); 
        void SetSide(Int32 argValue); 
        /// <summary>
        /// Same-named methods in sibling interfaces are unrelated slots under different Guids, so a
        /// reference typed as one interface cannot call another's methods without a cast.
        /// </summary>
        void SetUniqueId(string argValue);         
        void SetZeroDelay(bool argValue);
    }
}
