/*
 * Stand-in for the object model of the maker's Vault SDK (Melnotro.Sdk.DxpAppServer), which cannot
 * be had: vault objects, their lists and request options, and the helpers the data acquisition
 * service calls. Each object casts to and from its VaultServiceProxy shape (ALU_*).
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;

namespace Melnotro.Sdk.DxpAppServer
{
    public class VaultObject
    {
        public string GUID { get; set; }
        public string HRID { get; set; }

        internal static string NewGuid()
        {
            return System.Guid.NewGuid().ToString().ToUpperInvariant();
        }

        public virtual void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_Object();
            alu.GUID = GUID;
            alu.HRID = HRID;
        }

        public virtual void CastFromALU(ALU_Object alu)
        {
            GUID = alu.GUID;
            HRID = alu.HRID;
        }
    }

    public class VaultItem : VaultObject
    {
        public VaultItem() { }

        public VaultItem(string hrid, string contentTypeGuid, string folderGuid, string lifeCycleDefinitionGuid, string revisionNamingSchemeGuid, bool newGuid)
        {
            if (newGuid) GUID = NewGuid();
            HRID = hrid;
            ContentTypeGUID = contentTypeGuid;
            FolderGUID = folderGuid;
            LifeCycleDefinitionGUID = lifeCycleDefinitionGuid;
            RevisionNamingSchemeGUID = revisionNamingSchemeGuid;
        }

        public string ContentTypeGUID { get; set; }
        public string FolderGUID { get; set; }
        public string LifeCycleDefinitionGUID { get; set; }
        public string RevisionNamingSchemeGUID { get; set; }
        public string Description { get; set; }
        public VaultItemRevisionList Revisions { get; set; }
        /// <summary>Put on the item by GetItems when asked for IncludeEffectiveLatestItemRevision.</summary>
        internal VaultItemRevision EffectiveLatestRevision;

        public override void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_Item();
            base.CastToALU(ref alu);
            ALU_Item a = (ALU_Item)alu;
            a.ContentTypeGUID = ContentTypeGUID; a.FolderGUID = FolderGUID; a.LifeCycleDefinitionGUID = LifeCycleDefinitionGUID;
            a.RevisionNamingSchemeGUID = RevisionNamingSchemeGUID; a.Description = Description;
        }

        public override void CastFromALU(ALU_Object alu)
        {
            base.CastFromALU(alu);
            ALU_Item a = (ALU_Item)alu;
            ContentTypeGUID = a.ContentTypeGUID; FolderGUID = a.FolderGUID; LifeCycleDefinitionGUID = a.LifeCycleDefinitionGUID;
            RevisionNamingSchemeGUID = a.RevisionNamingSchemeGUID; Description = a.Description;
        }
    }

    public class VaultItemRevision : VaultObject
    {
        public string ItemGUID { get; set; }
        public string ContentTypeGUID { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
        public string RevisionId { get; set; }
        public _StringList RevisionIdLevels { get; set; }
        public _StringList RevisionIdSeparators { get; set; }
        public VaultItemRevisionParameterList RevisionParameters { get; set; }

        public VaultItemRevision()
        {
            RevisionIdLevels = new _StringList();
            RevisionIdSeparators = new _StringList();
            RevisionParameters = new VaultItemRevisionParameterList();
        }

        /// <summary>A new item's first revision: the scheme's initial revision ID.</summary>
        public void InitRevisionID(VaultRevisionNamingScheme scheme)
        {
            SetRevisionId(scheme.InitialRevisionId);
        }

        /// <summary>The ID after the previous revision's: its last level counts up (1, 2 ... 9, 10; A ... Z, AA).</summary>
        public void SetNextRevisionID(VaultRevisionNamingScheme scheme, VaultItemRevision previous)
        {
            if (previous == null)
            {
                InitRevisionID(scheme);
                return;
            }
            SetRevisionId(previous.RevisionId);
            int last = RevisionIdLevels.Count - 1;
            RevisionIdLevels[last] = NextLevel(RevisionIdLevels[last]);
            StringBuilder id = new StringBuilder();
            for (int i = 0; i < RevisionIdLevels.Count; i++)
                id.Append(RevisionIdLevels[i]).Append(i < RevisionIdSeparators.Count ? RevisionIdSeparators[i] : "");
            RevisionId = id.ToString();
        }

        /// <summary>Levels are the runs of letters and digits, separators what stands between them.</summary>
        internal void SetRevisionId(string id)
        {
            RevisionId = id;
            RevisionIdLevels = new _StringList();
            RevisionIdSeparators = new _StringList();
            string[] parts = Regex.Split(id ?? "", "([^A-Za-z0-9]+)");
            for (int i = 0; i < parts.Length; i++)
                (i % 2 == 0 ? RevisionIdLevels : RevisionIdSeparators).Add(parts[i]);
        }

        private static string NextLevel(string level)
        {
            char[] c = level.ToCharArray();
            for (int i = c.Length - 1; i >= 0; i--)
            {
                if (c[i] == '9') c[i] = '0';
                else if (c[i] == 'Z') c[i] = 'A';
                else if (c[i] == 'z') c[i] = 'a';
                else { c[i]++; return new string(c); }
            }
            return (char.IsDigit(level[0]) ? "1" : level.Substring(0, 1).Replace('Z', 'A').Replace('z', 'a')) + new string(c);
        }

        public override void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_ItemRevision();
            base.CastToALU(ref alu);
            ALU_ItemRevision a = (ALU_ItemRevision)alu;
            a.ItemGUID = ItemGUID; a.ContentTypeGUID = ContentTypeGUID; a.Comment = Comment; a.Description = Description;
            a.RevisionId = RevisionId; a.RevisionIdLevels = RevisionIdLevels; a.RevisionIdSeparators = RevisionIdSeparators;
            a.RevisionParameters = VaultParameter.ToALU(RevisionParameters);
        }

        public override void CastFromALU(ALU_Object alu)
        {
            base.CastFromALU(alu);
            ALU_ItemRevision a = (ALU_ItemRevision)alu;
            ItemGUID = a.ItemGUID; ContentTypeGUID = a.ContentTypeGUID; Comment = a.Comment; Description = a.Description;
            RevisionId = a.RevisionId; RevisionIdLevels = a.RevisionIdLevels ?? new _StringList(); RevisionIdSeparators = a.RevisionIdSeparators ?? new _StringList();
            RevisionParameters = new VaultItemRevisionParameterList();
            RevisionParameters.AddRange(VaultParameter.FromALU(a.RevisionParameters, p => new VaultItemRevisionParameter(p.HRID, p.Value, false)));
        }
    }

    public class VaultItemLink : VaultObject
    {
        public VaultItemLink()
        {
            LinkParameters = new List<VaultItemLinkParameter>();
        }

        public VaultItemLink(string parentVaultGuid, string parentItemGuid, string childVaultGuid, string childItemGuid)
            : this()
        {
            ParentVaultGUID = parentVaultGuid; ParentItemGUID = parentItemGuid; ChildVaultGUID = childVaultGuid; ChildItemGUID = childItemGuid;
        }

        public string ParentVaultGUID { get; set; }
        public string ParentItemGUID { get; set; }
        public string ChildVaultGUID { get; set; }
        public string ChildItemGUID { get; set; }
        public List<VaultItemLinkParameter> LinkParameters { get; private set; }

        public override void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_ItemLink();
            base.CastToALU(ref alu);
            ALU_ItemLink a = (ALU_ItemLink)alu;
            a.ParentVaultGUID = ParentVaultGUID; a.ParentItemGUID = ParentItemGUID; a.ChildVaultGUID = ChildVaultGUID; a.ChildItemGUID = ChildItemGUID;
            a.LinkParameters = VaultParameter.ToALU(LinkParameters);
        }

        public override void CastFromALU(ALU_Object alu)
        {
            base.CastFromALU(alu);
            ALU_ItemLink a = (ALU_ItemLink)alu;
            ParentVaultGUID = a.ParentVaultGUID; ParentItemGUID = a.ParentItemGUID; ChildVaultGUID = a.ChildVaultGUID; ChildItemGUID = a.ChildItemGUID;
            LinkParameters.AddRange(VaultParameter.FromALU(a.LinkParameters, p => new VaultItemLinkParameter(p.HRID, p.Value, false)));
        }
    }

    public class VaultItemRevisionLink : VaultObject
    {
        public VaultItemRevisionLink()
        {
            LinkParameters = new List<VaultItemRevisionLinkParameter>();
        }

        public VaultItemRevisionLink(string parentVaultGuid, string parentItemRevisionGuid, string childVaultGuid, string childItemRevisionGuid, string data)
            : this()
        {
            ParentVaultGUID = parentVaultGuid; ParentItemRevisionGUID = parentItemRevisionGuid; ChildVaultGUID = childVaultGuid; ChildItemRevisionGUID = childItemRevisionGuid;
            Data = data;
        }

        public string ParentVaultGUID { get; set; }
        public string ParentItemRevisionGUID { get; set; }
        public string ChildVaultGUID { get; set; }
        public string ChildItemRevisionGUID { get; set; }
        public string Data { get; set; }
        public List<VaultItemRevisionLinkParameter> LinkParameters { get; private set; }

        public override void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_ItemRevisionLink();
            base.CastToALU(ref alu);
            ALU_ItemRevisionLink a = (ALU_ItemRevisionLink)alu;
            a.ParentVaultGUID = ParentVaultGUID; a.ParentItemRevisionGUID = ParentItemRevisionGUID; a.ChildVaultGUID = ChildVaultGUID;
            a.ChildItemRevisionGUID = ChildItemRevisionGUID; a.Data = Data;
            a.LinkParameters = VaultParameter.ToALU(LinkParameters);
        }

        public override void CastFromALU(ALU_Object alu)
        {
            base.CastFromALU(alu);
            ALU_ItemRevisionLink a = (ALU_ItemRevisionLink)alu;
            ParentVaultGUID = a.ParentVaultGUID; ParentItemRevisionGUID = a.ParentItemRevisionGUID; ChildVaultGUID = a.ChildVaultGUID;
            ChildItemRevisionGUID = a.ChildItemRevisionGUID; Data = a.Data;
            LinkParameters.AddRange(VaultParameter.FromALU(a.LinkParameters, p => new VaultItemRevisionLinkParameter(p.HRID, p.Value, false)));
        }
    }

    public class VaultFolder : VaultObject
    {
        public VaultFolder() { }

        public VaultFolder(string hrid, string folderTypeGuid, bool newGuid)
        {
            if (newGuid) GUID = NewGuid();
            HRID = hrid;
            FolderTypeGUID = folderTypeGuid;
        }

        public string FolderTypeGUID { get; set; }
        public string ParentFolderGUID { get; set; }

        public override void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_Folder();
            base.CastToALU(ref alu);
            ((ALU_Folder)alu).FolderTypeGUID = FolderTypeGUID;
            ((ALU_Folder)alu).ParentFolderGUID = ParentFolderGUID;
        }

        public override void CastFromALU(ALU_Object alu)
        {
            base.CastFromALU(alu);
            FolderTypeGUID = ((ALU_Folder)alu).FolderTypeGUID;
            ParentFolderGUID = ((ALU_Folder)alu).ParentFolderGUID;
        }
    }

    public class VaultLifeCycleDefinition : VaultObject
    {
    }

    public class VaultContentType : VaultObject
    {
    }

    /// <summary>A scheme is written as its initial revision ID ("1", "A", "01", "1.A"); its levels follow from it.</summary>
    public class VaultRevisionNamingScheme : VaultObject
    {
        public string InitialRevisionId { get; set; }

        public override void CastToALU(ref ALU_Object alu)
        {
            if (alu == null) alu = new ALU_RevisionNamingScheme();
            base.CastToALU(ref alu);
            ((ALU_RevisionNamingScheme)alu).InitialRevisionId = InitialRevisionId;
        }

        public override void CastFromALU(ALU_Object alu)
        {
            base.CastFromALU(alu);
            InitialRevisionId = ((ALU_RevisionNamingScheme)alu).InitialRevisionId;
        }
    }

    /// <summary>A named value on a revision or a link.</summary>
    public class VaultParameter
    {
        public VaultParameter(string hrid, string value)
        {
            HRID = hrid;
            ParameterValue = value;
        }

        public string HRID { get; set; }
        public string ParameterValue { get; set; }

        internal static List<ALU_Parameter> ToALU(IEnumerable<VaultParameter> list)
        {
            return list.Select(p => new ALU_Parameter { HRID = p.HRID, Value = p.ParameterValue }).ToList();
        }

        internal static IEnumerable<T> FromALU<T>(List<ALU_Parameter> list, System.Func<ALU_Parameter, T> make)
        {
            return (list ?? new List<ALU_Parameter>()).Select(make);
        }
    }

    public class VaultItemRevisionParameter : VaultParameter
    {
        public VaultItemRevisionParameter(string hrid, string value, bool isNew) : base(hrid, value) { }
    }

    public class VaultItemLinkParameter : VaultParameter
    {
        public VaultItemLinkParameter(string hrid, string value, bool isNew) : base(hrid, value) { }
    }

    public class VaultItemRevisionLinkParameter : VaultParameter
    {
        public VaultItemRevisionLinkParameter(string hrid, string value, bool isNew) : base(hrid, value) { }
    }

    public class VaultItemList : List<VaultItem>
    {
        public List<string> ToGuidList() { return this.Select(x => x.GUID).ToList(); }
    }

    public class VaultFolderList : List<VaultFolder>
    {
        public List<string> ToGuidList() { return this.Select(x => x.GUID).ToList(); }
    }

    public class VaultItemLinkList : List<VaultItemLink> { }
    public class VaultItemRevisionList : List<VaultItemRevision> { }
    public class VaultItemRevisionLinkList : List<VaultItemRevisionLink> { }
    public class VaultItemRevisionParameterList : List<VaultItemRevisionParameter> { }

    public enum VaultRequestOption
    {
        IncludeLifeCycleState,
        IncludeRevisionLifeCycleState,
        IncludeParameters,
        IncludeLatestItemRevision,
        IncludeEffectiveLatestItemRevision
    }

    public class VaultRequestOptions : List<VaultRequestOption>
    {
        public VaultRequestOptions(params VaultRequestOption[] options) : base(options) { }
    }

    public static class VaultTypesHelper
    {
        /// <summary>'a','b' for a filter's IN list; quotes inside a GUID are doubled.</summary>
        public static string GuidFilterFromList(List<string> guids)
        {
            return string.Join(",", guids.Select(g => "'" + (g ?? "").Replace("'", "''") + "'"));
        }

        /// <summary>What GetItems put on the item (IncludeEffectiveLatestItemRevision); null when it has no released revision.</summary>
        public static VaultItemRevision EffectiveRevision(this VaultItem item)
        {
            return item.EffectiveLatestRevision;
        }
    }
}
