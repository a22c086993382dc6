/*
 * Serializable container for the nodes to copy from a source vault to a target vault, identified
 * by the two vault GUID strings. Recursive and Clone walk Items and delegate to each node's own
 * Recursive and Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    [Serializable]
    [XmlInclude(typeof(AcquisitionTree))]
    public class AcquisitionTree : ICloneable
    {
        public string TargetVaultGuid;
        public string SourceVaultGuid;

        public List<AcquisitionNodeAbstract> Items = new List<AcquisitionNodeAbstract>();
        public AcquisitionTree(string sourceVaultGuid, string targetVaultGuid)
        {
            TargetVaultGuid = targetVaultGuid;
            SourceVaultGuid = sourceVaultGuid;
        }
        
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; here both vault GUIDs start as
        /// empty strings.
        /// </summary>
        public AcquisitionTree()
            : this ("", "")
        {
        }

        /// <summary>
        /// Depth-first pre-order: each top-level node is yielded before the nodes returned by its
        /// own Recursive.
        /// </summary>
        public IEnumerable<AcquisitionNodeAbstract> Recursive()
        {
            foreach (AcquisitionNodeAbstract node in Items)
            {
                yield return node;
                foreach (AcquisitionNodeAbstract childItem in node.Recursive())
                {
                    yield return childItem;
                }
            }
        }

        public void Add(object obj)
        {
            // The as cast stores null rather than throwing when the argument is not an
            // AcquisitionNodeAbstract.
            Items.Add(obj as AcquisitionNodeAbstract);
        }

        public object Clone()
        {
            // The new tree keeps the same vault GUIDs and gets the result of Clone called on each
            // top-level node.
            var newTree = new AcquisitionTree(SourceVaultGuid, TargetVaultGuid);
            foreach (AcquisitionNodeAbstract node in Items)
            {
                newTree.Add(node.Clone() as AcquisitionNodeAbstract);
            }
            return newTree;
        }
    }
}
