/*
 * Keeps a process-wide table of acquisition defaults keyed by content type GUID, and creates
 * target-vault folder paths on demand. The lazily built single instance resolves its settings file
 * path in its constructor and registers ten built-in defaults. Each default goes into a dictionary
 * for lookup and into a list that is serialized to XML. Callers look up a default with
 * TryGetServerDefaultForContentType, or pass a folder path to CreateIfNotExists. That method walks
 * the path one segment at a time, reusing folders found in the vault and adding the missing ones.
 * IsGuid lets callers tell a folder GUID from a backslash path before resolving it.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using Melnotro.Sdk.DxpAppServer;
using Melnotro.Classes;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    public sealed class AcquisitionServerDefaultsManager
    {
        /// <summary>
        /// Lifecycle definition GUID strings grouped as constants; InitializeDefaults takes its
        /// lifeCycleGuid arguments from here.
        /// </summary>
        struct LifecycleDefinitionGuid
        {
            public const string SimpleLifecycleWithApprovals = "09223CF3-079A-4F42-87D0-50D679A8F337";
            public const string SimpleLifecycle = "78DFFA21-AB49-4D33-AFA4-0F8D68900AA1";
            public const string StructuredLifecycleWithApprovals = "107D1BCE-9CE2-45CB-BF85-A6CCEC4C78E4";
            public const string StructuredLifecycle = "36879DB6-BFA0-4F67-9B2C-7D5895F7225D";
            public const string BasicLifecycle = "41285D71-3B08-4A1F-8689-4B95C28FBFAE";
            public const string ComponentLifecycle = "C4BB0CA7-F885-4689-95FC-1A5555D20C88";
        }

        struct LifecycleStateGuid
        {
            public const string Released = "C94A9D87-DE22-4BE7-AEE4-C062168FB4CE";
        }

        /// <summary>
        /// Revision naming scheme GUIDs that InitializeDefaults passes as namingSchemeGuid.
        /// </summary>
        struct RevisionNamingSchemeGuid
        {
            public const string Level3RevisionScheme = "630F4AC3-EB17-4D32-843C-5A8CA49B8CC2";
            public const string Level2RevisionScheme = "6B8F9CD1-87B1-41F4-BDDE-FDEED52ABEEA";
            public const string Level1RevisionScheme = "E9197BDA-E9EF-4360-8F74-E72904E1C0EE";
            public const string ComponentRevisionScheme = "A0408D26-0192-420C-971D-4CFC0DC569F2";
        } 

        #region Singleton
        /// <summary>
        /// Marked volatile so that a thread which sees a non-null reference outside the lock also
        /// sees a fully constructed instance.
        /// </summary>
        static volatile AcquisitionServerDefaultsManager instance;
        static object syncRoot = new Object();
        /// <summary>
        /// Runs once per process through Instance. The settings path is resolved before the
        /// built-in defaults are registered, and the constructor does not read the file.
        /// </summary>
        private AcquisitionServerDefaultsManager() 
        {
            settingFile = AppsServerConfigWrapper.Instance.GetDataPath("settings", "defaults", "server_defaults.xml");
            InitializeDefaults();
		}

        public static AcquisitionServerDefaultsManager Instance 
        {
            get 
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // instance.
                if (instance == null) 
                {
                   lock (syncRoot) 
                   {
                      if (instance == null) 
                          instance = new AcquisitionServerDefaultsManager();
                   }
                }
                return instance;
            }
        }

        #endregion
        #region Class Members
        /// <summary>
        /// Lookup side of the defaults, with one entry per content type GUID; AddDefault and
        /// RegisterDefaultsInByLists fill it from the same objects held in serverDefaults.
        /// </summary>
        Dictionary<string, AcquisitionServerDefault> defaultsByContentType = new Dictionary<string, AcquisitionServerDefault>();
        
        /// <summary>
        /// Xml with actual list of AcquisitionServerDefaults
        /// </summary>
        private List<AcquisitionServerDefault> serverDefaults = new List<AcquisitionServerDefault>();

        /// <summary>
        /// Returns the live list, not a copy, so entries added or removed through it are not
        /// reflected in defaultsByContentType.
        /// </summary>
        public List<AcquisitionServerDefault> ServerDefaults
        {
            get { return serverDefaults; }
        }

        /// <summary>
        /// Checked by CreateIfNotExists before the vault is touched; a path found here skips the
        /// folder walk and returns the stored GUID.
        /// </summary>
        Dictionary<string, string> folderGuidByPath = new Dictionary<string, string>();

        /// <summary>
        /// One serializer for the whole list, shared by SaveDefaultsToFile and
        /// LoadDefaultsFromFile.
        /// </summary>
        XmlSerializer xmlSaver = new XmlSerializer(typeof(List<AcquisitionServerDefault>));

        string settingFile = "";
        #endregion
        #region Public Members

        /// <summary>
        /// Return false if no default is registered for the contentType
        /// </summary>
        /// <param name="contentTypeGuid"></param>
        /// <returns></returns>
        public bool TryGetServerDefaultForContentType(string contentTypeGuid, out AcquisitionServerDefault serverDefault)
        {
            // A null contentTypeGuid makes Dictionary.TryGetValue throw ArgumentNullException
            // instead of returning false.
            return  defaultsByContentType.TryGetValue(contentTypeGuid, out serverDefault);
        }

        /// <summary>
        /// Returns the GUID of the deepest folder in folderPath, creating any missing folders in
        /// targetVault. The content type must have a registered default, because its FolderTypeGuid
        /// is given to the last folder if that folder is created.
        /// </summary>
        public string CreateIfNotExists(string folderPath, string contentType, IVault targetVault)
        {
            string folderGuid = string.Empty;
            if (!folderGuidByPath.TryGetValue(folderPath, out folderGuid))
            {
                // The indexer throws KeyNotFoundException when no default is registered for
                // contentType.
                AcquisitionServerDefault serverDefault = defaultsByContentType[contentType];

                folderGuid = CreateFolderTree(folderPath, targetVault, serverDefault);
            }
            return folderGuid;
        }

        public bool IsGuid(string folderId)
        {
            // This is a shape test, not a parse: null fails, and so does a path such as
            // [ContentCart]\Components. Any 36-character string that contains a hyphen and no
            // backslash passes.
            return (folderId != null && (folderId.Length == 36 && folderId.Contains("-") && !folderId.Contains("\\")));
        }
        #endregion
        #region Private Members

        /// <summary>
        /// Walks folderPath from the root, matching one segment per level by HRID under the
        /// previous level's GUID and creating the folder where the vault has none. Returns the GUID
        /// of the last segment, or an empty string when the path has no segments.
        /// </summary>
        private string CreateFolderTree(string folderPath, IVault targetVault, AcquisitionServerDefault folderDefaults)
        {
            string parentFolderGuid = string.Empty;
            string folderHridPath = string.Empty;
            // Empty segments are dropped, so leading, trailing or doubled backslashes add no extra
            // level.
            List<string> folderNameList = folderPath.Split(new [] {'\\'}, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < folderNameList.Count; i++)
            {
                string separator = i == folderNameList.Count - 1 ? string.Empty : @"\";
                // used to store folder HRID if created
                string folderHrid = string.Empty;
             
                // At the root level, folders whose ParentFolderGUID is empty or NULL match. Single
                // quotes are doubled so that a name containing an apostrophe stays inside the
                // query's string literal.
                string parentFolderClause = parentFolderGuid == string.Empty ? @"ParentFolderGUID = '' OR ParentFolderGUID IS NULL" : string.Format("ParentFolderGUID = '{0}'", parentFolderGuid.Replace("'", "''"));
                string folderClause = string.Format(@"(HRID = '{0}') AND ({1})", folderNameList[i].Replace("'", "''"), parentFolderClause);
                var existedFolders = targetVault.GetFolders(folderClause);
                if (existedFolders.Count==0)
                {
                    // A new folder takes the segment as its name plus a fixed type GUID, which the
                    // branches below may replace.
                    VaultFolder aFolder = new VaultFolder(folderNameList[i], "28E8A24F-56A4-4384-93B1-BEC0FB2687AD", true);
                    // The branches are tested in order, so the last segment always gets the
                    // default's FolderTypeGuid, even when it is named Components or contains Cart.
                    // For [ContentCart]\Components, level 0 takes the Cart branch and level 1
                    // takes FolderTypeGuid.
                    if (i == folderNameList.Count - 1)
                    {
                        aFolder.FolderTypeGUID = folderDefaults.FolderTypeGuid;
                    }
                    else if (i == 0 && folderNameList[i].Contains("Cart"))
                    {
                        aFolder.FolderTypeGUID = "D401A12E-572D-4E10-B9BA-1032379166F1";
                    }
                    else if (folderNameList[i].Equals("Components"))
                    {
                        aFolder.FolderTypeGUID = "89B6B381-D64E-456E-BF2A-E08CBB186A84";
                    }
                    // At level 0 the parent GUID is empty, which places the folder at the root,
                    // matching the root clause of the query.
                    aFolder.ParentFolderGUID = parentFolderGuid;
                    targetVault.AddFolder(aFolder);
                    // The new folder's GUID becomes the parent for the next level's query and
                    // link.
                    parentFolderGuid = aFolder.GUID;
                    folderHrid = aFolder.HRID;
                }
                else
                {
                    // When several folders match, the first one returned is taken.
                    parentFolderGuid = existedFolders[0].GUID;
                    folderHrid = existedFolders[0].HRID;
                }
                
                folderHridPath += folderHrid + separator;
            }
            return parentFolderGuid;
        }

        /// <summary>
        /// Registers ten built-in defaults, each placing one content type under a [ContentCart]
        /// folder path with a lifecycle, a revision naming scheme and an item name template.
        /// Because AddDefault skips a content type that is already registered, the first entry for
        /// a GUID wins.
        /// </summary>
        private void InitializeDefaults()
        {
            AddDefault(
                contentTypeGuid: "CB3C11C4-E317-11DF-B822-12313F0024A2",
                folderTypeGuid: "89B6B381-D64E-456E-BF2A-E08CBB186A84",
                folderPath: @"[ContentCart]\Components",
                lifeCycleGuid: LifecycleDefinitionGuid.ComponentLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.ComponentRevisionScheme,
                nameTemplate: "CMP-{00000}");
            AddDefault(
                contentTypeGuid: "CB09A478-E317-11DF-B822-12313F0024A2",
                folderTypeGuid: "CA868FAC-E317-11DF-B822-12313F0024A2",
                folderPath: @"[ContentCart]\Components\Models\Footprints",
                lifeCycleGuid: LifecycleDefinitionGuid.ComponentLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "PCC-{00000}");
            AddDefault(
                contentTypeGuid: "CB22DA24-E317-11DF-B822-12313F0024A2",
                folderTypeGuid: "CA9FB298-E317-11DF-B822-12313F0024A2",
                folderPath: @"[ContentCart]\Components\Models\Symbols",
                lifeCycleGuid: LifecycleDefinitionGuid.ComponentLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "SYM-{00000}");
            AddDefault(
                contentTypeGuid: "CB8A2ED6-E317-11DF-B822-12313F0024A2",
                folderTypeGuid: "6F88FE8D-EA44-4A12-AA14-209931C6EBA9",
                folderPath: @"[ContentCart]\Components\Models\Simulation",
                lifeCycleGuid: LifecycleDefinitionGuid.BasicLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "SIM-{00000}");
            AddDefault(
                contentTypeGuid: "4CA36109-6D59-4C66-8F48-F874769D26CE",
                folderTypeGuid: "95E7C9F8-B229-4C31-8E28-17A1541634FC",
                folderPath: @"[ContentCart]\Components\PCL",
                lifeCycleGuid: LifecycleDefinitionGuid.BasicLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "PCL-{00000}");
            AddDefault(
                contentTypeGuid: "864DA83E-1A67-4025-B131-2693EB12AAC6",
                folderTypeGuid: "53BD8448-E207-438A-9662-5EEB050EBDA9",
                folderPath: @"[ContentCart]\Content\Schematic templates",
                lifeCycleGuid: LifecycleDefinitionGuid.SimpleLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "SCHDOT-{00000}");
            AddDefault(
                contentTypeGuid: "CB55DA5A-E317-11DF-B822-12313F0024A2",
                folderTypeGuid: "14F7EA81-A709-46CE-A26B-750842B63CF0",
                folderPath: @"[ContentCart]\Content\Sub-circuits",
                lifeCycleGuid: LifecycleDefinitionGuid.SimpleLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "SCH-{00000}");
            AddDefault(
                contentTypeGuid: "777CFFF9-196A-4223-8E9D-5ADC4DAEDD79",
                folderTypeGuid: "7617B559-57AF-408F-B3CD-C79971E45EFF",
                folderPath: @"[ContentCart]\Content\Preferences",
                lifeCycleGuid: LifecycleDefinitionGuid.BasicLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "PRF-{00000}");
            AddDefault(
                contentTypeGuid: "DBFEA7B9-79E6-49F3-9107-9C259A6B26DE",
                folderTypeGuid: "2543D354-6DAF-4B5C-9FB9-4641B18D5AD9",
                folderPath: @"[ContentCart]\Content\OutputJob",
                lifeCycleGuid: LifecycleDefinitionGuid.SimpleLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "OUT-{00000}");
            AddDefault(
                contentTypeGuid: "5BD1A559-DFAC-47AA-8F8F-3BCD7B78C628",
                folderTypeGuid: "84554CF2-0163-42A3-8BDF-8DEB5A952913",
                folderPath: @"[ContentCart]\Components\Models\3DModels",
                lifeCycleGuid: LifecycleDefinitionGuid.BasicLifecycle,
                namingSchemeGuid: RevisionNamingSchemeGuid.Level1RevisionScheme,
                nameTemplate: "A3D-{00000}");
        }

        /// <summary>
        /// Copies every entry of serverDefaults into defaultsByContentType; Dictionary.Add throws
        /// ArgumentException for a content type GUID that is already present.
        /// </summary>
        private void RegisterDefaultsInByLists()
        {
            foreach (var serverDefault in serverDefaults)
            {
                defaultsByContentType.Add(serverDefault.ContentTypeGuid, serverDefault);
            }
        }
                
        /// <summary>
        /// The first registration per content type wins: a repeated contentTypeGuid returns before
        /// anything is built, so the dictionary and the list either both gain the entry or neither
        /// does.
        /// </summary>
        private void AddDefault(string contentTypeGuid, string folderTypeGuid, string folderPath, string lifeCycleGuid, string namingSchemeGuid, string nameTemplate)
        {
            if (defaultsByContentType.ContainsKey(contentTypeGuid)) return;

            AcquisitionServerDefault newElem = new AcquisitionServerDefault
            {
                ContentTypeGuid = contentTypeGuid,                
                FolderPath = folderPath,
                LifeCycleGuid = lifeCycleGuid,
                NamingSchemeGuid = namingSchemeGuid,
                ItemNamingTemplate = nameTemplate,
                FolderTypeGuid = folderTypeGuid
            };

            defaultsByContentType.Add(newElem.ContentTypeGuid, newElem);
            serverDefaults.Add(newElem);
        }

        /// <summary>
        /// Writes serverDefaults as XML, creating the settings directory first; FileMode.Create
        /// replaces any existing file instead of appending to it.
        /// </summary>
        private void SaveDefaultsToFile()
        {
            if (!Directory.Exists(Path.GetDirectoryName(settingFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingFile));
            }
            using (FileStream writer = new FileStream(settingFile, FileMode.Create, FileAccess.ReadWrite))
            {
                xmlSaver.Serialize(writer, serverDefaults);
                writer.Close();
            }
        }

        /// <summary>
        /// Returns false and leaves the current defaults untouched when the settings file is
        /// missing. Otherwise the deserialized list replaces serverDefaults and is then registered
        /// for lookup by content type.
        /// </summary>
        private bool LoadDefaultsFromFile()
        {
            if (File.Exists(settingFile))
            {
                using (FileStream reader = new FileStream(settingFile, FileMode.Open, FileAccess.Read))
                {
                    serverDefaults = (List<AcquisitionServerDefault>)xmlSaver.Deserialize(reader);
                    reader.Close();
                }
                RegisterDefaultsInByLists();
                return true;
            }
            return false;
        }
        #endregion
    }
}
