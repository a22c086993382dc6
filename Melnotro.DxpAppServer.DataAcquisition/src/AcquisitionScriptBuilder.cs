/*
 * Turns an acquisition tree into a vault script, and every command goes into the one command group
 * the constructor creates. Build runs three passes in a fixed order. First come the root items
 * with their revisions and release commands. Then every item link in the tree goes into one shared
 * add-link command. Last comes one acquisition pointer per scripted item, revision or item link.
 * Each node starts New and is set to InScript when it becomes a command. That state stops a node
 * being scripted twice and is what the later passes check, so the pass order is required.
 */
using Melnotro.Sdk.DxpAppServer;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;
using System;
using System.IO;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    /// <summary>
    /// AcquisitionScriptBuilder generates vault script from acquisition tree
    /// </summary>
    public class AcquisitionScriptBuilder
    {
        private IVault targetVault;
        private AcquisitionTree acquisitionTree;
        /// <summary>
        /// Created from destPath in the constructor and returned by Build; every command added in
        /// the passes below lands in it through atomicGroup.
        /// </summary>
        private VaultScript script;
        /// <summary>
        /// The one group that all passes add to, so the adds of items, revisions, releases, item
        /// links and pointers share a single group.
        /// </summary>
        private AtomicCommandGroup atomicGroup;
       
        /// <summary>
        /// Constructor for class
        /// </summary>
        /// <param name="targetVault">vault object for which script will be built</param>
        /// <param name="tree">tree object representing acquisition of items and his references from another vault </param>
        /// <param name="destPath">destination dir to create script on disk</param>
        public AcquisitionScriptBuilder(IVault targetVault, AcquisitionTree tree, string destPath)
        {
            this.targetVault = targetVault;
            acquisitionTree = tree;            
            script = new VaultScript(destPath);

            atomicGroup = script.AddCommandGroup("DataAcquisition");
        }

        /// <summary>
        /// Builds the script for move operation
        /// </summary>
        /// <returns>VaultScript object</returns>
        public VaultScript Build()
        {
            // Items and revisions must be scripted first: ProcessAllItemLinks throws if any Item
            // or Revision node is still New, and ProcessAllAcquisitionPointers only emits pointers
            // for nodes already InScript.
            ProcessRootItems();
            ProcessAllItemLinks();
            ProcessAllAcquisitionPointers();
            
            return script;
        }

        /// <summary>
        /// Before calling this function corresponding AddItem operation should be called for items on which link should be added
        /// </summary>
        private void ProcessItemLinkNode(ScriptCommandAddItemLink commonLinkCommand, AcquisitionNodeItemLink itemLinkNode)
        {          
            if (NeedAcquisition(itemLinkNode))
            {
                // All links share the command passed in by ProcessAllItemLinks; a link that is no
                // longer New is left out and keeps its state.
                commonLinkCommand.AddItemLink(itemLinkNode.TargetVaultData);
                   
                itemLinkNode.State = AcquisitionNodeState.InScript;
            }
        }

        /// <summary>
        /// Node in New state until it doesn't converted to script operation should be aquired
        /// </summary>
        private bool NeedAcquisition(AcquisitionNodeAbstract node)
        {
            return node.State == AcquisitionNodeState.New;
        }

        /// <summary>
        /// A New item gets its own add-item command carrying its first New revision. Its other New
        /// revisions, and the New revisions of an item already past New, become separate
        /// add-revision commands. Item-link children are left for ProcessAllItemLinks.
        /// </summary>
        private void ProcessItemNode(AcquisitionNodeItem itemNode)
        {         
            if (NeedAcquisition(itemNode))
            {               
                ScriptCommandAddItem addCommand = atomicGroup.CreateCommandAddItem();
                addCommand.AddItem(itemNode.TargetVaultData);               
                itemNode.State = AcquisitionNodeState.InScript;

                AcquisitionNodeRevision revision = null;
                // The first New revision child in Items order becomes the item's initial revision;
                // a New item with no New revision child is rejected below.
                foreach (var child in itemNode.Items)
                {
                    if (NeedAcquisition(child) && child.Kind == AcquisitionNodeKind.Revision)
                    {
                        revision = child as AcquisitionNodeRevision;
                        break;
                    }
                }
                if (revision == null)
                {
                    throw new ApplicationException("Could not find initial revision for item.");
                }
                // Passing the item attaches the revision to the add-item command instead of a
                // separate add-revision; the revision is InScript after this call, so the loop
                // below skips it.
                ProcessRevisionNode(revision, itemNode.TargetVaultData);                
            }

            foreach (var child in itemNode.Items)
            {
                if (NeedAcquisition(child))
                {
                    // Example: a New item with New revisions R1 and R2 and a link L gives R1
                    // inside the add-item, R2 as its own add-revision, and L untouched here. Any
                    // kind other than ItemLink or Revision throws.
                    switch (child.Kind)
                    {
                        case AcquisitionNodeKind.ItemLink:
                            break;
                        case AcquisitionNodeKind.Revision:
                            ProcessRevisionNode(child as AcquisitionNodeRevision, null);
                            break;
                        default:
                            throw new ApplicationException("Unsupported node kind");
                    }
                }                
            }            
        }

        /// <summary>
        /// top level only revision nodes are expected, lover level should be links
        /// </summary>
        private void ProcessRevisionNode(AcquisitionNodeRevision revisionNode, VaultItem item)
        {
            VaultItemRevision revision = revisionNode.TargetVaultData;
            // top level revision
            if (item == null)
            {                
                // A revision not attached to an add-item in this script needs an add-revision
                // command of its own.
                atomicGroup.CreateCommandAddRevision().AddRevision(revision);
            }
            else
            {
                // Otherwise the revision goes on the item's Revisions list, which is created on
                // first use.
                if(item.Revisions == null)
                {
                    item.Revisions = new VaultItemRevisionList();
                }
                item.Revisions.Add(revision);
            }
            // process revision links e.g. project - netlist item
            var linksList = new VaultItemRevisionLinkList();
            // Every child of a revision must be a New revision link, and anything else aborts the
            // build. The links gathered here travel in this revision's release command rather than
            // in a link command.
            foreach (var child in revisionNode.Items)
            {
                if (!NeedAcquisition(child) || child.Kind != AcquisitionNodeKind.RevisionLink)
                {
                    throw new ApplicationException("Unsupported node kind or state.");
                }
                linksList.Add((child as AcquisitionNodeRevisionLink).TargetVaultData);
                child.State = AcquisitionNodeState.InScript;
            }

            {
                // Each processed revision, with or without an item, gets a release command of its
                // own carrying its links and release note.
                var releaseCommand = atomicGroup.CreateCommandReleaseItemRevision();
                var fileLocation = "";
                // Revisions of this one content type are released with an empty file location. All
                // others point at a folder named by the revision GUID under the script's base data
                // path, e.g. BaseDataPath\<revision GUID>.
                if (revision.ContentTypeGUID == "CB3C11C4-E317-11DF-B822-12313F0024A2")
                {
                    fileLocation = string.Empty;
                }
                else
                {
                    fileLocation = Path.Combine(script.BaseDataPath, revision.GUID);
                }
            
                releaseCommand.AddReleaseItem(revision, linksList, fileLocation, revisionNode.ReleaseNote);

                revisionNode.State = AcquisitionNodeState.InScript;
            }
        }
        private void ProcessRootItems()
        {
            foreach (var child in acquisitionTree.Items)
            {
                if (child.Kind == AcquisitionNodeKind.Item)
                    ProcessItemNode(child as AcquisitionNodeItem);
                else
                    throw new ApplicationException("Wrong item kind.");
            }
        }

        /// <summary>
        /// Links are absent on the root level, so we need this method additionally
        /// </summary>
        private void ProcessAllItemLinks()
        {
            // One add-link command is created even when the tree has no item links, and it
            // collects every New item link found anywhere in the tree.
            ScriptCommandAddItemLink commonLinkCommand = atomicGroup.CreateCommandAddItemLink();
            foreach (var node in acquisitionTree.Recursive())
            {
                switch (node.Kind)
                {
                    case AcquisitionNodeKind.Item:
                    case AcquisitionNodeKind.Revision:
                        // Guards the pass order: by now every Item and Revision node must have
                        // left New, or the build stops.
                        if (node.State == AcquisitionNodeState.New)
                        {
                            throw new ApplicationException("For state of processing item link all other node kind should be already processed - states Acquired on InScript.");
                        }
                        break;
                    case AcquisitionNodeKind.ItemLink:
                        ProcessItemLinkNode(commonLinkCommand, node as AcquisitionNodeItemLink);
                        break;
                    default:
                        throw new ApplicationException("Unknown node kind!");
                    // Revision links need no work here, because ProcessRevisionNode already put
                    // them into release commands.
                    case AcquisitionNodeKind.RevisionLink:
                        break;
                }
            }
        }

        private int NodeKindToAcquisitionPointerObjectType(AcquisitionNodeKind nodeKind)
        {
            // Returns -1 for a kind not listed; ProcessAllAcquisitionPointers only passes Item,
            // Revision or ItemLink, so it always gets one of the mapped values.
            int result = -1;
            switch (nodeKind)
            {
                case AcquisitionNodeKind.Item:
                    result = (int)AcquisitionPointerObjectType.Item;
                    break;
                case AcquisitionNodeKind.Revision:
                    result = (int)AcquisitionPointerObjectType.Revision;
                    break;
                case AcquisitionNodeKind.ItemLink:
                    result = (int)AcquisitionPointerObjectType.ItemLink;
                    break;
                case AcquisitionNodeKind.RevisionLink:
                    result = (int)AcquisitionPointerObjectType.RevisionLink;
                    break;
            }
            return result;
        }

        private void ProcessAllAcquisitionPointers()
        {
            ScriptCommandAddAcquisitionPointer command = atomicGroup.CreateCommandAddAcquisitionPointer();
            foreach (var node in acquisitionTree.Recursive())
            {
                // Only nodes this builder turned into commands get pointers; revision-link nodes
                // are InScript too but fall through the switch and get none.
                if (node.State == AcquisitionNodeState.InScript)
                {
                    switch (node.Kind)
                    {
                        case AcquisitionNodeKind.Item:
                        case AcquisitionNodeKind.Revision:
                        case AcquisitionNodeKind.ItemLink:
                            var ap = new ALU_AcquisitionPointer();
                            // Each pointer ties the object's GUID in the target vault to its
                            // source vault and to its GUID there.
                            ap.GUID = node.TargetVaultObject.GUID;
                            ap.ObjectType = NodeKindToAcquisitionPointerObjectType(node.Kind);
                            ap.SourceVaultGUID = acquisitionTree.SourceVaultGuid;
                            ap.SourceGUID = node.SourceGuid;
                            command.AddAcquistionPointer(ap);
                            break;                      
                    }
                }
            }
        }
    }
}
