/*
 * Stand-in for the Vault server behind the maker's Vault SDK, which cannot be had. A vault is a
 * folder (named by a file URL or a path, relative to the application's folder) holding vault.xml
 * and the revision archives <revision GUID>.zip. vault.xml is a <Vault GUID HRID PartCatalogUrl>
 * element whose children are rows, one element per row, named by table, columns as attributes
 * (see Tables). Filters are evaluated over those rows by System.Data.DataTable.Select, the ORDER BY
 * part as its sort. App_Data/ holds the empty target vault of a fresh start, laid out in Host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Melnotro.Sdk.DxpAppServer.VaultServiceProxy;

namespace Melnotro.Sdk.DxpAppServer
{
    public class FolderVault : IVault
    {
        public const string DataFileName = "vault.xml";

        /// <summary>The tables of vault.xml and their columns.</summary>
        public static readonly Dictionary<string, string[]> Tables = new Dictionary<string, string[]>
        {
            { "Folder", new[] { "GUID", "HRID", "ParentFolderGUID", "FolderTypeGUID" } },
            { "Item", new[] { "GUID", "HRID", "ContentTypeGUID", "FolderGUID", "LifeCycleDefinitionGUID", "RevisionNamingSchemeGUID", "Description" } },
            // A revision is released unless Released="false"; its content type defaults to its item's.
            { "Revision", new[] { "GUID", "HRID", "ItemGUID", "ContentTypeGUID", "RevisionId", "Comment", "Description", "Released" } },
            { "ItemLink", new[] { "GUID", "HRID", "ParentVaultGUID", "ParentItemGUID", "ChildVaultGUID", "ChildItemGUID" } },
            { "RevisionLink", new[] { "GUID", "HRID", "ParentVaultGUID", "ParentItemRevisionGUID", "ChildVaultGUID", "ChildItemRevisionGUID", "Data" } },
            // Parameters of revisions, item links and revision links (OwnerGUID).
            { "Parameter", new[] { "OwnerGUID", "HRID", "Value" } },
            // ObjectType 0 item, 1 revision, 2 item link, 3 revision link; GUID is the object in this vault.
            { "AcquisitionPointer", new[] { "GUID", "ObjectType", "SourceVault", "SourceGUID" } },
            { "LifeCycleDefinition", new[] { "GUID", "HRID" } },
            { "RevisionNamingScheme", new[] { "GUID", "HRID", "InitialRevisionId" } },
            { "ContentType", new[] { "GUID", "HRID" } },
        };

        private readonly string folder;
        private DataSet data;

        public FolderVault(string url, string session)
        {
            folder = FolderOf(url);
            SessionID = session;
            XElement root = XDocument.Load(Path.Combine(folder, DataFileName)).Root;
            Guid = (string)root.Attribute("GUID");
            VaultInfo = new VaultInfo { HRID = (string)root.Attribute("HRID") };
            PartCatalogUrl = (string)root.Attribute("PartCatalogUrl");
            data = new DataSet();
            foreach (var table in Tables)
                data.Tables.Add(table.Key).Columns.AddRange(table.Value.Select(c => new DataColumn(c)).ToArray());
            foreach (XElement row in root.Elements())
            {
                DataTable table = data.Tables[row.Name.LocalName];
                if (table == null)
                    throw new ApplicationException(string.Format("Unknown element {0} in {1}", row.Name, DataFileName));
                DataRow r = table.NewRow();
                foreach (XAttribute a in row.Attributes())
                    r[a.Name.LocalName] = a.Value;
                table.Rows.Add(r);
            }
        }

        /// <summary>The folder a vault or part catalog URL names: a file URL, or a path relative to the application's folder.</summary>
        internal static string FolderOf(string url)
        {
            return url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, url));
        }

        public string Guid { get; private set; }
        public string PartCatalogUrl { get; private set; }
        public string SessionID { get; private set; }
        public VaultInfo VaultInfo { get; private set; }

        public string NewGuid()
        {
            return VaultObject.NewGuid();
        }

        /// <summary>Rows of a table matching a filter; "IN ()" matches nothing.</summary>
        private DataRow[] Select(string table, string filter)
        {
            filter = Regex.Replace(filter ?? "", @"\bIN\s*\(\s*\)", "IN (NULL)", RegexOptions.IgnoreCase);
            string sort = "";
            Match orderBy = Regex.Match(filter, @"\s*\bORDER\s+BY\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (orderBy.Success)
            {
                sort = orderBy.Groups[1].Value.Trim();
                filter = filter.Substring(0, orderBy.Index);
            }
            lock (this)
                return data.Tables[table].Select(filter, sort);
        }

        private static string Value(DataRow row, string column)
        {
            return row.IsNull(column) ? null : (string)row[column];
        }

        private static string Quote(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        private IEnumerable<T> Parameters<T>(string ownerGuid, Func<string, string, T> make)
        {
            return Select("Parameter", "OwnerGUID = " + Quote(ownerGuid)).Select(r => make(Value(r, "HRID"), Value(r, "Value")));
        }

        public VaultFolderList GetFolders(string filter, VaultRequestOptions options = null)
        {
            VaultFolderList result = new VaultFolderList();
            result.AddRange(Select("Folder", filter).Select(r => new VaultFolder
            {
                GUID = Value(r, "GUID"), HRID = Value(r, "HRID"), ParentFolderGUID = Value(r, "ParentFolderGUID"), FolderTypeGUID = Value(r, "FolderTypeGUID")
            }));
            return result;
        }

        public void AddFolder(VaultFolder folder)
        {
            if (string.IsNullOrEmpty(folder.GUID))
                folder.GUID = NewGuid();
            lock (this)
            {
                data.Tables["Folder"].Rows.Add(folder.GUID, folder.HRID, folder.ParentFolderGUID, folder.FolderTypeGUID);
                Save();
            }
        }

        public VaultItemList GetItems(string filter, VaultRequestOptions options)
        {
            VaultItemList result = new VaultItemList();
            foreach (DataRow r in Select("Item", filter))
            {
                VaultItem item = new VaultItem(Value(r, "HRID"), Value(r, "ContentTypeGUID"), Value(r, "FolderGUID"), Value(r, "LifeCycleDefinitionGUID"), Value(r, "RevisionNamingSchemeGUID"), false)
                {
                    GUID = Value(r, "GUID"), Description = Value(r, "Description")
                };
                if (options != null && options.Contains(VaultRequestOption.IncludeEffectiveLatestItemRevision))
                    item.EffectiveLatestRevision = GetItemRevisions("ItemGUID = " + Quote(item.GUID) + " AND (Released IS NULL OR Released <> 'false')", null).LastOrDefault();
                result.Add(item);
            }
            return result;
        }

        public VaultItemRevisionList GetItemRevisions(string filter, VaultRequestOptions options)
        {
            VaultItemRevisionList result = new VaultItemRevisionList();
            foreach (DataRow r in Select("Revision", filter))
            {
                VaultItemRevision revision = new VaultItemRevision
                {
                    GUID = Value(r, "GUID"), HRID = Value(r, "HRID"), ItemGUID = Value(r, "ItemGUID"), ContentTypeGUID = Value(r, "ContentTypeGUID"),
                    Comment = Value(r, "Comment"), Description = Value(r, "Description")
                };
                if (revision.ContentTypeGUID == null)
                    revision.ContentTypeGUID = Select("Item", "GUID = " + Quote(revision.ItemGUID)).Select(i => Value(i, "ContentTypeGUID")).FirstOrDefault();
                revision.SetRevisionId(Value(r, "RevisionId"));
                revision.RevisionParameters.AddRange(Parameters(revision.GUID, (h, v) => new VaultItemRevisionParameter(h, v, false)));
                result.Add(revision);
            }
            return result;
        }

        public VaultItemLinkList GetItemLinks(string filter, VaultRequestOptions options)
        {
            VaultItemLinkList result = new VaultItemLinkList();
            foreach (DataRow r in Select("ItemLink", filter))
            {
                VaultItemLink link = new VaultItemLink(Value(r, "ParentVaultGUID") ?? Guid, Value(r, "ParentItemGUID"), Value(r, "ChildVaultGUID") ?? Guid, Value(r, "ChildItemGUID"))
                {
                    GUID = Value(r, "GUID"), HRID = Value(r, "HRID")
                };
                link.LinkParameters.AddRange(Parameters(link.GUID, (h, v) => new VaultItemLinkParameter(h, v, false)));
                result.Add(link);
            }
            return result;
        }

        public VaultItemRevisionLinkList GetItemRevisionLinks(string filter, VaultRequestOptions options)
        {
            VaultItemRevisionLinkList result = new VaultItemRevisionLinkList();
            foreach (DataRow r in Select("RevisionLink", filter))
            {
                VaultItemRevisionLink link = new VaultItemRevisionLink(Value(r, "ParentVaultGUID") ?? Guid, Value(r, "ParentItemRevisionGUID"), Value(r, "ChildVaultGUID") ?? Guid, Value(r, "ChildItemRevisionGUID"), Value(r, "Data"))
                {
                    GUID = Value(r, "GUID"), HRID = Value(r, "HRID")
                };
                link.LinkParameters.AddRange(Parameters(link.GUID, (h, v) => new VaultItemRevisionLinkParameter(h, v, false)));
                result.Add(link);
            }
            return result;
        }

        public List<VaultLifeCycleDefinition> GetLifeCycleDefinitions(string filter, VaultRequestOptions options)
        {
            return Select("LifeCycleDefinition", filter).Select(r => new VaultLifeCycleDefinition { GUID = Value(r, "GUID"), HRID = Value(r, "HRID") }).ToList();
        }

        public List<VaultRevisionNamingScheme> GetRevisionNamingSchemes(string filter, VaultRequestOptions options)
        {
            return Select("RevisionNamingScheme", filter).Select(r => new VaultRevisionNamingScheme
            {
                GUID = Value(r, "GUID"), HRID = Value(r, "HRID"), InitialRevisionId = Value(r, "InitialRevisionId")
            }).ToList();
        }

        public List<VaultContentType> GetContentTypes(string filter, VaultRequestOptions options)
        {
            return Select("ContentType", filter).Select(r => new VaultContentType { GUID = Value(r, "GUID"), HRID = Value(r, "HRID") }).ToList();
        }

        public _ALU_AcquisitionPointerList GetAcqusitionPointers(string filter)
        {
            _ALU_AcquisitionPointerList result = new _ALU_AcquisitionPointerList();
            result.AddRange(Select("AcquisitionPointer", filter).Select(r => new ALU_AcquisitionPointer
            {
                GUID = Value(r, "GUID"), ObjectType = int.Parse(Value(r, "ObjectType")), SourceVaultGUID = Value(r, "SourceVault"), SourceGUID = Value(r, "SourceGUID")
            }));
            return result;
        }

        /// <summary>A file URL of the revision's archive (a zip of its files) beside vault.xml.</summary>
        public string GetItemRevisionDownloadUrl(string revisionGuid)
        {
            return new Uri(Path.Combine(folder, revisionGuid + ".zip")).AbsoluteUri;
        }

        /// <summary>
        /// Runs the commands in the order they were created on a copy of the data; only when all
        /// succeed do the copy and the new archives replace the vault's, so a failing script leaves
        /// the vault as it was.
        /// </summary>
        public void ExecuteScript(VaultScript script)
        {
            Dictionary<string, string> archives = new Dictionary<string, string>();
            try
            {
                lock (this)
                {
                    DataSet work = data.Copy();
                    foreach (AtomicCommandGroup group in script.Groups)
                        foreach (ScriptCommand command in group.Commands)
                            Run(command, work, archives);
                    foreach (var archive in archives)
                        File.Copy(archive.Value, Path.Combine(folder, archive.Key + ".zip"), true);
                    data = work;
                    Save();
                }
            }
            finally
            {
                foreach (string file in archives.Values)
                    File.Delete(file);
            }
        }

        private void Run(ScriptCommand command, DataSet work, Dictionary<string, string> archives)
        {
            if (command is ScriptCommandAddItem)
                foreach (VaultItem item in ((ScriptCommandAddItem)command).Items)
                {
                    work.Tables["Item"].Rows.Add(item.GUID, item.HRID, item.ContentTypeGUID, item.FolderGUID, item.LifeCycleDefinitionGUID, item.RevisionNamingSchemeGUID, item.Description);
                    foreach (VaultItemRevision revision in item.Revisions ?? new VaultItemRevisionList())
                    {
                        revision.ItemGUID = item.GUID;
                        AddRevision(work, revision);
                    }
                }
            else if (command is ScriptCommandAddRevision)
                foreach (VaultItemRevision revision in ((ScriptCommandAddRevision)command).Revisions)
                    AddRevision(work, revision);
            else if (command is ScriptCommandReleaseItemRevision)
                foreach (ScriptCommandReleaseItemRevision.Release release in ((ScriptCommandReleaseItemRevision)command).Releases)
                {
                    DataRow row = work.Tables["Revision"].Select("GUID = " + Quote(release.Revision.GUID)).SingleOrDefault();
                    if (row == null)
                        throw new ApplicationException(string.Format("Revision {0} is not in the vault.", release.Revision.GUID));
                    row["Released"] = "true";
                    foreach (VaultItemRevisionLink link in release.Links)
                    {
                        work.Tables["RevisionLink"].Rows.Add(link.GUID, link.HRID, link.ParentVaultGUID, link.ParentItemRevisionGUID, link.ChildVaultGUID, link.ChildItemRevisionGUID, link.Data);
                        AddParameters(work, link.GUID, link.LinkParameters);
                    }
                    if (release.DataFolder != "")
                    {
                        string archive = Path.GetTempFileName();
                        archives[release.Revision.GUID] = archive;
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                        {
                            zip.AddDirectory(release.DataFolder);
                            zip.Save(archive);
                        }
                    }
                }
            else if (command is ScriptCommandAddItemLink)
                foreach (VaultItemLink link in ((ScriptCommandAddItemLink)command).Links)
                {
                    work.Tables["ItemLink"].Rows.Add(link.GUID, link.HRID, link.ParentVaultGUID, link.ParentItemGUID, link.ChildVaultGUID, link.ChildItemGUID);
                    AddParameters(work, link.GUID, link.LinkParameters);
                }
            else
                foreach (ALU_AcquisitionPointer pointer in ((ScriptCommandAddAcquisitionPointer)command).Pointers)
                    work.Tables["AcquisitionPointer"].Rows.Add(pointer.GUID, pointer.ObjectType.ToString(), pointer.SourceVaultGUID, pointer.SourceGUID);
        }

        /// <summary>A revision of an item in the vault, not released until a release command.</summary>
        private static void AddRevision(DataSet work, VaultItemRevision revision)
        {
            if (work.Tables["Item"].Select("GUID = " + Quote(revision.ItemGUID)).Length == 0)
                throw new ApplicationException(string.Format("Item {0} of revision {1} is not in the vault.", revision.ItemGUID, revision.HRID));
            work.Tables["Revision"].Rows.Add(revision.GUID, revision.HRID, revision.ItemGUID, revision.ContentTypeGUID, revision.RevisionId, revision.Comment, revision.Description, "false");
            AddParameters(work, revision.GUID, revision.RevisionParameters);
        }

        private static void AddParameters(DataSet work, string owner, IEnumerable<VaultParameter> parameters)
        {
            foreach (VaultParameter parameter in parameters)
                work.Tables["Parameter"].Rows.Add(owner, parameter.HRID, parameter.ParameterValue);
        }

        private void Save()
        {
            XElement root = new XElement("Vault", new XAttribute("GUID", Guid), new XAttribute("HRID", VaultInfo.HRID ?? ""), new XAttribute("PartCatalogUrl", PartCatalogUrl ?? ""));
            foreach (DataTable table in data.Tables)
                foreach (DataRow r in table.Rows)
                    root.Add(new XElement(table.TableName, table.Columns.Cast<DataColumn>().Where(c => !r.IsNull(c)).Select(c => new XAttribute(c.ColumnName, r[c]))));
            root.Save(Path.Combine(folder, DataFileName));
        }
    }
}
