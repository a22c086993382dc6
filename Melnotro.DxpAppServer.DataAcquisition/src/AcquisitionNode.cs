/*
 * Models an acquisition tree whose nodes pair a source vault object with an optional target vault
 * object and keep their children in a list that sets each child's Parent on Add.
 * AcquisitionNodeAbstract holds the tree links, the state and the vault objects. The generic
 * AcquisitionNode converts each typed SDK object to and from an ALU object, so XmlSerializer
 * writes the ALU form. Each concrete subclass fixes the node kind in its constructor and supplies
 * a fresh instance for cloning. Clone creates the copy through DoClone, copies the shared fields,
 * then clones the children recursively, so a concrete node type needs its own DoClone.
 */
using System;
using System.Collections.Generic;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;


using System.Xml.Serialization;
using Melnotro.Sdk.DxpAppServer;
using Melnotro.DxpAppServer.DataAcquisition.Filters;
using NLog;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    /// <summary>
    /// These XmlInclude entries let XmlSerializer write and read each concrete node type wherever a
    /// field or list is typed as the abstract base, such as Items.
    /// </summary>
    [XmlInclude(typeof (AcquisitionNodeItem))]
    [XmlInclude(typeof (AcquisitionNodeRevision))]
    [XmlInclude(typeof (AcquisitionNodeRevisionLink))]
    [XmlInclude(typeof (AcquisitionNodeItemLink))]
    [XmlInclude(typeof (AcquisitionNodeFolder))]
    public abstract class AcquisitionNodeAbstract : ICloneable
    {
        #region nested classes
        [Serializable]
        public class AcquisitionNodeList : List<AcquisitionNodeAbstract>
        {
            /// <summary>
            /// The owner is the node whose Items this list is, and it becomes the Parent of each
            /// child added through Add.
            /// </summary>
            AcquisitionNodeAbstract ownerNode;

            public AcquisitionNodeList(AcquisitionNodeAbstract owner)
            {
                ownerNode = owner;
            }

            /// <summary>
            /// This hides List.Add rather than overriding it, so Parent is set only when Add is
            /// called through an AcquisitionNodeList reference. Insert, AddRange, or a call through
            /// a List&lt;AcquisitionNodeAbstract&gt; reference leave Parent unchanged.
            /// </summary>
            public new void Add(AcquisitionNodeAbstract node)
            {
                node.Parent = ownerNode;
                base.Add(node);
            }
        }
        #endregion
        #region field
        /// <summary>
        /// This is a back-link to the node whose Items holds this one. It is excluded from XML
        /// while Items is written, so the serialized tree runs only downward.
        /// </summary>
        [XmlIgnore]
        public AcquisitionNodeAbstract Parent;
        public AcquisitionNodeList Items;
        /// <summary>
        /// Nodes start in the New state, and Clone carries the current state over to the copy.
        /// </summary>
        public AcquisitionNodeState State = AcquisitionNodeState.New;

        public string SourceGuid;

        protected AcquisitionNodeKind itemKind;
        protected VaultObject sourceVaultObject;
        protected VaultObject targetVaultObject;
        #endregion
        #region init
        public AcquisitionNodeAbstract(string guid)
        {
            // Items is created with this node as its owner, so children added through Add get this
            // node as their Parent.
            Items = new AcquisitionNodeList(this);
            SourceGuid = guid;
        }

        /// <summary>
        /// This form gives an empty SourceGuid. XmlSerializer needs a public parameterless
        /// constructor to rebuild nodes.
        /// </summary>
        public AcquisitionNodeAbstract()
            : this("")
        {
        }
        #endregion
        #region property

        /// <summary>
        /// The setter discards any value. The kind is fixed only by the concrete subclass
        /// constructor that assigns itemKind.
        /// </summary>
        public AcquisitionNodeKind Kind
        {
            get { return itemKind; }
            set { }
        }

        // Name - is HRID
        [XmlIgnore]
        public string Name { get { return SourceVaultObject != null ? SourceVaultObject.HRID : ""; } }

        /// <summary>
        /// This is read-only at the base level. The generic subclass sets the backing field through
        /// SourceVaultData.
        /// </summary>
        [XmlIgnore]
        public VaultObject SourceVaultObject { get { return sourceVaultObject; } }

        /// <summary>
        /// Unlike the source, the target object can be set by code that holds only the abstract
        /// type.
        /// </summary>
        [XmlIgnore]
        public VaultObject TargetVaultObject { get { return targetVaultObject; } set { targetVaultObject = value; } }
        #endregion
        #region virtual method
        /// <summary>
        /// For example, cloning a revision node with two link children calls
        /// AcquisitionNodeRevision.DoClone and copies the GUID, state and vault objects. It then
        /// clones both links and adds them through Add, so their Parent becomes the new revision.
        /// </summary>
        public virtual object Clone()
        {
            AcquisitionNodeAbstract result = DoClone();

            result.SourceGuid = SourceGuid;
            result.State = State;
            result.sourceVaultObject = sourceVaultObject;
            result.targetVaultObject = targetVaultObject;

            foreach (AcquisitionNodeAbstract item in Items)
            {
                result.Add((AcquisitionNodeAbstract)item.Clone());
            }

            return result;
        }

        // concrete
        protected abstract AcquisitionNodeAbstract DoClone();
        #endregion
        #region method
        // Добавляет узел к родителю
        public AcquisitionNodeAbstract Add(AcquisitionNodeAbstract childItem)
        {
            // Parent is assigned inside Items.Add. Because the child is returned,
            // parent.Add(a).Add(b) makes b a child of a.
            Items.Add(childItem);
            return childItem;
        }

        // Отсоединяет узел от родителя
        public void DetachFromParent()
        {
            // Only the parent's list changes, and this node's Parent field keeps its old
            // reference. A node with a null Parent is left as it is.
            if (Parent != null)
                Parent.Items.Remove(this);
        }

        // Заглушка для того, чтобы сигнатура метода получалась универсальной. 
        // Для узлов-родителей это просто reference на соотвествующую структуру.
        public IEnumerable<AcquisitionNodeAbstract> GetEnumerator()
        {
            // This yields only direct children, lazily and in list order.
            foreach (AcquisitionNodeAbstract node in Items)
                yield return node;
        }

        // Рекурсивный перебор всех child узлов
        public IEnumerable<AcquisitionNodeAbstract> Recursive()
        {
            // The traversal is depth-first pre-order, with each child yielded before its
            // descendants. For a root with children A(B) and C, the sequence is A, B, C, and the
            // root itself is not included.
            foreach (AcquisitionNodeAbstract childNode in Items)
            {
                yield return childNode;
                foreach (AcquisitionNodeAbstract subChildNode in childNode.Recursive())
                    yield return subChildNode;
            }
        }
        #endregion
    }

    /// <summary>
    /// These entries register the ALU types that the XML-facing properties of the typed nodes can
    /// hold.
    /// </summary>
    [XmlInclude(typeof(ALU_Item))]
    [XmlInclude(typeof(ALU_ItemRevision))]
    [XmlInclude(typeof(ALU_ItemRevisionLink))]
    [XmlInclude(typeof(ALU_ItemLink))]
    [XmlInclude(typeof(ALU_RevisionNamingScheme))]
    public class AcquisitionNode<TALU, TSDK> : AcquisitionNodeAbstract
        where TALU : ALU_Object
        where TSDK : VaultObject, new()
    {
        public AcquisitionNode(string guid)
            : base(guid)
        {
        }

        public AcquisitionNode()
            : this(guid: "")
        {
        }

        #region vaultdata properties
        [XmlIgnore][SoapIgnore]
        public TSDK SourceVaultData
        {
            // This casts the shared base field to TSDK. The property is kept out of XML because
            // the ALU form below is written instead.
            get { return (TSDK)sourceVaultObject; }
            set { sourceVaultObject = value; }
        }

        /// <summary>
        /// This is serialized under the element name SourceVaultData. The getter converts the SDK
        /// object to ALU form through CastToALU. The setter builds a new TSDK, fills it through
        /// CastFromALU, and replaces the source object.
        /// </summary>
        [XmlElement(ElementName="SourceVaultData")]
        public TALU SourceVaultDataXML
        {
            get { return GetVaultDataXML(SourceVaultData); }
            set { SourceVaultData = GetVaultDataFromXML(value); }
        }

        [XmlIgnore][SoapIgnore]
        public TSDK TargetVaultData
        {
            get { return (TSDK)targetVaultObject; }
            set { targetVaultObject = value; }
        }

        /// <summary>
        /// This runs the same round trip as SourceVaultDataXML, applied to the target vault object.
        /// </summary>
        [XmlElement(ElementName="TargetVaultData")]
        public TALU TargetVaultDataXML
        {
            get
            {
                return GetVaultDataXML(TargetVaultData);
            }
            set
            {
                TargetVaultData = GetVaultDataFromXML(value);
            }
        }
        #endregion
        protected override AcquisitionNodeAbstract DoClone()
        {
            return null;
        }

        TALU GetVaultDataXML(TSDK vaultData)
        {
            ALU_Object aluData = null;
            // CastToALU fills aluData through the ref parameter. The object it creates must be a
            // TALU, or the cast below throws InvalidCastException.
            vaultData.CastToALU(ref aluData);
            return (TALU)aluData;
        }

        TSDK GetVaultDataFromXML(TALU value)
        {
            // Each read from XML creates a fresh TSDK, which the new() constraint allows.
            TSDK result = new TSDK();
            result.CastFromALU(value);
            return result;
        }
    }


    public class AcquisitionNodeItem : AcquisitionNode<ALU_Item, VaultItem>
    {
        public AcquisitionNodeItem(string guid)
            : base(guid)
        {
            itemKind = AcquisitionNodeKind.Item;
        }

        public AcquisitionNodeItem()
            : this(guid: "")
        {
        }

        protected override AcquisitionNodeAbstract DoClone()
        {
            // This returns a bare node, and Clone then fills in the base fields and the children.
            AcquisitionNodeItem result = new AcquisitionNodeItem();
            return result;
        }

    }
    

    public class AcquisitionNodeRevision : AcquisitionNode<ALU_ItemRevision, VaultItemRevision>
    {
        /// <summary>
        /// This stores a source item GUID alongside the revision's own SourceGuid.
        /// </summary>
        public string SourceItemGUID;
        public string ReleaseNote;

        public AcquisitionNodeRevision(string guid, string sourceItemGUID)
            : base(guid)
        {
            SourceItemGUID = sourceItemGUID;
            itemKind = AcquisitionNodeKind.Revision;
        }

        public AcquisitionNodeRevision()
            : this(guid: "", sourceItemGUID: "")
        {
        }

        protected override AcquisitionNodeAbstract DoClone()
        {
            // SourceItemGUID and ReleaseNote are copied here because the base Clone copies only
            // fields declared in AcquisitionNodeAbstract.
            AcquisitionNodeRevision result = new AcquisitionNodeRevision();
            result.SourceItemGUID = SourceItemGUID;
            result.ReleaseNote = ReleaseNote;
            return result;
        }
    }



    public class AcquisitionNodeRevisionLink : AcquisitionNode<ALU_ItemRevisionLink, VaultItemRevisionLink>
    {
        public AcquisitionNodeRevisionLink(string guid)
            : base(guid)
        {
            itemKind = AcquisitionNodeKind.RevisionLink;
        }

        public AcquisitionNodeRevisionLink()
            : this(guid: "")
        {
        }

        protected override AcquisitionNodeAbstract DoClone()
        {
            AcquisitionNodeRevisionLink result = new AcquisitionNodeRevisionLink();
            return result;
        }
    }

    public class AcquisitionNodeItemLink : AcquisitionNode<ALU_ItemLink, VaultItemLink>
    {
        public AcquisitionNodeItemLink(string guid)
            : base(guid)
        {
            itemKind = AcquisitionNodeKind.ItemLink;
        }

        public AcquisitionNodeItemLink()
            : this(guid: "")
        {
        }

        protected override AcquisitionNodeAbstract DoClone()
        {
            AcquisitionNodeItemLink result = new AcquisitionNodeItemLink();
            return result;
        }
    }


    /// <summary>
    /// Like the other concrete types, the folder node sets its kind in the constructor and returns
    /// a bare instance from DoClone for Clone to fill.
    /// </summary>
    public class AcquisitionNodeFolder : AcquisitionNode<ALU_Folder, VaultFolder>
    {
        public AcquisitionNodeFolder(string guid)
            : base(guid)
        {
            itemKind = AcquisitionNodeKind.Folder;
        }

        public AcquisitionNodeFolder()
            : this(guid: "")
        {
        }

        protected override AcquisitionNodeAbstract DoClone()
        {
            AcquisitionNodeFolder result = new AcquisitionNodeFolder();
            return result;
        }
    }
}
