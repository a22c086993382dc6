/*
 * Declares the COM vtable for an object holding corner values, fill, line width, transparency and
 * a collapsed flag after the shared bookkeeping and display block. Its slot layout is identical to
 * the collapsible rectangle interface, so code written against one maps call for call onto the
 * other, but a cast still queries only this interface's own identifier. Every member is dispatched
 * by position, so the list order binds each call to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// ComImport marks the interface as already defined natively; the runtime uses the identifier
    /// below when it calls QueryInterface during a cast.
    /// </summary>
    [ComImportAttribute]
    [GuidAttribute("928D97E0-4816-4735-A9BE-665EF69A648C")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISchCompileMaskProperties
    {
        /// <summary>
        /// These first slots are the same on every interface in this document, so if the native
        /// shared block changed, the edit would have to be repeated in each of them to keep the
        /// layouts matched.
        /// </summary>
        UInt16 GetGeneralField();
        UInt16 GetGeneralField2();
        [PreserveSig]
        bool GetIgnoreOnLoad();
        Int32 GetIndexAtDeletion();
        Int32 GetIndexInSheetForSave();
        [PreserveSig]
        bool GetIsAccessible();
        [PreserveSig]
        bool GetIsEditable();
        Int32 GetLongGeneralField();
        Int32 GetLongGeneralField2();
        ISchBasicContainerProperties GetObject([InAttribute] Int32 argIndex);
        Byte GetObjectID();
        /// <summary>
        /// The count comes back through an out parameter after the HRESULT is checked, so a failing
        /// call throws rather than returning a count.
        /// </summary>
        Int32 GetObjectsCount();
        Int32 GetOwnerIndexForSave();
        [PreserveSig]
        bool GetOwnerIndexForSaveAdditionalList();
        void SetGeneralField([InAttribute] UInt16 argValue);
        void SetGeneralField2([InAttribute] UInt16 argValue);
        void SetIgnoreOnLoad([InAttribute] bool argValue);
        void SetIndexAtDeletion([InAttribute] Int32 argValue);
        void SetIndexInSheetForSave([InAttribute] Int32 argValue);
        void SetIsAccessible([InAttribute] bool argValue);
        void SetIsEditable([InAttribute] bool argValue);
        void SetLongGeneralField([InAttribute] Int32 argValue);
        void SetLongGeneralField2([InAttribute] Int32 argValue);
        void SetObjectID([InAttribute] Byte argValue);
        void SetOwnerIndexForSave([InAttribute] Int32 argValue);
        void SetOwnerIndexForSaveAdditionalList([InAttribute] bool argValue);
        Int32 GetAreaColor();
        Int32 GetColor();
        [PreserveSig]
        bool GetCompilationMasked();
        [PreserveSig]
        bool GetDimmed();
        [PreserveSig]
        bool GetDisabled();
        [PreserveSig]
        bool GetDisplayError();
        [PreserveSig]
        bool GetEnableAddToHotSpots();
        [PreserveSig]
        bool GetEnableDraw();
        Int32 GetErrorColor();
        Byte GetErrorKind();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetErrorString();
        [PreserveSig]
        bool GetGraphicallyLocked();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetLiveHighlightValue();
        Byte GetOwnerPartDisplayMode();
        Int32 GetOwnerPartId();
        [PreserveSig]
        bool GetSelection();
        Byte GetSelectionMemoryFlags();
        [PreserveSig]
        bool GetThickened();
        Int32 GetUnionIndex();
        void SetAreaColor([InAttribute] Int32 argValue);
        void SetColor([InAttribute] Int32 argValue);
        void SetCompilationMasked([InAttribute] bool argValue);
        void SetDimmed([InAttribute] bool argValue);
        void SetDisabled([InAttribute] bool argValue);
        void SetDisplayError([InAttribute] bool argValue);
        void SetEnableAddToHotSpots([InAttribute] bool argValue);
        void SetEnableDraw([InAttribute] bool argValue);
        void SetErrorColor([InAttribute] Int32 argValue);
        void SetErrorKind([InAttribute] Byte argValue);
        /// <summary>
        /// The string setters pass a temporary BSTR that the marshaler frees after the call.
        /// </summary>
        void SetErrorString([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetGraphicallyLocked([InAttribute] bool argValue);
        void SetLiveHighlightValue([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetOwnerPartDisplayMode([InAttribute] Byte argValue);
        void SetOwnerPartId([InAttribute] Int32 argValue);
        void SetSelection([InAttribute] bool argValue);
        void SetSelectionMemoryFlags([InAttribute] Byte argValue);
        void SetThickened([InAttribute] bool argValue);
        void SetUnionIndex([InAttribute] Int32 argValue);
        /// <summary>
        /// CornerX and CornerY open this shape block and are set by separate calls, so no single
        /// call updates both values together.
        /// </summary>
        Int32 GetCornerX();
        Int32 GetCornerY();
        [PreserveSig]
        bool GetIsSolid();
        Byte GetLineWidth();
        [PreserveSig]
        bool GetTransparent();
        void SetCornerX([InAttribute] Int32 argValue);
        void SetCornerY([InAttribute] Int32 argValue);
        void SetIsSolid([InAttribute] bool argValue);
        void SetLineWidth([InAttribute] Byte argValue);
        void SetTransparent([InAttribute] bool argValue);
        /// <summary>
        /// GetCollapsed and SetCollapsed are the final two slots, matching the rectangle interface
        /// position for position.
        /// </summary>
        [PreserveSig]
        bool GetCollapsed();
        void SetCollapsed([InAttribute] bool argValue);
    }
}
