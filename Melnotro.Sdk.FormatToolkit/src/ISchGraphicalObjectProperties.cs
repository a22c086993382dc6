/*
 * Exposes the properties common to graphical elements as a COM-imported, IUnknown-based interface:
 * the 26 general members followed by the 38 drawing-state members. The same two blocks open the
 * ellipse, arc, error marker and harness interfaces in identical order. Each of those declares the
 * blocks itself rather than inheriting them, so their slots line up with this interface's only
 * because the order is the same.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport]
    [GuidAttribute("0ADE859B-EEFD-4B2E-9E7C-3000F984826F")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]


    public interface ISchGraphicalObjectProperties
       {
             /// <summary>
             /// First method after QueryInterface, AddRef and Release, hence slot 3; keep every
             /// member in this order or native calls hit the wrong entry.
             /// </summary>
             UInt16 GetGeneralField( );
             UInt16 GetGeneralField2( );
             bool GetIgnoreOnLoad( );
             Int32 GetIndexAtDeletion( );
             Int32 GetIndexInSheetForSave( );
             bool GetIsAccessible( );
             bool GetIsEditable( );
             Int32 GetLongGeneralField( );
             Int32 GetLongGeneralField2( );
             ISchBasicContainerProperties GetObject(Int32 argIndex);
             byte GetObjectID( );
             Int32 GetObjectsCount( );
             Int32 GetOwnerIndexForSave( );
             bool GetOwnerIndexForSaveAdditionalList( );
             void SetGeneralField(UInt16 argValue);
             void SetGeneralField2(UInt16 argValue);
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
             /// Slot 29 begins the drawing-state block, 26 slots after the first general member.
             /// </summary>
             Int32 GetAreaColor( );
             Int32 GetColor( );
             bool GetCompilationMasked( );
             bool GetDimmed( );
             bool GetDisabled( );
             bool GetDisplayError( );
             bool GetEnableAddToHotSpots( );
             bool GetEnableDraw( );
             Int32 GetErrorColor( );
             /// <summary>
             /// The error kind, display mode and selection flags are bytes, limited to 0 through
             /// 255; colors are signed 32-bit integers.
             /// </summary>
             byte GetErrorKind( );
             string GetErrorString( );
             bool GetGraphicallyLocked( );
             string GetLiveHighlightValue( );
             byte GetOwnerPartDisplayMode( );
             Int32 GetOwnerPartId( );
             bool GetSelection( );
             byte GetSelectionMemoryFlags( );
             bool GetThickened( );
             Int32 GetUnionIndex( );
             void SetAreaColor(Int32 argValue);
             void SetColor(Int32 argValue);
             void SetCompilationMasked(bool argValue);
             void SetDimmed(bool argValue);
             void SetDisabled(bool argValue);
             void SetDisplayError(bool argValue);
             void SetEnableAddToHotSpots(bool argValue);
             void SetEnableDraw(bool argValue);
             void SetErrorColor(Int32 argValue);
             void SetErrorKind(byte argValue);
             void SetErrorString(string argValue);
             void SetGraphicallyLocked(bool argValue);
             /// <summary>
             /// The live highlight value crosses as a BSTR under default COM string marshaling.
             /// </summary>
             void SetLiveHighlightValue(string argValue);
             void SetOwnerPartDisplayMode(byte argValue);
             void SetOwnerPartId(Int32 argValue);
             void SetSelection(bool argValue);
             void SetSelectionMemoryFlags(byte argValue);
             void SetThickened(bool argValue);
             /// <summary>
             /// Last of 64 members, this setter occupies slot 66.
             /// </summary>
             void SetUnionIndex(Int32 argValue);
}

}
