/*
 * Declares the COM vtable for a text object. After the shared bookkeeping and display block come
 * font, mirroring, mouse-over, justification, orientation, an override display string, a
 * superscript string, the text itself and two sizes, and last the autoposition, hidden and anchor
 * settings. A runtime callable wrapper is cast to it by querying the attribute's identifier, and
 * each member then calls a fixed slot. The designator interface repeats this text block slot for
 * slot and appends more members after it.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// A cast succeeds only if the native object answers QueryInterface for this identifier;
    /// otherwise it throws InvalidCastException.
    /// </summary>
    [ComImportAttribute]
    [GuidAttribute("7020DCD6-693E-4B68-84E1-0BB5F4D56F38")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISchComplexTextProperties
    {
        /// <summary>
        /// Members occupy consecutive vtable slots in declared order, so every line here, including
        /// the shared block, has to match the native order exactly.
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
        /// FontId is an opaque Int32 to managed code; nothing in this declaration maps it to a
        /// font.
        /// </summary>
        Int32 GetFontId();
        /// <summary>
        /// The override flag and the override string are separate slots, so reading or setting both
        /// takes two native calls that this declaration does not couple.
        /// </summary>
        [PreserveSig]
        bool GetIsDisplayStringOverridden();
        [PreserveSig]
        bool GetIsMirrored();
        [PreserveSig]
        bool GetIsMouseOver();
        Byte GetJustification();
        Byte GetOrientation();
        /// <summary>
        /// Each string getter returns a new managed string copied from the native BSTR, which the
        /// marshaler then frees; compare results by value, not by reference.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetOverrideDisplayString();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetSuperscriptString();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetText();
        /// <summary>
        /// XSize and YSize are independent Int32 calls with no managed range check.
        /// </summary>
        Int32 GetXSize();
        Int32 GetYSize();
        void SetFontId([InAttribute] Int32 argValue);
        void SetIsDisplayStringOverridden([InAttribute] bool argValue);
        void SetIsMirrored([InAttribute] bool argValue);
        void SetIsMouseOver([InAttribute] bool argValue);
        void SetJustification([InAttribute] Byte argValue);
        void SetOrientation([InAttribute] Byte argValue);
        void SetOverrideDisplayString([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetSuperscriptString([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        /// <summary>
        /// SetText takes its own temporary BSTR on each call, so the native side keeps the text
        /// only by copying it before the call returns.
        /// </summary>
        void SetText([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetXSize([InAttribute] Int32 argValue);
        void SetYSize([InAttribute] Int32 argValue);
        /// <summary>
        /// This final group follows every setter of the text block; its two anchor values are
        /// Bytes, so only 0 through 255 can be passed.
        /// </summary>
        [PreserveSig]
        bool GetAutoposition();
        [PreserveSig]
        bool GetIsHidden();
        Byte GetTextHorzAnchor();
        Byte GetTextVertAnchor();
        void SetAutoposition([InAttribute] bool argValue);
        void SetIsHidden([InAttribute] bool argValue);
        void SetTextHorzAnchor([InAttribute] Byte argValue);
        void SetTextVertAnchor([InAttribute] Byte argValue);
    }
}
