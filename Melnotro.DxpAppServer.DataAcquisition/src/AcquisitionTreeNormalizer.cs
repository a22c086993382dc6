using System;
using System.Collections.Generic;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    /// <summary>
    /// Flattens a tree so items sit at the root with their revisions beneath them, dropping
    /// repeated source GUIDs. One instance holds state, so use a fresh one per tree.
    /// </summary>
    public class AcquisitionTreeNormalizer
    {
        private Dictionary<string, AcquisitionNodeAbstract> sourceNodes = new Dictionary<string, AcquisitionNodeAbstract>();
        private List<AcquisitionNodeAbstract> normalizedList = new List<AcquisitionNodeAbstract>();

        public void Normalize(AcquisitionTree acquisitionTree)
        {
            foreach (var item in acquisitionTree.Items)
            {
                NormalizeNode(item);
            }            

            acquisitionTree.Items = normalizedList;
        }

        private void NormalizeChildsByKind(AcquisitionNodeAbstract node, HashSet<AcquisitionNodeKind> filter)
        {
            // Iterates backwards because normalizing a child can detach it from node.Items.
            for (int i = node.Items.Count - 1; i >= 0; i--)
            {
                if (filter.Contains(node.Items[i].Kind))
                {
                    NormalizeNode(node.Items[i]);
                }
            }
        }

        private void NormalizeNode(AcquisitionNodeAbstract node)
        {
            // tree normalization can be descibed as "bubbling" of the items right/up in the final list
            // the sort order is Item-Revision-ItemLink, since we have to download the data files first and then create the links
            // for this normalization we need two passes (the first for the links, the second for the items/revisions)

            NormalizeChildsByKind(node, new HashSet<AcquisitionNodeKind> { AcquisitionNodeKind.ItemLink, AcquisitionNodeKind.RevisionLink });
            NormalizeChildsByKind(node, new HashSet<AcquisitionNodeKind> { AcquisitionNodeKind.Item, AcquisitionNodeKind.Revision });

            switch (node.Kind)
            {
                case AcquisitionNodeKind.Item:
                    {
                        // always move items to the root of the query
                        node.DetachFromParent();
                        MoveItemToNormalizedList(node);
                        break;
                    }
                case AcquisitionNodeKind.Revision:
                    {
                        // only revision that have wrong order need to be fixed
                        if (IsRevisionNodeInReverseOrder(node))
                        {
                            node.DetachFromParent();
                            AttachRevisionToItemInNormalizedList(node);
                        }
                        else if (!sourceNodes.ContainsKey(node.Parent.SourceGuid)) RegisterInSourceNodes(node);
                        break;
                    }
            }
        }

        private void AttachRevisionToItemInNormalizedList(AcquisitionNodeAbstract node)
        {
            AcquisitionNodeAbstract parentItem;

            // The owning item must already be normalized; a revision reached before its item
            // throws.
            if (!sourceNodes.TryGetValue((node as AcquisitionNodeRevision).SourceItemGUID, out parentItem))
            {
                throw new Exception("Could not find Item for ItemRevision in normalized list!");
            }
            
            if (RegisterInSourceNodes(node))
                parentItem.Add(node);
        }

        private void MoveItemToNormalizedList(AcquisitionNodeAbstract node)
        {
            if (RegisterInSourceNodes(node))
                normalizedList.Add(node);
        }

        /// <summary>
        /// A revision is out of place when it is a root node or sits under a non-item node.
        /// </summary>
        private bool IsRevisionNodeInReverseOrder(AcquisitionNodeAbstract node)
        {
            return node.Parent == null || node.Parent.Kind != AcquisitionNodeKind.Item;
        }

        /// <summary>
        /// True only for the first node seen with a given source GUID; later duplicates are not
        /// added.
        /// </summary>
        private bool RegisterInSourceNodes(AcquisitionNodeAbstract node)
        {
            if (!sourceNodes.ContainsKey(node.SourceGuid))
            {
                sourceNodes.Add(node.SourceGuid, node);
                return true;
            }
            return false;
        }
    }
}
