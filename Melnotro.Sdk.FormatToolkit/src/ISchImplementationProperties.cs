/*
 * Exposes an unmanaged implementation object through COM. After the shared leading block come the
 * model settings: name, type, description, and item, revision and vault identifiers held as
 * strings. Flags follow for current, integrated and database models, for the component library and
 * for locked datalinks. Datafile links are read-only here, by count and index, and every call goes
 * to the vtable slot given by its declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Melnotro.Sdk.FormatToolkit 
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9156452C-C3D2-4E0A-A4AF-7FF53BF6C3D2")]
    public interface ISchImplementationProperties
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
        bool GetDatabaseDatalinksLocked();
        bool GetDatabaseModel();
        /// <summary>
        /// GetDatafileLink returns an ISchModelDatafileLinkProperties wrapper for the given index.
        /// Neither it nor GetDatafileLinksCount has a setter in this interface.
        /// </summary>
        ISchModelDatafileLinkProperties GetDatafileLink(int argIndex);
        int GetDatafileLinksCount();
        bool GetDatalinksLocked();
        string GetDescription();
        bool GetIntegratedModel();
        bool GetIsCurrent();
        string GetMapAsString();
        /// <summary>
        /// The item, revision and vault GUIDs are strings rather than System.Guid. This interface
        /// passes them through unparsed and enforces no format.
        /// </summary>
        string GetModelItemGuid();
        string GetModelName();
        string GetModelRevisionGuid();
        string GetModelType();
        string GetModelVaultGuid();
        bool GetUseComponentLibrary();
        void SetDatabaseDatalinksLocked(bool argValue);
        void SetDatabaseModel(bool argValue);
        void SetDatalinksLocked(bool argValue);
        void SetDescription(string argValue);
        void SetIntegratedModel(bool argValue);
        void SetIsCurrent(bool argValue);
        /// <summary>
        /// The map is read and written as one string, with no structured form offered here.
        /// </summary>
        void SetMapAsString(string argValue);
        void SetModelItemGuid(string argValue);
        void SetModelName(string argValue);
        void SetModelRevisionGuid(string argValue);
        void SetModelType(string argValue);
        void SetModelVaultGuid(string argValue);
        void SetUseComponentLibrary(bool argValue);
    }
}
