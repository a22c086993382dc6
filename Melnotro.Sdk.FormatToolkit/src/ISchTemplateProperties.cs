/*
 * Binds a native template element to a managed COM interface made of the shared general, state and
 * display accessor block plus a file name getter and setter. Like the sibling interfaces, it has
 * no implementation and depends entirely on its slot order and GUID matching the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// The order of attributes inside the brackets does not matter. Guid is listed after
    /// InterfaceType here with the same effect as in the sibling declarations.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
         Guid("4DDA3756-9C64-4764-A7C6-C1FD7420B0B4")]
    public interface ISchTemplateProperties
    {
        UInt16 GetGeneralField();
        
        /// <summary>
        /// Slot positions count from 3 after IUnknown, so this method is slot 4. Moving it would
        /// remap every later call.
        /// </summary>
        UInt16 GetGeneralField2();

        Boolean GetIgnoreOnLoad();

        Int32 GetIndexAtDeletion();

        Int32 GetIndexInSheetForSave();

        Boolean GetIsAccessible();

        Boolean GetIsEditable();

        Int32 GetLongGeneralField();

        Int32 GetLongGeneralField2();

        ISchBasicContainerProperties GetObject(Int32 argIndex);

        Byte GetObjectID();

        Int32 GetObjectsCount();

        Int32 GetOwnerIndexForSave();

        Boolean GetOwnerIndexForSaveAdditionalList();

        void SetGeneralField(UInt16 argValue);
        
        void SetGeneralField2(UInt16 argValue);

        /// <summary>
        /// The Boolean setters take a VARIANT_BOOL on the native side, and the managed bool is
        /// converted at each call.
        /// </summary>
        void SetIgnoreOnLoad(Boolean argValue);

        void SetIndexAtDeletion(Int32 argValue);

        void SetIndexInSheetForSave(Int32 argValue);

        void SetIsAccessible(Boolean argValue);

        void SetIsEditable(Boolean argValue);

        void SetLongGeneralField(Int32 argValue);

        void SetLongGeneralField2(Int32 argValue);

        void SetObjectID(Byte argValue);

        void SetOwnerIndexForSave(Int32 argValue);

        void SetOwnerIndexForSaveAdditionalList(Boolean argValue);

        Int32 GetAreaColor();

        Int32 GetColor();

        Boolean GetCompilationMasked();

        Boolean GetDimmed();

        Boolean GetDisabled();

        Boolean GetDisplayError();

        Boolean GetEnableAddToHotSpots();

        Boolean GetEnableDraw();

        Int32 GetErrorColor();

        Byte GetErrorKind();

        String GetErrorString();

        Boolean GetGraphicallyLocked();

        String GetLiveHighlightValue();

        Byte GetOwnerPartDisplayMode();

        Int32 GetOwnerPartId();

        Boolean GetSelection();

        Byte GetSelectionMemoryFlags();

        Boolean GetThickened();

        Int32 GetUnionIndex();

        void SetAreaColor(Int32 argValue);

        void SetColor(Int32 argValue);

        void SetCompilationMasked(Boolean argValue);

        void SetDimmed(Boolean argValue);

        void SetDisabled(Boolean argValue);

        void SetDisplayError(Boolean argValue);

        void SetEnableAddToHotSpots(Boolean argValue);

        void SetEnableDraw(Boolean argValue);

        void SetErrorColor(Int32 argValue);

        void SetErrorKind(Byte argValue);

        void SetErrorString(String argValue);

        void SetGraphicallyLocked(Boolean argValue);

        void SetLiveHighlightValue(String argValue);

        void SetOwnerPartDisplayMode(Byte argValue);

        void SetOwnerPartId(Int32 argValue);

        void SetSelection(Boolean argValue);

        void SetSelectionMemoryFlags(Byte argValue);

        void SetThickened(Boolean argValue);

        void SetUnionIndex(Int32 argValue);

        /// <summary>
        /// The file name pair takes the last two slots. The value crosses as a BSTR, and a null
        /// string passed to SetFileName arrives as a null BSTR.
        /// </summary>
        String GetFileName();

        void SetFileName(String argValue);
    }
}
