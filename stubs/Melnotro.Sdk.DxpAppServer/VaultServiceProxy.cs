/*
 * Stand-in for the service proxy types of the maker's Vault SDK (Melnotro.Sdk.DxpAppServer.
 * VaultServiceProxy), which cannot be had: the plain, XML-serialisable shapes of vault objects that
 * cross SOAP inside an acquisition tree, and the acquisition pointer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Melnotro.Sdk.DxpAppServer.VaultServiceProxy
{
    public class _StringList : List<string>
    {
    }

    public class ALU_Parameter
    {
        public string HRID;
        public string Value;
    }

    [XmlInclude(typeof(ALU_Item)), XmlInclude(typeof(ALU_ItemRevision)), XmlInclude(typeof(ALU_ItemLink)), XmlInclude(typeof(ALU_ItemRevisionLink)), XmlInclude(typeof(ALU_Folder)), XmlInclude(typeof(ALU_RevisionNamingScheme))]
    public class ALU_Object
    {
        public string GUID;
        public string HRID;
    }

    public class ALU_Item : ALU_Object
    {
        public string ContentTypeGUID;
        public string FolderGUID;
        public string LifeCycleDefinitionGUID;
        public string RevisionNamingSchemeGUID;
        public string Description;
    }

    public class ALU_ItemRevision : ALU_Object
    {
        public string ItemGUID;
        public string ContentTypeGUID;
        public string Comment;
        public string Description;
        public string RevisionId;
        public _StringList RevisionIdLevels;
        public _StringList RevisionIdSeparators;
        public List<ALU_Parameter> RevisionParameters;
    }

    public class ALU_ItemLink : ALU_Object
    {
        public string ParentVaultGUID;
        public string ParentItemGUID;
        public string ChildVaultGUID;
        public string ChildItemGUID;
        public List<ALU_Parameter> LinkParameters;
    }

    public class ALU_ItemRevisionLink : ALU_Object
    {
        public string ParentVaultGUID;
        public string ParentItemRevisionGUID;
        public string ChildVaultGUID;
        public string ChildItemRevisionGUID;
        public string Data;
        public List<ALU_Parameter> LinkParameters;
    }

    public class ALU_Folder : ALU_Object
    {
        public string FolderTypeGUID;
        public string ParentFolderGUID;
    }

    public class ALU_RevisionNamingScheme : ALU_Object
    {
        public string InitialRevisionId;
    }

    /// <summary>
    /// Says that the target object GUID (of kind ObjectType: 0 item, 1 revision, 2 item link,
    /// 3 revision link) was acquired from SourceGUID of the vault SourceVaultGUID.
    /// </summary>
    public class ALU_AcquisitionPointer
    {
        public string GUID;
        public int ObjectType;
        public string SourceVaultGUID;
        public string SourceGUID;
    }

    public class _ALU_AcquisitionPointerList : List<ALU_AcquisitionPointer>
    {
    }
}
