/*
 * Keeps an in-memory copy of vault folders, items, revisions and their links. The data is fetched
 * in batches from an IVault with GUID filter queries and indexed by GUID. The Cache methods query
 * the vault, hand the results to the private Register methods that fill the dictionaries, and
 * return what they fetched. The Get methods only read those dictionaries and make no vault query.
 * CacheFolderTree, CacheItemTree and CacheRevisionTree chain the Cache calls level by level to
 * load a whole structure, so they must run before lookups can find anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnotro.Sdk.DxpAppServer;
using VS = Melnotro.Sdk.DxpAppServer.VaultServiceProxy;
using IVault = Melnotro.Sdk.DxpAppServer.IVault;

namespace Melnotro.DxpAppServer.DataAcquisition
{
  /// <summary>
  /// Dictionary and HashSet are not thread-safe, and no locking is done here, so concurrent Cache
  /// or Get calls on one instance share unguarded state.
  /// </summary>
  public class VaultCache
  {
    /// <summary>
    /// Folder objects by folder GUID, item lists by folder GUID, and child folder lists by parent
    /// folder GUID.
    /// </summary>
    Dictionary<string, VaultFolder> folderGuidObjectCache = new Dictionary<string, VaultFolder>();
    Dictionary<string, VaultItemList> folderGuidItemsCache = new Dictionary<string, VaultItemList>();
    Dictionary<string, VaultFolderList> folderGuidFoldersCache = new Dictionary<string, VaultFolderList>();

    /// <summary>
    /// Item objects by item GUID, outgoing link lists by parent item GUID, and link objects by link
    /// GUID.
    /// </summary>
    Dictionary<string, VaultItem> itemGuidObjectCache = new Dictionary<string, VaultItem>();
    Dictionary<string, VaultItemLinkList> itemGuidLinksCache = new Dictionary<string, VaultItemLinkList>();
    Dictionary<string, VaultItemLink> itemLinkGuidObjectCache = new Dictionary<string, VaultItemLink>();

    /// <summary>
    /// Revision objects by revision GUID and outgoing revision link lists by parent revision GUID.
    /// </summary>
    Dictionary<string, VaultItemRevision> revisionGuidObjectCache = new Dictionary<string, VaultItemRevision>();
    Dictionary<string, VaultItemRevisionLinkList> revisonGuidLinksCache = new Dictionary<string, VaultItemRevisionLinkList>();
    // Items and revisions already taken as a level by CacheItemTree or CacheRevisionTree.
    HashSet<string> treeGuids = new HashSet<string>();


    IVault vault;

    public VaultCache(IVault vault) { this.vault = vault; }

    public VaultFolderList CacheFolders(List<string> folderGuids)
    {
      // One GUID IN query fetches all requested folders; only the folder objects are registered
      // here, not parent-to-child lists.
      VaultFolderList folders = vault.GetFolders(string.Format("GUID IN ({0})", VaultTypesHelper.GuidFilterFromList(folderGuids)), null);
      RegisterFoldersInCache(folders);
      return folders;
    }

    /// <summary>
    /// Walks down one level per call: each call fetches the children of the whole current level in
    /// one ParentFolderGUID query, appends them to resultList and recurses on that level only; with
    /// recursive false one level is taken. Lists of children per parent are not built here.
    /// </summary>
    public void CacheChildFolders(VaultFolderList folders, bool recursive, VaultFolderList resultList)
    {
      List<string> folderGuids = new List<string>();
      foreach (VaultFolder folder in folders) { folderGuids.Add(folder.GUID); }
      VaultFolderList childFolders = vault.GetFolders(string.Format("ParentFolderGUID IN ({0})", VaultTypesHelper.GuidFilterFromList(folderGuids)), null);
      RegisterFoldersInCache(childFolders);
      foreach (VaultFolder folder in childFolders) { resultList.Add(folder); }
      // Ends when a level returns no folders: roots A and B where only A has child C give a query
      // for (A,B), then one for (C) that returns nothing.
      if (recursive && childFolders.Count > 0) { CacheChildFolders(childFolders, recursive, resultList); }
    }

    /// <summary>
    /// Revision lifecycle state is always requested; parameters only when includeParams is true.
    /// </summary>
    public VaultItemRevisionList CacheRevisions(List<string> revisionGuids, bool includeParams)
    {
      if (revisionGuids.Count == 0) { return new VaultItemRevisionList(); }
      VaultRequestOptions options = new VaultRequestOptions(VaultRequestOption.IncludeRevisionLifeCycleState);
      if (includeParams) { options.Add(VaultRequestOption.IncludeParameters); }
      VaultItemRevisionList revisions = vault.GetItemRevisions(string.Format("GUID IN ({0})", VaultTypesHelper.GuidFilterFromList(revisionGuids)), options);
      RegisterRevisionsInCache(revisions);
      return revisions;
    }

    /// <summary>
    /// This overload makes no query of its own: each revision is taken from its item object through
    /// VaultTypesHelper.EffectiveRevision, and the tree walks fetch those items with
    /// includeRevisions true.
    /// </summary>
    public VaultItemRevisionList CacheRevisions(VaultItemList items)
    {
      VaultItemRevisionList revisions = new VaultItemRevisionList();
      foreach (VaultItem item in items)
      {
        VaultItemRevision revision = VaultTypesHelper.EffectiveRevision(item);
        revisions.Add(revision);
      }
      RegisterRevisionsInCache(revisions);
      return revisions;
    }

    public VaultItemRevisionLinkList CacheRevisionLinks(List<string> revisionGuids)
    {
      if (revisionGuids.Count == 0) { return new VaultItemRevisionLinkList(); }
      // Links are only grouped under their parent revision; unlike item links, they are not
      // indexed by their own GUID.
      VaultItemRevisionLinkList links = vault.GetItemRevisionLinks(string.Format("ParentItemRevisionGUID IN ({0}) ORDER BY ParentItemRevisionGUID", VaultTypesHelper.GuidFilterFromList(revisionGuids)), null);
      RegisterRevisionChilds(links);
      return links;
    }

    public VaultItemRevisionLinkList CacheRevisionLinks(VaultItemRevisionList revisions)
    {
      List<string> guids = new List<string>();
      foreach (VaultItemRevision revision in revisions) { guids.Add(revision.GUID); }
      return CacheRevisionLinks(guids);
    }

    public VaultItemList CacheItems(List<string> itemGuids, bool includeRevisions)
    {
      if (itemGuids.Count == 0) { return new VaultItemList(); }
      // Item and revision lifecycle states are always requested; includeRevisions adds both the
      // effective latest and the latest revision of each item.
      VaultRequestOptions options = new VaultRequestOptions(VaultRequestOption.IncludeLifeCycleState, VaultRequestOption.IncludeRevisionLifeCycleState);
      if (includeRevisions) { options.Add(VaultRequestOption.IncludeEffectiveLatestItemRevision); options.Add(VaultRequestOption.IncludeLatestItemRevision); }
      VaultItemList items = vault.GetItems(string.Format("GUID IN ({0})", VaultTypesHelper.GuidFilterFromList(itemGuids)), options);
      RegisterItemsInCache(items);
      return items;
    }

    /// <summary>
    /// Fetches every item whose FolderGUID is in the list. The items are registered by GUID and
    /// also grouped by folder for GetFolderItems.
    /// </summary>
    public VaultItemList CacheItems(VaultFolderList folders, bool includeRevisions)
    {
      if (folders.Count == 0) { return new VaultItemList(); }
      // Up to 50 folders are allowed. When called from CacheFolderTree, the count includes every
      // descendant folder, so a subtree of 51 folders throws before any query.
      if (folders.Count > 50)
      {
        throw new ApplicationException("Limit of folders (<50) to be acquired in one request is exceeded. Try to choose folder with lower position in folder tree.");
      }
      VaultRequestOptions options = new VaultRequestOptions(VaultRequestOption.IncludeLifeCycleState, VaultRequestOption.IncludeRevisionLifeCycleState);
      if (includeRevisions) { options.Add(VaultRequestOption.IncludeEffectiveLatestItemRevision); options.Add(VaultRequestOption.IncludeLatestItemRevision); }
      VaultItemList items = vault.GetItems(string.Format("FolderGUID IN ({0})", VaultTypesHelper.GuidFilterFromList(folders.ToGuidList())), options);
      RegisterItemsInCache(items);
      RegisterFolderChilds(items);
      return items;
    }

    /// <summary>
    /// Several revisions of one item put the same item GUID into the query list more than once.
    /// </summary>
    public VaultItemList CacheItems(VaultItemRevisionList revisions, bool includeRevisions)
    {
      List<string> guids = new List<string>();
      foreach (VaultItemRevision revision in revisions) { guids.Add(revision.ItemGUID); }
      return CacheItems(guids, includeRevisions);
    }

    /// <summary>
    /// Follows each link to its child item, so the result is the next level down, not the parents.
    /// </summary>
    public VaultItemList CacheItems(VaultItemLinkList itemLinks, bool includeRevisions)
    {
      List<string> guids = new List<string>();
      foreach (VaultItemLink link in itemLinks) { guids.Add(link.ChildItemGUID); }
      return CacheItems(guids, includeRevisions);
    }

    public VaultItemLinkList CacheItemLinks(List<string> itemGuids)
    {
      if (itemGuids.Count == 0) { return new VaultItemLinkList(); }
      // Links are registered twice: by their own GUID for GetItemLinkByGuid and grouped under
      // ParentItemGUID for GetItemLinks.
      VaultItemLinkList links = vault.GetItemLinks(string.Format("ParentItemGUID IN ({0}) ORDER BY ParentItemGUID", VaultTypesHelper.GuidFilterFromList(itemGuids)), null);
      RegisterItemLinksInCache(links);
      RegisterItemChilds(links);
      return links;
    }

    public VaultItemLinkList CacheItemLinks(VaultItemList items)
    {
      List<string> guids = new List<string>();
      foreach (VaultItem item in items) { guids.Add(item.GUID); }
      return CacheItemLinks(guids);
    }

    public void CacheFolderTree(List<string> folderGuids)
    {
      VaultFolderList folders = CacheFolders(folderGuids);
      // folders is passed both as the level to expand and as the result list, so afterwards it
      // holds the roots plus every descendant. The first level is enumerated before anything is
      // appended to it.
      CacheChildFolders(folders, true, folders);
      // Grouping only once the whole subtree is in one list gives each parent its complete child
      // list in a single Add; a later grouping for the same parent would be dropped.
      RegisterFolderChilds(folders);
      VaultItemList items = CacheItems(folders, true);
      CacheItemTree(items.ToGuidList(), true);
    }

    /// <summary>
    /// Each level fetches the items, their links, their revisions, those revisions' links and the
    /// linked child revisions. The next level is the linked child items plus the items that own the
    /// linked revisions. Example: item A links to item B, and A's revision links to revision r of
    /// item C, so the next level is [B, C].
    /// </summary>
    public void CacheItemTree(List<string> itemGuids, bool skipInitialItems)
    {
      // HashSet.Add returns false for a GUID already present, so this drops both GUIDs taken at
      // earlier levels and repeats within this list; ToList runs the filter once, before any
      // query. The set is never cleared, so repeating a walk with the same roots on one instance
      // returns at once.
      itemGuids = itemGuids.Where(g => treeGuids.Add(g)).ToList();
      if (itemGuids.Count == 0) { return; }
      List<string> childGuids = new List<string>();
      VaultItemRevisionList revisitions = null;
      VaultItemRevisionLinkList revisionLinks = null;
      VaultItemList items = null;
      VaultItemLinkList links = null;
      items = CacheItems(itemGuids, true);
      links = CacheItemLinks(items);
      foreach (VaultItemLink link in links) { childGuids.Add(link.ChildItemGUID); }
      revisitions = CacheRevisions(items);
      revisionLinks = CacheRevisionLinks(revisitions);
      // revisitions now holds the child revisions named by the links, not the items' own
      // revisions.
      revisitions = CacheRevisions(revisionLinks);
      foreach (VaultItemRevision revision in revisitions) { childGuids.Add(revision.ItemGUID); }
      // Recursion stops when a level yields no child GUIDs that an earlier level has not taken, so
      // links that form a cycle end here.
      CacheItemTree(childGuids, false);
    }

    /// <summary>
    /// Fetches, with parameters, the child revisions that the links point to.
    /// </summary>
    public VaultItemRevisionList CacheRevisions(VaultItemRevisionLinkList revisionLinks)
    {
      List<string> guids = new List<string>();
      foreach (VaultItemRevisionLink rl in revisionLinks) { guids.Add(rl.ChildItemRevisionGUID); }
      return CacheRevisions(guids, true);
    }

    /// <summary>
    /// Each level gathers the revisions linked directly from these revisions, the effective
    /// revisions of items linked from their items, and the revisions linked from those. Example:
    /// revision r of item X links to s, X links to item Y whose effective revision y links to z, so
    /// the next level is [s, y, z].
    /// </summary>
    public void CacheRevisionTree(List<string> revisions)
    {
      // A revision taken by an earlier level is not taken again, so links that form a cycle end.
      revisions = revisions.Where(g => treeGuids.Add(g)).ToList();
      if (revisions.Count == 0) { return; }
      List<string> childGuids = new List<string>();
      VaultItemRevisionList revisitions = null;
      VaultItemRevisionLinkList revisionLinks = null;
      VaultItemList items = null;
      VaultItemLinkList links = null;
      revisitions = CacheRevisions(revisions, true);
      revisionLinks = CacheRevisionLinks(revisitions);
      foreach (VaultItemRevisionLink link in revisionLinks) { childGuids.Add(link.ChildItemRevisionGUID); }
      items = CacheItems(revisitions, true);
      links = CacheItemLinks(items);
      items = CacheItems(links, true);
      revisitions = CacheRevisions(items);
      foreach (VaultItemRevision revision in revisitions) { childGuids.Add(revision.GUID); }
      revisionLinks = CacheRevisionLinks(revisitions);
      foreach (VaultItemRevisionLink link in revisionLinks) { childGuids.Add(link.ChildItemRevisionGUID); }
      CacheRevisionTree(childGuids);
    }

    public VaultFolder GetFolderByGuid(string folderGuid)
    {
      VaultFolder folder;
      // Returns null when the GUID is not cached.
      folderGuidObjectCache.TryGetValue(folderGuid, out folder);
      return folder;
    }

    /// <summary>
    /// A missing GUID gives null; only KeyNotFoundException is caught.
    /// </summary>
    public VaultItem GetItemByGuid(string itemGuid)
    {
      try
      {
        return itemGuidObjectCache[itemGuid];
      }
      catch (KeyNotFoundException)
      {
        return null;
      }
    }

    public VaultItemRevision GetRevisionByGuid(string revisionGuid)
    {
      try
      {
        return revisionGuidObjectCache[revisionGuid];
      }
      catch (KeyNotFoundException)
      {
        return null;
      }
    }

    /// <summary>
    /// On a miss an empty list is created and stored, so the caller always gets a list. Because
    /// registration only adds, a later CacheItems for this folder keeps this stored list rather
    /// than its grouped items.
    /// </summary>
    public VaultItemList GetFolderItems(string folderGuid)
    {
      try
      {
        return folderGuidItemsCache[folderGuid];
      }
      catch (KeyNotFoundException)
      {
        VaultItemList items = new VaultItemList();
        folderGuidItemsCache.Add(folderGuid, items);
        return items;
      }
    }

    /// <summary>
    /// Same create-on-miss rule as GetFolderItems: an empty list stored here stays in place of a
    /// later grouping.
    /// </summary>
    public VaultFolderList GetFolderFolders(string folderGuid)
    {
      try
      {
        return folderGuidFoldersCache[folderGuid];
      }
      catch (KeyNotFoundException)
      {
        VaultFolderList folders = new VaultFolderList();
        folderGuidFoldersCache.Add(folderGuid, folders);
        return folders;
      }
    }

    /// <summary>
    /// Same create-on-miss rule; the list holds only links fetched by CacheItemLinks with this item
    /// as parent.
    /// </summary>
    public VaultItemLinkList GetItemLinks(string itemGuid)
    {
      try
      {
        return itemGuidLinksCache[itemGuid];
      }
      catch (KeyNotFoundException)
      {
        VaultItemLinkList links = new VaultItemLinkList();
        itemGuidLinksCache.Add(itemGuid, links);
        return links;
      }
    }

    /// <summary>
    /// Only links fetched through CacheItemLinks are indexed here.
    /// </summary>
    public VaultItemLink GetItemLinkByGuid(string itemLinkGuid)
    {
      try
      {
        return itemLinkGuidObjectCache[itemLinkGuid];
      }
      catch (KeyNotFoundException)
      {
        return null;
      }
    }

    /// <summary>
    /// Same create-on-miss rule, for revisions with no grouped links yet.
    /// </summary>
    public VaultItemRevisionLinkList GetRevisionLinks(string revisionGuid)
    {
      try
      {
        return revisonGuidLinksCache[revisionGuid];
      }
      catch (KeyNotFoundException)
      {
        VaultItemRevisionLinkList links = new VaultItemRevisionLinkList();
        revisonGuidLinksCache.Add(revisionGuid, links);
        return links;
      }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate GUID, and the exception is swallowed,
    /// so a cached object keeps its first fetched version. ArgumentNullException for a null GUID
    /// derives from ArgumentException and is swallowed too.
    /// </summary>
    void RegisterFoldersInCache(VaultFolderList childFolders)
    {
      foreach (VaultFolder f in childFolders)
      {
        try
        {
          folderGuidObjectCache.Add(f.GUID, f);
        }
        catch (ArgumentException) { }
      }
    }
    /// <summary>
    /// Same first-wins rule as RegisterFoldersInCache.
    /// </summary>
    void RegisterItemsInCache(VaultItemList items)
    {
      foreach (VaultItem item in items)
      {
        try
        {
          itemGuidObjectCache.Add(item.GUID, item);
        }
        catch (ArgumentException) { }
      }
    }
    /// <summary>
    /// Same first-wins rule; revisions taken from items and those fetched by GUID share this
    /// dictionary.
    /// </summary>
    void RegisterRevisionsInCache(VaultItemRevisionList revisions)
    {
      foreach (VaultItemRevision revision in revisions)
      {
        try
        {
          revisionGuidObjectCache.Add(revision.GUID, revision);
        }
        catch (ArgumentException) { }
      }
    }
    /// <summary>
    /// Same first-wins rule, keyed by the link's own GUID.
    /// </summary>
    void RegisterItemLinksInCache(VaultItemLinkList itemLinks)
    {
      foreach (VaultItemLink link in itemLinks)
      {
        try
        {
          itemLinkGuidObjectCache.Add(link.GUID, link);
        }
        catch (ArgumentException) { }
      }
    }

    /// <summary>
    /// Builds one new list per ParentFolderGUID. A parent that already has a list, even an empty
    /// one made by GetFolderFolders, keeps it, and this group is dropped.
    /// </summary>
    void RegisterFolderChilds(VaultFolderList folders)
    {
      var q = from f in folders group f by f.ParentFolderGUID into g select new { FolderGuid = g.Key, Folders = g };
      foreach (var f in q)
      {
        try
        {
          VaultFolderList folderList = new VaultFolderList();
          foreach (VaultFolder folder in f.Folders)
          {
            folderList.Add(folder);
          }
          folderGuidFoldersCache.Add(f.FolderGuid, folderList);
        }
        catch (ArgumentException) { }
      }
    }

    /// <summary>
    /// Same grouping rule under ParentItemRevisionGUID; a revision with no links gets no entry
    /// here.
    /// </summary>
    void RegisterRevisionChilds(VaultItemRevisionLinkList revisionLinks)
    {
      var q = from l in revisionLinks group l by l.ParentItemRevisionGUID into g select new { RevisinGuid = g.Key, Links = g };
      foreach (var r in q)
      {
        try
        {
          VaultItemRevisionLinkList links = new VaultItemRevisionLinkList();
          foreach (VaultItemRevisionLink link in r.Links)
          {
            links.Add(link);
          }
          revisonGuidLinksCache.Add(r.RevisinGuid, links);
        }
        catch (ArgumentException) { }
      }
    }

    /// <summary>
    /// Same grouping rule under each item's FolderGUID, for GetFolderItems.
    /// </summary>
    void RegisterFolderChilds(VaultItemList items)
    {
      var q = from l in items group l by l.FolderGUID into g select new { FolderGuid = g.Key, Items = g };
      foreach (var r in q)
      {
        try
        {
          VaultItemList itemList = new VaultItemList();
          foreach (VaultItem item in r.Items)
          {
            itemList.Add(item);
          }
          folderGuidItemsCache.Add(r.FolderGuid, itemList);
        }
        catch (ArgumentException) { }
      }
    }

    /// <summary>
    /// Same grouping rule under ParentItemGUID, for GetItemLinks.
    /// </summary>
    void RegisterItemChilds(VaultItemLinkList itemLinks)
    {
      var q = from l in itemLinks group l by l.ParentItemGUID into g select new { ItemGuid = g.Key, Links = g };
      foreach (var i in q)
      {
        try
        {
          VaultItemLinkList links = new VaultItemLinkList();
          foreach (VaultItemLink link in i.Links)
          {
            links.Add(link);
          }
          itemGuidLinksCache.Add(i.ItemGuid, links);
        }
        catch (ArgumentException) { }
      }
    }
  }
}
