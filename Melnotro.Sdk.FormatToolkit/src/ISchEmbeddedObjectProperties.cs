/*
 * Exposes an embedded object's properties over a COM-imported IUnknown interface that carries only
 * the general fields plus a name, each call reading or writing one native value by vtable slot.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit
{
    [ComImport]
    [GuidAttribute("0FAB25DB-C7D5-470F-A4F3-623055AABC43")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]


    public interface ISchEmbeddedObjectProperties
       {
             UInt16 GetGeneralField( );
             UInt16 GetGeneralField2( );
             bool GetIgnoreOnLoad( );
             Int32 GetIndexAtDeletion( );
             Int32 GetIndexInSheetForSave( );
             bool GetIsAccessible( );
             bool GetIsEditable( );
             Int32 GetLongGeneralField( );
             Int32 GetLongGeneralField2( );
             /// <summary>
             /// Like every method here it uses the default PreserveSig of false, so a failing
             /// HRESULT from the native side is thrown as an exception rather than returned.
             /// </summary>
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
             /// Directly after the 26 general members, the name getter and setter occupy slots 29
             /// and 30.
             /// </summary>
             string GetName( );
             void SetName(string argValue);
}

}
