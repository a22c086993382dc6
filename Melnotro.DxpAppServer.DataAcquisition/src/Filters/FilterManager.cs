using System.Collections.Generic;
using Melnotro.Sdk.DxpAppServer;
using System.Xml.Serialization;
using System.IO;
using Melnotro.Classes;

namespace Melnotro.DxpAppServer.DataAcquisition.Filters
{
    /// <summary>
    /// Manager for registration of filters processing during data acquisition, contains mechanisms for saving and loading settings.
    /// </summary>
    public sealed class FilterManager
    {
        #region Public static part
        /// <summary>
        /// Filter guids treated as built-in; the first two are the filters registered in the static
        /// constructor.
        /// </summary>
        public static  readonly IList<string> SystemFiltersGUIDList = new List<string>()
        {
            AcquisitionFilterMetaLinkReplacer.ConstLinkReplacerGuid,
            DataAcquisitionPclFilter.ConstPCLFilterGuid,
            "B3EFFD98-D36D-4579-89AE-A4DAF67D4D97",
            "55698794-F52C-4103-9A5D-4E5EEC8079FE",
            "E5C70771-6BFE-4999-8554-9F5CF4CE98C6",
            "A67A8F39-AE0E-4AB4-8914-0D284E73EB8B",
            "155EE049-E530-42C6-A085-59621E9B44A6"
        };

        /// <summary>
        /// Get all data filters registered for specific content type.
        /// </summary>
        public static readonly DataFilterIndexer DataFilters = new DataFilterIndexer();

        /// <summary>
        /// Get filters settings dictionary. Filter settings are loaded from file and saved into file.
        /// </summary>
        public static readonly Dictionary<string, AcquisitionFilterSettings> FilterSettings = new Dictionary<string, AcquisitionFilterSettings>();


        /// <summary>
        /// Get loaded meta filters.
        /// </summary>
        public static List<IAcquisitionFilterMeta> MetaFilters { get { return metaFilters; } }

        /// <summary>
        /// Get all filters currently registered.
        /// </summary>
        public static IEnumerable<IAcquisitionFilter> Filters { get { return FiltersDict.Values; } }
        
        /// <summary>
        /// Register new filter by filter object instance.
        /// </summary>
        /// <param name="filter">Filter instance.</param>
        public static void RegisterFilter(IAcquisitionFilter filter)
        {
            // Also loads and stores the filter's settings, so a duplicate guid throws before the
            // filter is added to any list.
            CheckCanRegister(filter);
            // A filter may implement both the data and the meta interface and is then registered
            // under each.
            if (filter is IAcquisitionFilterData)
            {
                foreach (string typeGuid in (filter as IAcquisitionFilterData).SupportedContentTypes)
                {
                    RegisterDataFilter(typeGuid, filter as IAcquisitionFilterData);
                }
            }

            if (filter is IAcquisitionFilterMeta)
            {
                metaFilters.Add(filter as IAcquisitionFilterMeta);               
            }
        }
        #endregion

        #region Private members.
        /// <summary>
        /// Contain all known filter instances in form of dictionary indexed by filter guid.
        /// </summary>
        private static readonly Dictionary<string, IAcquisitionFilter> FiltersDict = new Dictionary<string, IAcquisitionFilter>();

        /// <summary>
        /// Serializer for saving and loading filter settings to XML file.
        /// </summary>
        private static readonly XmlSerializer Serial = new XmlSerializer(typeof(AcquisitionFilterSettings));

        /// <summary>
        /// Data filters dictionary indexed by content type guid. Stores all data filter instances registered.
        /// </summary>
        private static Dictionary<string, List<IAcquisitionFilterData>> dataFilters = new Dictionary<string, List<IAcquisitionFilterData>>();

        /// <summary>
        /// Meta filters registered list.
        /// </summary>
        private static List<IAcquisitionFilterMeta> metaFilters = new List<IAcquisitionFilterMeta>();
        #endregion

        #region Singleton class part
        private FilterManager() { }

        /// <summary>
        /// Left empty until the static constructor sets it, before any filter is registered.
        /// </summary>
        static string settingPath = "";
        static FilterManager()
        {
            // The settings path must be set before the built-in filters and the plug-ins are
            // registered, since each registration reads its settings file from here.
            settingPath = AppsServerConfigWrapper.Instance.GetDataPath("settings", "plugins");
            // initialize filters also:
            RegisterFilter(new AcquisitionFilterMetaLinkReplacer());
            // Built-in filters are registered before plug-ins, so a plug-in reusing a built-in
            // guid fails the duplicate check.
            RegisterFilter(new DataAcquisitionPclFilter());
            // initialize filter loading.
            
            var pm = new DataAcquisition.PluginManager();
            pm.OnLoadFilter += new FilterLoadHandler(RegisterFilter);
            pm.LoadPlugins();
           
        }
        #endregion

        #region Settings processing

        /// <summary>
        /// Saving all filter settings on disk.
        /// </summary>
        internal static void SaveSettings()
        {
            // Writes one XML file per filter, named by its guid.
            foreach (var item in FilterSettings.Values)
            {
                SaveFilterToFile(GetFilterSettingFileName(item.Guid), item);
            }
        }

        private static void CheckCanRegister(IAcquisitionFilter filter)
        {
            if (FiltersDict.ContainsKey(filter.Guid))
            {
                throw new System.Exception("Duplicated filter registration is not allowed.");
            }

            // A missing file gives default settings, so a first run registers without a settings
            // file on disk.
            var settings = LoadFilterFromFile(GetFilterSettingFileName(filter.Guid));
            // Settings and filter are added to both dictionaries only after the load succeeds; a
            // bad XML file throws and leaves neither entry.
            settings.Assign(filter);
            FilterSettings.Add(filter.Guid, settings);
            FiltersDict.Add(filter.Guid, filter);
        }

        private static string GetFilterSettingFileName(string guid)
        {
            // For example guid "ABC" gives "<settingPath>\ABC.xml".
            return Path.Combine(settingPath, string.Format("{0}.xml", guid));
        }

        private static void RegisterDataFilter(string contentTypeGuid, IAcquisitionFilterData filter)
        {
            List<IAcquisitionFilterData> list = null;
            if (!dataFilters.TryGetValue(contentTypeGuid, out list))
            {
                list = new List<IAcquisitionFilterData>();
                dataFilters.Add(contentTypeGuid, list);
            }

            list.Add(filter);
        }

        private static void SaveFilterToFile(string filename, AcquisitionFilterSettings filterDescription)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }

            // Saves are serialized on the shared DataFilters object, so concurrent saves do not
            // write the same file at once.
            lock (DataFilters)
            {
                // FileMode.Create truncates an existing file, so the old settings are fully
                // replaced.
                using (var fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    Serial.Serialize(fs, filterDescription);
                    fs.Close();
                }
            }
        }

        private static AcquisitionFilterSettings LoadFilterFromFile(string filename)
        {
            AcquisitionFilterSettings result = null;
            if (File.Exists(filename))
            {
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    result = (AcquisitionFilterSettings)Serial.Deserialize(fs);
                    fs.Close();
                }
            }
            else
            {
                result = new AcquisitionFilterSettings();
            }
            return result;
        }

        public class DataFilterIndexer
        {
            public List<IAcquisitionFilterData> this[string contentTypeGuid]
            {
                get
                {
                    List<IAcquisitionFilterData> lst = null;
                    // Returns null, not an empty list, when no filter handles the content type;
                    // callers must check for null.
                    FilterManager.dataFilters.TryGetValue(contentTypeGuid, out lst);
                    return lst;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Meta filter for replacing links to other objects etc. only for links.
    /// </summary>
    public class AcquisitionFilterMetaLinkReplacer : AcquisitionFilterAbstract, IAcquisitionFilterMeta
    {
        public const string ConstLinkReplacerGuid = "93D74A9C-E49F-4F04-8F06-C471E23C5CF4";

        public AcquisitionFilterMetaLinkReplacer()
            : base()
        {
            Guid = ConstLinkReplacerGuid;
            Name = "Vault meta link replacer";
            Description = "Filter for replacing link references in meta data of item links, vault object properties etc.";
            IsSystem = true;
        }

        /// <summary>
        /// Function replaced items items relations.
        /// </summary>
        /// <param name="configuration">Operation parameters.</param>
        /// <param name="obj">Converted object.</param>
        public void ProcessItem(IFilterExecutionParameters configuration, Sdk.DxpAppServer.VaultObject obj)
        {
            if (obj is VaultItemLink)
            {
                ProcessItemLink(configuration.Dictionary, obj as VaultItemLink);
            }
            else if (obj is VaultItemRevisionLink)
            {
                ProcessRevisionLink(configuration.Dictionary, obj as VaultItemRevisionLink);
            }
            else if(obj is VaultItemRevision)
            {
                ProcessRevision(configuration.Dictionary, obj as VaultItemRevision);
            }
        }

        private void ProcessRevision(System.Collections.Generic.Dictionary<string, string> dictionary, Sdk.DxpAppServer.VaultItemRevision itemRevisio)
        {
            // Unlike the link handlers, an unmapped item guid is left as it is.
            if (dictionary.ContainsKey(itemRevisio.ItemGUID))
            {
                itemRevisio.ItemGUID = dictionary[itemRevisio.ItemGUID];
            }
        }

        private void ProcessRevisionLink(Dictionary<string, string> dictionary, VaultItemRevisionLink revisionLink)
        {
            // The dictionary indexer throws KeyNotFoundException if any of the four guids has no
            // mapping, so every link end must be in the dictionary.
            revisionLink.ChildVaultGUID = dictionary[revisionLink.ChildVaultGUID];
            revisionLink.ParentVaultGUID = dictionary[revisionLink.ParentVaultGUID];
            revisionLink.ChildItemRevisionGUID = dictionary[revisionLink.ChildItemRevisionGUID];
            revisionLink.ParentItemRevisionGUID = dictionary[revisionLink.ParentItemRevisionGUID];
        }

        private void ProcessItemLink(Dictionary<string, string> dictionary, VaultItemLink itemLink)
        {
            itemLink.ChildVaultGUID = dictionary[itemLink.ChildVaultGUID];
            itemLink.ParentVaultGUID = dictionary[itemLink.ParentVaultGUID];
            itemLink.ChildItemGUID = dictionary[itemLink.ChildItemGUID];
            itemLink.ParentItemGUID = dictionary[itemLink.ParentItemGUID];
        }
    }
}
