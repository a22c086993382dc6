/*
 * Declares a COM interface for one native schematic object's properties: the shared bookkeeping
 * and display blocks, then a corner point, fill, line width and transparency, and finally a border
 * toggle. Every member is a Get or Set call forwarded to the native object through its vtable.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    /// <summary>
    /// The GUID is the interface ID that a cast or QueryInterface asks for. Changing it makes casts
    /// on native objects fail with InvalidCastException, even though the method list still matches.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("D4FC8418-7FC6-4C85-A550-E88E5927B407")]
    public interface ISchRichTextDocumentProperties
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
        /// The index is passed straight to the native method with no range check on the managed
        /// side, so handling of an index outside the count is left to the native code.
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

        int GetAreaColor();
        int GetColor();
        bool GetCompilationMasked();
        bool GetDimmed();
        bool GetDisabled();
        bool GetDisplayError();
        bool GetEnableAddToHotSpots();
        bool GetEnableDraw();
        int GetErrorColor();
        byte GetErrorKind();
        string GetErrorString();
        bool GetGraphicallyLocked();
        string GetLiveHighlightValue();
        byte GetOwnerPartDisplayMode();
        int GetOwnerPartId();
        bool GetSelection();
        byte GetSelectionMemoryFlags();
        bool GetThickened();
        int GetUnionIndex();
        void SetAreaColor(int argValue);
        void SetColor(int argValue);
        void SetCompilationMasked(bool argValue);
        void SetDimmed(bool argValue);
        void SetDisabled(bool argValue);
        void SetDisplayError(bool argValue);
        void SetEnableAddToHotSpots(bool argValue);
        void SetEnableDraw(bool argValue);
        void SetErrorColor(int argValue);
        void SetErrorKind(byte argValue);
        void SetErrorString(string argValue);
        void SetGraphicallyLocked(bool argValue);
        void SetLiveHighlightValue(string argValue);
        void SetOwnerPartDisplayMode(byte argValue);
        void SetOwnerPartId(int argValue);
        void SetSelection(bool argValue);
        void SetSelectionMemoryFlags(byte argValue);
        void SetThickened(bool argValue);
        void SetUnionIndex(int argValue);

        /// <summary>
        /// From here the members follow the same order as the matching block of
        /// ISchRoundRectangleProperties, so their slots line up; the two interfaces part only after
        /// SetTransparent.
        /// </summary>
        int GetCornerX();
        int GetCornerY();
        bool GetIsSolid();
        byte GetLineWidth();
        bool GetTransparent();
        void SetCornerX(int argValue);
        void SetCornerY(int argValue);
        void SetIsSolid(bool argValue);
        void SetLineWidth(byte argValue);
        void SetTransparent(bool argValue);

        /// <summary>
        /// This pair sits last, so its vtable slots follow all the others; new members belong after
        /// it to keep existing slots in place.
        /// </summary>
        bool GetShowBorder();
        void SetShowBorder(bool argValue);
    }
}
