/*
 * Declares the COM vtable for an object with component-level properties. After the shared
 * bookkeeping and display block it exposes descriptions, library and database references, file
 * names and identifier strings, plus kind, part, display-mode, orientation, pin, color and
 * visibility settings. Its own getters form one run sorted by name, and the matching setters
 * follow in the same order, so each property owns two fixed, separated slots. A cast from a
 * runtime callable wrapper queries the attribute's identifier, and every call is dispatched by
 * position.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// The identifier is what QueryInterface receives when a wrapper is cast to this interface; an
    /// object lacking it makes the cast throw InvalidCastException.
    /// </summary>
    [ComImportAttribute]
    [GuidAttribute("6E0FBB2D-189B-442A-8C26-C38206B55E9B")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISchComponentProperties
    {
        /// <summary>
        /// Slots run in declared order after the three IUnknown entries; the shared block must stay
        /// exactly as in the other interfaces here for calls to land correctly.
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
        /// Because getters and setters sit in separate sorted runs, adding a property means
        /// inserting one slot in each run at the native positions. Any insertion shifts every later
        /// slot, including all of the setters.
        /// </summary>
        Byte GetAByte2();
        /// <summary>
        /// Like every string getter here, this copies the returned BSTR into a managed string and
        /// lets the marshaler free the native one.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetAliasAsText();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetComponentDescription();
        /// <summary>
        /// ComponentKind and ComponentKindVersion2 are separate Byte slots, so each carries only 0
        /// through 255, and reading one does not read the other.
        /// </summary>
        Byte GetComponentKind();
        Byte GetComponentKindVersion2();
        /// <summary>
        /// CurrentPartId and PartCount are separate Int32 slots, so any relation between them is
        /// kept by the native object rather than by this declaration.
        /// </summary>
        Int32 GetCurrentPartId();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetDatabaseTableName();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetDBLib();
        /// <summary>
        /// Each bool getter in this block is PreserveSig, so its native return is the result and no
        /// failure code is turned into an exception.
        /// </summary>
        [PreserveSig]
        bool GetDesignatorLocked();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetDesignItemId();
        [PreserveSig]
        bool GetDisplayFieldNames();
        Byte GetDisplayMode();
        Byte GetDisplayModeCount();
        [PreserveSig]
        bool GetIsMirrored();
        /// <summary>
        /// ItemGuid and the other Guid-named members travel as BSTR text rather than System.Guid,
        /// so any parsing or comparison of them is up to the caller.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetItemGuid();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetLibraryPath();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetLibReference();
        Byte GetOrientation();
        [PreserveSig]
        bool GetOverideColors();
        Int32 GetPartCount();
        [PreserveSig]
        bool GetPartIdLocked();
        Int32 GetPinColor();
        [PreserveSig]
        bool GetPinsMoveable();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetRevisionGuid();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetSheetPartFileName();
        [PreserveSig]
        bool GetShowHiddenFields();
        [PreserveSig]
        bool GetShowHiddenPins();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetSourceLibraryName();
        /// <summary>
        /// The three Symbol strings sit between SourceLibraryName and TargetFileName, and their
        /// setters mirror that placement in the setter run.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetSymbolItemGuid();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetSymbolRevisionGuid();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetSymbolVaultGuid();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetTargetFileName();
        /// <summary>
        /// UniqueId is also declared on the designator interface, at a different slot number, so
        /// each interface's call reaches its own native method.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetUniqueId();
        [PreserveSig]
        bool GetUseDBTableName();
        [PreserveSig]
        bool GetUseLibraryName();
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        string GetVaultGuid();
        /// <summary>
        /// The setter run starts here and repeats the getter order exactly; a mismatch would route
        /// each value to a neighbouring property's setter.
        /// </summary>
        void SetAByte2([InAttribute] Byte argValue);
        /// <summary>
        /// The marshaler creates a temporary BSTR for each string argument and frees it after the
        /// call, so the native side must copy any text it keeps.
        /// </summary>
        void SetAliasAsText([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetComponentDescription([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetComponentKind([InAttribute] Byte argValue);
        void SetComponentKindVersion2([InAttribute] Byte argValue);
        void SetCurrentPartId([InAttribute] Int32 argValue);
        void SetDatabaseTableName([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetDBLib([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetDesignatorLocked([InAttribute] bool argValue);
        void SetDesignItemId([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetDisplayFieldNames([InAttribute] bool argValue);
        void SetDisplayMode([InAttribute] Byte argValue);
        void SetDisplayModeCount([InAttribute] Byte argValue);
        void SetIsMirrored([InAttribute] bool argValue);
        void SetItemGuid([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetLibraryPath([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetLibReference([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetOrientation([InAttribute] Byte argValue);
        void SetOverideColors([InAttribute] bool argValue);
        void SetPartCount([InAttribute] Int32 argValue);
        void SetPartIdLocked([InAttribute] bool argValue);
        void SetPinColor([InAttribute] Int32 argValue);
        void SetPinsMoveable([InAttribute] bool argValue);
        void SetRevisionGuid([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetSheetPartFileName([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetShowHiddenFields([InAttribute] bool argValue);
        void SetShowHiddenPins([InAttribute] bool argValue);
        void SetSourceLibraryName([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetSymbolItemGuid([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetSymbolRevisionGuid([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetSymbolVaultGuid([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetTargetFileName([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetUniqueId([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
        void SetUseDBTableName([InAttribute] bool argValue);
        void SetUseLibraryName([InAttribute] bool argValue);
        /// <summary>
        /// SetVaultGuid is the last slot; new members appended after it leave every earlier slot
        /// where it was.
        /// </summary>
        void SetVaultGuid([InAttribute][MarshalAsAttribute(UnmanagedType.BStr)] string argValue);
    }
}
