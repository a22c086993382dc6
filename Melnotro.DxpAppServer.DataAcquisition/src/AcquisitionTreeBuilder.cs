/*
 * Builds an acquisition tree that mirrors chosen source-vault revisions or folders and pairs each
 * node with the object it maps to in a target vault. The constructor computes lifecycle,
 * naming-scheme and content-type mappings between the two vaults once. A build primes the source
 * cache, expands the root nodes recursively through subfolders, items, revisions and links, looks
 * up acquisition pointers in the target vault for the collected source GUIDs, and then binds each
 * node to its existing target object or creates a new one. BuildNormilized also normalizes the
 * tree and assigns revision IDs, which needs that normalized shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melnotro.Sdk.DxpAppServer;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;

namespace Melnotro.DxpAppServer.DataAcquisition {
	/// <summary>
	/// Keeps both vaults, a read cache for each, and mappings filled once in the constructor; only
	/// ancestorEqu is rebuilt on every build.
	/// </summary>
	public class AcquisitionTreeBuilder {
		/// <summary>
		/// Source lifecycle GUID to the target lifecycle GUID it was matched to.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, string> lifeCycleEqu = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// Source naming scheme GUID to target naming scheme GUID; several source schemes can share
		/// one target scheme.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, string> namingSchemaEqu = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// Target naming scheme GUID to its scheme object, holding only target schemes matched from
		/// some source scheme; GenerateRevisionNames reads it.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, VaultRevisionNamingScheme> namingSchemeDict = new System.Collections.Generic.Dictionary<string, VaultRevisionNamingScheme>();
        /// <summary>
        /// Source object GUID to the GUID of the target object it was earlier acquired as, taken
        /// from acquisition pointers; LoadAndCacheTargetObjects clears and refills it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> ancestorEqu = new System.Collections.Generic.Dictionary<string, string>();
		/// <summary>
		/// GUIDs of content types present in the target vault; content types are matched by
		/// identical GUID only, with no HRID fallback.
		/// </summary>
		private readonly System.Collections.Generic.List<string> supportedContentTypes = new System.Collections.Generic.List<string>();

		private readonly IVault sourceVault;
		private readonly IVault targetVault;
        private readonly VaultCache sourceCache;
        private readonly VaultCache targetCache;

		/// <summary>
		/// Mappings are computed here once and reused by every build on this instance, so
		/// definitions added to either vault afterwards are not seen.
		/// </summary>
		public AcquisitionTreeBuilder(IVault sourceVault, IVault targetVault) {
			this.sourceVault = sourceVault;
			this.targetVault = targetVault;
            this.sourceCache = new VaultCache(sourceVault);
            this.targetCache = new VaultCache(targetVault);
            InitializeLifeCycles();
			InitializeNamingSchemas();
            InitializeContentTypes();
		}
		/// <summary>
		/// Prepares acquisition tree from specified revisions. It is responsibility of the client to normalize acquisition tree.
		/// </summary>
		public AcquisitionTree BuildFromRevisions(List<string> revisionGuids) {
			var tree = new AcquisitionTree(sourceVault.Guid, targetVault.Guid);
			// Primes the source cache with the requested revisions before GetRevisionNode reads
			// them from it; a GUID the cache cannot return makes GetRevisionNode throw.
			sourceCache.CacheRevisionTree(revisionGuids);
			foreach (var revGuid in revisionGuids) {
				// The caption "root revision" only appears in the not-found error message.
				tree.Items.Add(GetRevisionNode(revGuid, "root revision"));
			}
			BuildTree(tree);
			return tree;
		}

		/// <summary>
		/// Prepares acquisition tree from specified folders. It is responsibility of the client to normalize acquisition tree.
		/// </summary>
		public AcquisitionTree BuildFromFolders(List<string> folderGuids) {
			var tree = new AcquisitionTree(sourceVault.Guid, targetVault.Guid);
			// Same pattern as for revisions: the folder tree is cached before folder nodes are
			// looked up.
			sourceCache.CacheFolderTree(folderGuids);
			foreach (var folderGuid in folderGuids) {
				tree.Items.Add(GetFolderNode(folderGuid));
			}
			BuildTree(tree);
			return tree;
		}
		public AcquisitionTree BuildFromFolders(params string[] folderGuids) {
			return BuildFromFolders(folderGuids.ToList());
		}
		/// <summary>
		/// Prepares and normalizes acquisition tree from specified revisions.
		/// </summary>
		public AcquisitionTree BuildNormilized(List<string> revisions) {
			var tree = BuildFromRevisions(revisions);
			var normalizer = new AcquisitionTreeNormalizer();
			normalizer.Normalize(tree);
			// Naming runs after normalization because GenerateRevisionNames throws for any
			// non-acquired revision without an item parent, and each root revision from
			// BuildFromRevisions has no parent at all.
			GenerateRevisionNames(tree);
			return tree;
		}
		/// <summary>
		/// Prepares and normalizes acquisition tree from specified revisions.
		/// </summary>
		public AcquisitionTree BuildNormilized(params string[] revisions) {
			return BuildNormilized(revisions.ToList());
		}

		#region Private methods
		/// <summary>
		/// Order matters: expansion must finish before LoadAndCacheTargetObjects collects GUIDs
		/// from the whole tree, and ProcessTargets relies on the ancestorEqu map that call fills.
		/// </summary>
		private void BuildTree(AcquisitionTree tree) {
			foreach (var node in tree.Items) {
				switch (node.Kind) {
					case AcquisitionNodeKind.Revision:
						ExpandRevisionNode((AcquisitionNodeRevision)node);
						break;
					case AcquisitionNodeKind.Folder:
						ExpandFolderNode((AcquisitionNodeFolder)node);
						break;
					default:
						// Roots may only be revisions or folders; BuildFromRevisions and
						// BuildFromFolders add only those.
						throw new ApplicationException("Unsupported node kind in acqusition tree root.");
				}
			}
			LoadAndCacheTargetObjects(tree);
			ProcessTargets(tree);

			// Runs after ProcessTargets has assigned each node's target object, so the content
			// type read below belongs to the target side.
			foreach (var node in tree.Recursive())
            {
                switch (node.Kind)
                {
                    case AcquisitionNodeKind.Item:
                        var sourceItemNode = node as AcquisitionNodeItem;

                        #region Apply server defaults
                        AcquisitionServerDefault serverDefault = null;
                        
                        var contentGuid = sourceItemNode.TargetVaultData.ContentTypeGUID;
                        if (AcquisitionServerDefaultsManager.Instance.TryGetServerDefaultForContentType(
                            contentGuid, out serverDefault))
                        {
                            // Overrides the folder of every item node, acquired or new, whose
                            // content type has a server default; other items keep the value set
                            // during ProcessTargets.
                            sourceItemNode.TargetVaultData.FolderGUID = serverDefault.FolderPath;
                        }
                        #endregion

                        break;
                }
            }
		}
		/// <summary>
		/// Acquired revisions keep their existing ID and are skipped; each other revision gets an
		/// initial ID when its item is new, or the ID following the target item's effective
		/// revision when the item was acquired.
		/// </summary>
		public void GenerateRevisionNames(AcquisitionTree tree) {
			foreach (var node in tree.Recursive()) {
				if (node.Kind == AcquisitionNodeKind.Revision && node.State != AcquisitionNodeState.Acquired) {
					if (node.Parent == null || node.Parent.Kind != AcquisitionNodeKind.Item) {
						throw new ApplicationException("Could not find parent item from revision.");
					}
					var revNode = node as AcquisitionNodeRevision;
					var parentItemNode = node.Parent as AcquisitionNodeItem;
					// A scheme GUID outside namingSchemeDict raises KeyNotFoundException, since
					// only target schemes matched from some source scheme are stored there.
					var namingSchema = namingSchemeDict[parentItemNode.TargetVaultData.RevisionNamingSchemeGUID];

					if (node.Parent.State != AcquisitionNodeState.Acquired) {
						revNode.TargetVaultData.InitRevisionID(namingSchema);
					} else {
						revNode.TargetVaultData.SetNextRevisionID(namingSchema, parentItemNode.TargetVaultData.EffectiveRevision());
					}
				}
			}
		}
		private void InitializeLifeCycles() {

			var sourceLifeCycles = sourceVault.GetLifeCycleDefinitions("", null);
			var targetLifeCycles = targetVault.GetLifeCycleDefinitions("", null);

			foreach (VaultLifeCycleDefinition sourceLifeCycle in sourceLifeCycles) {
				// Matches by GUID first or by HRID; when nothing matches, the first target
				// lifecycle is used. Add throws if the source list repeats a GUID.
				var targetLifeCycle = targetLifeCycles.FirstOrDefault(x => x.GUID == sourceLifeCycle.GUID || x.HRID == sourceLifeCycle.HRID) ?? targetLifeCycles[0];
				lifeCycleEqu.Add(sourceLifeCycle.GUID, targetLifeCycle.GUID);
			}
		}
		private void InitializeNamingSchemas() {

			var sourceNamingSchemas = sourceVault.GetRevisionNamingSchemes("", null);
			var targetNamingSchemas = targetVault.GetRevisionNamingSchemes("", null);

			foreach (VaultRevisionNamingScheme sourceNamingSchema in sourceNamingSchemas) {
				// Same matching as lifecycles: GUID or HRID, else the first target scheme.
				var targetNamingSchema = targetNamingSchemas.FirstOrDefault(x => x.GUID == sourceNamingSchema.GUID || x.HRID == sourceNamingSchema.HRID) ?? targetNamingSchemas[0];
				namingSchemaEqu.Add(sourceNamingSchema.GUID, targetNamingSchema.GUID);
				// Guard needed because several source schemes can map to the same target scheme.
				if (!namingSchemeDict.ContainsKey(targetNamingSchema.GUID))
					namingSchemeDict.Add(targetNamingSchema.GUID, targetNamingSchema);
			}
		}
		private void InitializeContentTypes() {
			// Clearing lets the list be refilled without duplicates if this runs again.
			supportedContentTypes.Clear();
			
            var targetContentTypes = targetVault.GetContentTypes(null, null);
			foreach (VaultContentType targetContentType in targetContentTypes) {
				supportedContentTypes.Add(targetContentType.GUID);
			}
		}
		/// <summary>
		/// Has a side effect: a node found in ancestorEqu is marked Acquired. Without a pointer,
		/// targetGuid is "" and the result is false.
		/// </summary>
		private bool WasAcquired(AcquisitionNodeAbstract node, out string targetGuid) {
			if (ancestorEqu.TryGetValue(node.SourceGuid, out targetGuid)) {
				node.State = AcquisitionNodeState.Acquired;
			} else {
				targetGuid = "";
			}
			return targetGuid != "";
		}
		/// <summary>
		/// Content type GUIDs pass through unchanged; any GUID missing from the target vault stops
		/// the build with an exception.
		/// </summary>
		private string GetTargetContentTypeGuid(string sourceContentTypeGuid) {
			if (!supportedContentTypes.Contains(sourceContentTypeGuid)) {
				throw new ApplicationException("Acquisition of unknown content types is restricted.");
			}
			return sourceContentTypeGuid;
		}
		/// <summary>
		/// On a miss TryGetValue overwrites res with null, so an unmapped lifecycle yields null
		/// rather than "".
		/// </summary>
		private string GetTargetLifeCycleGuid(string sourceLifeCycleGuid) {
			var res = "";
			lifeCycleEqu.TryGetValue(sourceLifeCycleGuid, out res);
			return res;
		}
		/// <summary>
		/// Same as the lifecycle lookup: an unmapped scheme yields null.
		/// </summary>
		private string GetTargetNamingSchemeGuid(string sourceNamingSchemeGuid) {
			var res = "";
			namingSchemaEqu.TryGetValue(sourceNamingSchemeGuid, out res);
			return res;
		}

		/// <summary>
		/// The new item keeps the source HRID and description, and gets target content type,
		/// lifecycle and naming scheme GUIDs; no GUID is assigned here, unlike links and revisions.
		/// </summary>
		private VaultItem CreateTargetVaultItem(VaultItem source) {
			return new VaultItem(source.HRID, GetTargetContentTypeGuid(source.ContentTypeGUID), "", GetTargetLifeCycleGuid(source.LifeCycleDefinitionGUID), GetTargetNamingSchemeGuid(source.RevisionNamingSchemeGUID), true) {
				Description = source.Description
			};
		}
		/// <summary>
		/// Parent and child vault and item GUIDs are copied from the source link unchanged; only
		/// the link GUID is new, drawn from the target vault.
		/// </summary>
		private VaultItemLink CreateTargetVaultItemLink(VaultItemLink source) {
			var target = new VaultItemLink(source.ParentVaultGUID, source.ParentItemGUID, source.ChildVaultGUID, source.ChildItemGUID) {
                GUID = targetVault.NewGuid(),
                HRID = source.HRID
			};
			foreach (VaultItemLinkParameter sourceLinkParameter in source.LinkParameters) {
				var targetLinkParameter = new VaultItemLinkParameter(sourceLinkParameter.HRID, sourceLinkParameter.ParameterValue, true);
				target.LinkParameters.Add(targetLinkParameter);
			}
			return target;
		}
		/// <summary>
		/// Gets a new target GUID but keeps the source ItemGUID, HRID and revision ID with its
		/// levels and separators.
		/// </summary>
		private VaultItemRevision CreateTargetVaultRevision(VaultItemRevision source) {
			var target = new VaultItemRevision();
            target.GUID = targetVault.NewGuid();
            target.HRID = source.HRID;
			target.Comment = source.Comment;
			target.ContentTypeGUID = GetTargetContentTypeGuid(source.ContentTypeGUID);
			target.Description = source.Description;
			target.ItemGUID = source.ItemGUID;
			// Fresh lists so the target revision does not share list objects with the source
			// revision.
			target.RevisionIdLevels = new _StringList();
			target.RevisionIdSeparators = new _StringList();
			target.RevisionIdLevels.AddRange(source.RevisionIdLevels);
			target.RevisionIdSeparators.AddRange(source.RevisionIdSeparators);

			target.RevisionId = source.RevisionId;

			target.RevisionParameters = new VaultItemRevisionParameterList();
			foreach (VaultItemRevisionParameter revParam in source.RevisionParameters) {
				target.RevisionParameters.Add(revParam);
			}

			return target;
		}
		private VaultItemRevisionLink CreateTargetVaultRevisionLink(VaultItemRevisionLink source) {
			// Besides GUIDs and HRID, the source link's Data is passed straight to the new link.
			var target = new VaultItemRevisionLink(source.ParentVaultGUID, source.ParentItemRevisionGUID, source.ChildVaultGUID, source.ChildItemRevisionGUID, source.Data) {
                GUID = targetVault.NewGuid(),
                HRID = source.HRID
			};
			foreach (VaultItemRevisionLinkParameter sourceLinkParameter in source.LinkParameters) {
				var targetLinkParameter = new VaultItemRevisionLinkParameter(sourceLinkParameter.HRID, sourceLinkParameter.ParameterValue, true);
				target.LinkParameters.Add(targetLinkParameter);
			}
			return target;
		}
		/// <summary>
		/// Builds a detached node; callers attach it. A folder missing from the source cache
		/// throws.
		/// </summary>
		private AcquisitionNodeFolder GetFolderNode(string folderGuid) {

			var sourceFolder = sourceCache.GetFolderByGuid(folderGuid);
			if (sourceFolder == null) {
				throw new ApplicationException(string.Format("Could not find folder {0} in source Vault", folderGuid));
			}
			var folderNode = new AcquisitionNodeFolder(sourceFolder.GUID) {
				SourceVaultData = sourceFolder,
			};
			return folderNode;
		}
		/// <summary>
		/// Child folder nodes are returned unattached; ExpandFolderNode attaches and expands each.
		/// </summary>
		private List<AcquisitionNodeFolder> GetFolderNodes(AcquisitionNodeFolder folderNode) {
			var result = new List<AcquisitionNodeFolder>();
			var childFolders = sourceCache.GetFolderFolders(folderNode.SourceGuid);
			foreach (VaultFolder childFolder in childFolders) {
				result.Add(GetFolderNode(childFolder.GUID));
			}
			return result;
		}
		/// <summary>
		/// caption only names the object in the error message; empty or null falls back to "this
		/// revision".
		/// </summary>
		private AcquisitionNodeRevision GetRevisionNode(string revisionGuid, string caption) {
			var sourceRevision = sourceCache.GetRevisionByGuid(revisionGuid);
			if (sourceRevision == null) {
				if (string.IsNullOrEmpty(caption)) {
					caption = "this revision";
				}
				throw new ApplicationException(string.Format("Could not find revision {0} in source Vault. Maybe you do not have rights on {1}.", revisionGuid, caption));
			}
			var revisionNode = new AcquisitionNodeRevision(sourceRevision.GUID, sourceRevision.ItemGUID) {
				SourceVaultData = sourceRevision,
			};
			return revisionNode;
		}
		/// <summary>
		/// Uses the source item's effective revision; an item without one stops the build. The new
		/// node is attached under the item.
		/// </summary>
		private AcquisitionNodeRevision GetRevisionNode(AcquisitionNodeItem itemNode) {
			var EffectiveSourceRevision = itemNode.SourceVaultData.EffectiveRevision();
			if (EffectiveSourceRevision == null) {
				throw new ApplicationException("Item does not have released revisions.");
			}
			var revNode = GetRevisionNode(EffectiveSourceRevision.GUID, EffectiveSourceRevision.HRID);
			itemNode.Add(revNode);
			return revNode;
		}
		private AcquisitionNodeRevision GetRevisionNode(AcquisitionNodeRevisionLink revisionLink) {
			// Follows the link to its child revision and attaches it under the link; the link's
			// HRID serves as the error caption.
			var node = GetRevisionNode(revisionLink.SourceVaultData.ChildItemRevisionGUID, revisionLink.SourceVaultData.HRID);
			revisionLink.Add(node);
			return node;
		}
		private AcquisitionNodeItem GetItemNode(string itemGuid) {
			// The node is created before the lookup, but a missing source item throws before it is
			// returned.
			var itemNode = new AcquisitionNodeItem(itemGuid);
			var sourceItem = sourceCache.GetItemByGuid(itemGuid);
			if (sourceItem == null) {
				throw new ApplicationException(string.Format("Failed to find source item ({0})", itemGuid));
			}
			itemNode.SourceVaultData = sourceItem;
			return itemNode;
		}
		private AcquisitionNodeItem GetItemNode(AcquisitionNodeRevision revisionNode) {
			var itemNode = GetItemNode(revisionNode.SourceVaultData.ItemGUID);
			revisionNode.Add(itemNode);
			return itemNode;
		}
		private AcquisitionNodeItem GetItemNode(AcquisitionNodeItemLink itemLink) {
			var node = GetItemNode(itemLink.SourceVaultData.ChildItemGUID);
			itemLink.Add(node);
			return node;
		}
		/// <summary>
		/// Item nodes are returned unattached; ExpandFolderNode attaches each before expanding it.
		/// </summary>
		private List<AcquisitionNodeItem> GetItemNodes(AcquisitionNodeFolder folderNode) {

			var folderItems = sourceCache.GetFolderItems(folderNode.SourceGuid);

			return folderItems.Select(item => GetItemNode(item.GUID)).ToList();
		}
		/// <summary>
		/// Every link is checked before any node is attached, so a link to another vault throws
		/// with no link nodes added to the item.
		/// </summary>
		private List<AcquisitionNodeItemLink> GetItemLinksNodes(AcquisitionNodeItem itemNode) {
			var sourceItemLinks = sourceCache.GetItemLinks(itemNode.SourceGuid);
			var result = new List<AcquisitionNodeItemLink>();
			foreach (VaultItemLink link in sourceItemLinks) {
				if (link.ChildVaultGUID != sourceVault.Guid) { // item cannot be "pulled" from another vault
					throw new ApplicationException("Item links to external vaults are not supported.");
				}
				var itemLinkNode = new AcquisitionNodeItemLink(link.GUID) {
					SourceVaultData = link,
				};
				result.Add(itemLinkNode);
			}
			foreach (var node in result) {
				itemNode.Add(node);
			}
			return result;
		}
		private List<AcquisitionNodeRevisionLink> GetRevisionLinksNodes(AcquisitionNodeRevision revisionItemNode) {
			var sourceRevisionLinks = sourceCache.GetRevisionLinks(revisionItemNode.SourceGuid);
			var result = new List<AcquisitionNodeRevisionLink>();
			foreach (VaultItemRevisionLink link in sourceRevisionLinks) {
				if (link.ChildVaultGUID != sourceVault.Guid) { // item cannot be "pulled" from another vault
					throw new ApplicationException("Revision links to external vaults are not supported.");
				}
				var revLinkNode = new AcquisitionNodeRevisionLink(link.GUID) {
					SourceVaultData = link,
				};
				result.Add(revLinkNode);
			}
			foreach (var node in result) {
				revisionItemNode.Add(node);
			}
			return result;
		}
		/// <summary>
		/// A revision reached from its item does not expand that item again, which stops an
		/// item-revision-item loop.
		/// </summary>
		private bool CanExpandItemForItemRevision(AcquisitionNodeRevision itemRevisionNode) {
			// item revision has only two possible kinds of parent: revision link or item (item if we are processing item link)
			return itemRevisionNode.Parent == null || itemRevisionNode.Parent.Kind != AcquisitionNodeKind.Item;
		}
		/// <summary>
		/// Mirror of the rule above: an item reached from its revision does not expand its
		/// revisions again.
		/// </summary>
		private bool CanExpandItemRevisionsForItem(AcquisitionNodeItem itemNode) {
			return itemNode.Parent == null || itemNode.Parent.Kind != AcquisitionNodeKind.Revision;
		}
		/// <summary>
		/// Links that form a cycle lead back to a node already above this one; its links are then
		/// listed but not followed again.
		/// </summary>
		private bool CanExpandLinks(AcquisitionNodeAbstract node) {
			// Walks every ancestor, not only the parent, so cycles of any length are caught.
			for (var parent = node.Parent; parent != null; parent = parent.Parent) {
				if (parent.Kind == node.Kind && parent.SourceGuid == node.SourceGuid) return false;
			}
			return true;
		}
		/// <summary>
		/// Depth first: each subfolder is fully expanded before the folder's own items are added.
		/// </summary>
		private void ExpandFolderNode(AcquisitionNodeFolder folderNode) {
			var folders = GetFolderNodes(folderNode);
			foreach (var folder in folders) {
				folderNode.Add(folder);
				ExpandFolderNode(folder);
			}
			var items = GetItemNodes(folderNode);
			foreach (var itemNode in items) {
				folderNode.Add(itemNode);
				ExpandItemNode(itemNode);
			}
		}
		/// <summary>
		/// Example: item A links to B and B links back to A. A expands, then B under its link, then
		/// a second A node under B's link; that node finds item A among its ancestors, so its links
		/// are attached but not followed, while its revision is still expanded.
		/// </summary>
		private void ExpandItemNode(AcquisitionNodeItem itemNode) {
			if (CanExpandItemRevisionsForItem(itemNode)) {
				ExpandRevisionNode(GetRevisionNode(itemNode));
			}
			var itemLinks = GetItemLinksNodes(itemNode);
			// Checked against ancestors only, so the link nodes just attached do not affect the
			// result.
			var expandLinks = CanExpandLinks(itemNode);
			foreach (var itemLink in itemLinks) {
				if (expandLinks) ExpandItemLinkNode(itemLink);
			}
		}
		private void ExpandItemLinkNode(AcquisitionNodeItemLink itemLink) {
			var itemNode = GetItemNode(itemLink);
			ExpandItemNode(itemNode);
		}
		private void ExpandRevisionLinkNode(AcquisitionNodeRevisionLink revisionLink) {
			var revisionNode = GetRevisionNode(revisionLink);
			ExpandRevisionNode(revisionNode);
		}
		/// <summary>
		/// Expands the revision's item unless it was reached from that item, then lists revision
		/// links and follows them only when no ancestor is the same revision.
		/// </summary>
		private void ExpandRevisionNode(AcquisitionNodeRevision itemRevisionNode) {
			if (CanExpandItemForItemRevision(itemRevisionNode)) {
				ExpandItemNode(GetItemNode(itemRevisionNode));
			}
			var revLinks = GetRevisionLinksNodes(itemRevisionNode);
			var expandLinks = CanExpandLinks(itemRevisionNode);
			foreach (var revLink in revLinks) {
				if (expandLinks) ExpandRevisionLinkNode(revLink);
			}
		}
		/// <summary>
		/// Each node either gets the existing target object its acquisition pointer names, or a new
		/// target object built from its source data.
		/// </summary>
		private void ProcessTargets(AcquisitionTree tree) {
			foreach (var node in tree.Recursive()) {
				string targetGuid = "";
				VaultObject target = null;
				if (WasAcquired(node, out targetGuid)) {
					switch (node.Kind) {
						case AcquisitionNodeKind.Item:
							target = targetCache.GetItemByGuid(targetGuid);
							break;
						case AcquisitionNodeKind.Revision:
							target = targetCache.GetRevisionByGuid(targetGuid);
							break;
						case AcquisitionNodeKind.ItemLink:
							target = targetCache.GetItemLinkByGuid(targetGuid);
							break;
                        case AcquisitionNodeKind.RevisionLink:

                            break;
					}
					// If the target cache cannot supply the object the pointer names, the build
					// stops here.
					if (target == null) {
						throw new ApplicationException(string.Format("Could not find {0} {1} in target Vault", node.Kind, targetGuid));
					}
				} else {
					// Not acquired: a new target object is built; folder nodes have no case, so
					// they end with a null target.
					switch (node.Kind) {
						case AcquisitionNodeKind.Item:
							var itemNode = (AcquisitionNodeItem)node;
							target = CreateTargetVaultItem(itemNode.SourceVaultData);
							break;
						case AcquisitionNodeKind.Revision:
							target = CreateTargetVaultRevision((VaultItemRevision)node.SourceVaultObject);
							break;
						case AcquisitionNodeKind.ItemLink:
							target = CreateTargetVaultItemLink((VaultItemLink)node.SourceVaultObject);
							break;
						case AcquisitionNodeKind.RevisionLink:
							target = CreateTargetVaultRevisionLink((VaultItemRevisionLink)node.SourceVaultObject);
							break;
					}
				}

				node.TargetVaultObject = target;
			}
		}

		/// <summary>
		/// Collects the distinct source GUIDs of item, revision, item link and folder nodes, asks
		/// the target vault for matching acquisition pointers in batches, fills ancestorEqu and
		/// caches the pointed-to target objects.
		/// </summary>
		private void LoadAndCacheTargetObjects(AcquisitionTree tree) {
			var sourceGuids = new List<string>();
			foreach (var node in tree.Recursive()) {
				switch (node.Kind) {
					case AcquisitionNodeKind.Item:
					case AcquisitionNodeKind.Revision:
					case AcquisitionNodeKind.ItemLink:
					case AcquisitionNodeKind.Folder:
						// The same source object can occur at several places in the tree, so each
						// GUID is queried once.
						if (!sourceGuids.Contains(node.SourceGuid)) {
							sourceGuids.Add(node.SourceGuid);
						}
						break;
					// Revision link GUIDs are not included in the pointer query.
					case AcquisitionNodeKind.RevisionLink:
						// do not acquire
						break;
					default:
						throw new ApplicationException("Unsupported kind!");
				}
			}

			ancestorEqu.Clear();
            
            var currentSourceGuids = new List<string>();
            // Single quotes are doubled so the vault GUID stays inside the quoted literal of the
            // filter string.
            var sourceVaultGuid = (sourceVault.Guid ?? "").Replace("'", "''");

            for (int i = 0; i < sourceGuids.Count; ++i)
            {
                currentSourceGuids.Add(sourceGuids[i]);

                // Sends a batch when it reaches 499 GUIDs or at the last GUID. Example: 1000 GUIDs
                // go out as batches of 499, 499 and 2.
                if ((currentSourceGuids.Count > 0 && (i == sourceGuids.Count - 1))
                    || currentSourceGuids.Count >= 499)
                {
                
                    var acquisitionPointers = targetVault.GetAcqusitionPointers("SourceVault = '" + sourceVaultGuid + "' AND SourceGUID IN (" + VaultTypesHelper.GuidFilterFromList(currentSourceGuids) + ")");
			
                    foreach (var p in acquisitionPointers) {
                        // Add throws if two pointers share a source GUID, even from different
                        // batches, because the map is not cleared between batches.
                        ancestorEqu.Add(p.SourceGUID, p.GUID);
                    }
                    
                    CacheAllTargetObjects(acquisitionPointers);

                    // Emptied so the next batch starts from zero.
                    currentSourceGuids.Clear();
                }
            }
 		}

		/// <summary>
		/// Groups pointers by object type: item pointers load target items and their item links
		/// into the target cache, revision pointers load revisions, and other pointer types are not
		/// cached here.
		/// </summary>
		private void CacheAllTargetObjects(_ALU_AcquisitionPointerList ancestorPointers) {
			var list = new List<string>();
			var groups = ancestorPointers.GroupBy(p => p.ObjectType).Select(pg => new { ObjectType = pg.Key, Pointers = pg });
			foreach (var group in groups) {
				foreach (var pointer in group.Pointers) {
					list.Add(pointer.GUID);
				}
				switch ((AcquisitionPointerObjectType)group.ObjectType) {
					case AcquisitionPointerObjectType.Item:
						targetCache.CacheItems(list, true);
						targetCache.CacheItemLinks(list);
						break;
					case AcquisitionPointerObjectType.Revision:
                        targetCache.CacheRevisions(list, false);
						break;
				}
			}
		}

		#endregion // Private methods
	}
}
