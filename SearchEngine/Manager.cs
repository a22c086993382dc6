/*
 * Keeps one process-wide Manager that opens search indexes by name from folders under a configured
 * root and caches each open Index. It also loads search plug-ins from the bin plugins folder and
 * runs each one on a timer. Calls on an index are serialized by locking that Index. Where both
 * locks are taken, lock(indexes) comes before the index's own lock. GetIndex reads an index's
 * Schema.xml to open it; AddIndex writes that file, and AddDocuments rewrites it when documents
 * add fields. The instance is built on the first read of Instance, which the start-up hook forces,
 * and plug-ins are loaded inside that first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Serialization;

using log4net;
using log4net.Config;

[assembly: PreApplicationStartMethod(typeof(SearchEngine.Manager), "Start")]

namespace SearchEngine
{
    /// <summary>
    /// Keeps the open indexes of the application and its search plug-ins
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// A folder without this file is not treated as an index by GetIndex or IndexExists.
        /// </summary>
        private const string c_schemaFile = "Schema.xml";
        /// <summary>
        /// This is both the first delay and the interval of each plug-in timer, in milliseconds: an
        /// Action first runs 2 s after loading and then every 2 s. System.Threading.Timer does not
        /// wait for one call to end before starting the next.
        /// </summary>
        private const int c_pluginPeriod = 2000;
        private static readonly object instanceSync = new object();
        private static Manager instance;
        private static readonly ILog log = LogManager.GetLogger(typeof(Manager));

        private readonly string root;
        /// <summary>
        /// Keys ignore case, so "News" and "news" share one cached entry; the dictionary is read
        /// and changed only under lock(indexes).
        /// </summary>
        private readonly Dictionary<string, Index> indexes = new Dictionary<string, Index>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// This list runs parallel to plugins, with one timer per loaded plug-in; both lists change
        /// only under lock(plugins).
        /// </summary>
        private readonly List<Timer> pluginTimers = new List<Timer>();
        private readonly List<SearchEnginePlugin> plugins = new List<SearchEnginePlugin>();

        private Manager()
        {
            XmlConfigurator.Configure();
            // Path.Combine returns the setting unchanged when it is absolute; otherwise the
            // setting is resolved against the application's base directory. When the setting is
            // unset, App_Data/SearchIndexes is used.
            root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SearchIndexRoot"] ?? "App_Data/SearchIndexes");
        }

        public static Manager Instance
        {
            get
            {
                lock (instanceSync)
                {
                    if (instance == null)
                    {
                        // assigned first: a plug-in's Init calls Manager.Instance
                        instance = new Manager();
                        // Monitor locks are reentrant, so an Init on this thread that reads
                        // Instance gets the half-built manager. Other threads wait at the lock
                        // until loading ends.
                        instance.LogMessage(instance.LoadPlugins(false));
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Loads the plug-ins when the application starts
        /// </summary>
        public static void Start()
        {
            // Reading Instance is enough: the assembly attribute makes ASP.NET call Start before
            // the application starts, which builds the manager and loads the plug-ins.
            Manager m = Instance;
        }

        public void LogMessage(string message)
        {
            log.Info(message);
        }

        private string IndexPath(string indexName)
        {
            // A name starts with a word character or hyphen and continues with word characters,
            // hyphens and dots. "idx-1.v2" passes, while ".hidden", "..", "a/b", "" and null
            // throw, so a valid name is one folder directly under root.
            if (indexName == null || !Regex.IsMatch(indexName, @"^[\w\-][\w\-\.]*$"))
                throw new ArgumentException(string.Format(Strings.cInvalidIndexName, indexName));
            return Path.Combine(root, indexName);
        }

        private Index GetIndex(string indexName)
        {
            string path = IndexPath(indexName);
            lock (indexes)
            {
                Index index;
                // A name not yet open is loaded from its folder's Schema.xml. The Index is cached
                // only after Initialize returns, so one that throws is tried again on the next
                // call.
                if (!indexes.TryGetValue(indexName, out index))
                {
                    // A valid name with no schema file gets the same error as a malformed name.
                    if (!File.Exists(Path.Combine(path, c_schemaFile)))
                        throw new ArgumentException(string.Format(Strings.cInvalidIndexName, indexName));
                    Schema schema;
                    using (Stream s = File.OpenRead(Path.Combine(path, c_schemaFile)))
                        schema = (Schema)new XmlSerializer(typeof(Schema)).Deserialize(s);
                    index = new Index(indexName, path, schema);
                    index.Initialize(false);
                    indexes.Add(indexName, index);
                }
                return index;
            }
        }

        private static void SaveSchema(Index index, string path)
        {
            // File.Create truncates, so the whole schema file is rewritten each time.
            using (Stream s = File.Create(Path.Combine(path, c_schemaFile)))
                new XmlSerializer(typeof(Schema)).Serialize(s, index.Schema);
        }

        public bool IndexExists(string indexName)
        {
            lock (indexes)
                return indexes.ContainsKey(indexName) || File.Exists(Path.Combine(IndexPath(indexName), c_schemaFile));
        }

        public bool AddIndex(string indexName, Schema schema)
        {
            string path = IndexPath(indexName);
            // The existence check and the registration share one hold of the lock, so two callers
            // creating the same name cannot both get true. Initialize gets true here, where
            // GetIndex passes false.
            lock (indexes)
            {
                if (IndexExists(indexName))
                    return false;
                Index index = new Index(indexName, path, schema);
                index.Initialize(true);
                SaveSchema(index, path);
                indexes.Add(indexName, index);
                return true;
            }
        }

        public void AddDocument(string indexName, Document document)
        {
            AddDocuments(indexName, new Document[] { document });
        }

        public void AddDocuments(string indexName, Document[] documents)
        {
            Index index = GetIndex(indexName);
            lock (index)
            {
                // Documents can append fields to the schema, and comparing counts writes
                // Schema.xml again only then; for example, 5 fields before and 7 after triggers a
                // write.
                int fieldCount = index.Schema.Fields.Count;
                index.AddDocuments(documents);
                if (index.Schema.Fields.Count != fieldCount)
                    SaveSchema(index, IndexPath(indexName));
            }
        }

        public void Query(string indexName, QueryRequestClass request, out QueryResponseClass response)
        {
            Index index = GetIndex(indexName);
            // Calls on one index run one at a time under its lock, while different indexes can be
            // queried at once.
            lock (index)
                index.Query(request, out response);
        }

        public void QueryEx(string indexName, QueryRequestClass request, out QueryResponseClass response)
        {
            Index index = GetIndex(indexName);
            lock (index)
                index.QueryEx(request, out response);
        }

        public void FetchAllParameters(string indexName, QueryRequestClass request, out QueryResponseClass response)
        {
            Index index = GetIndex(indexName);
            lock (index)
                index.FetchAllParameters(request, out response);
        }

        public void RemoveDocument(string indexName, string keyFieldValue)
        {
            Index index = GetIndex(indexName);
            lock (index)
                index.RemoveDocument(keyFieldValue);
        }

        public string FlushCache(string indexName)
        {
            return GetIndex(indexName).FlushCache();
        }

        public void CloseIndex(string indexName)
        {
            // GetIndex opens the index first if it is not cached. Locks are taken as indexes then
            // index, the same order as DeleteIndex, and the next GetIndex reopens the index from
            // disk.
            Index index = GetIndex(indexName);
            lock (indexes)
                lock (index)
                {
                    index.Close();
                    indexes.Remove(indexName);
                }
        }

        public bool DeleteIndex(string indexName)
        {
            lock (indexes)
            {
                if (!IndexExists(indexName))
                    return false;
                // An index that exists only on disk is opened here so it can be closed before its
                // files are deleted.
                Index index = GetIndex(indexName);
                lock (index)
                {
                    index.Close();
                    indexes.Remove(indexName);
                    index.DeleteIndex();
                }
                return true;
            }
        }

        /// <summary>
        /// Loads the search plug-ins of the plug-ins folder, each with its section of web.config
        /// (named by the plug-in's class), and runs their Action on a timer.
        /// </summary>
        public string LoadPlugins(bool reload)
        {
            StringBuilder result = new StringBuilder();
            lock (plugins)
            {
                if (reload)
                {
                    // Timers are disposed before Terminate, so no new Action is scheduled on a
                    // plug-in being shut down. A failing Terminate is logged and the remaining
                    // plug-ins are still terminated.
                    foreach (Timer timer in pluginTimers)
                        timer.Dispose();
                    foreach (SearchEnginePlugin plugin in plugins)
                        try { plugin.Terminate(); }
                        catch (Exception ex) { log.Error("Plug-in terminate failed", ex); }
                    pluginTimers.Clear();
                    plugins.Clear();
                }

                string folder = Path.Combine(HttpRuntime.BinDirectory, "plugins");
                // A missing plugins folder gives no files, and so the message "No plug-in is
                // configured".
                string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.dll") : new string[0];
                foreach (string file in files)
                {
                    Type[] types;
                    try
                    {
                        // Any failure loading the file or reading its types skips the whole file
                        // with one result line.
                        types = Assembly.LoadFile(file).GetTypes().Where(t => !t.IsAbstract && typeof(SearchEnginePlugin).IsAssignableFrom(t)).ToArray();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Loading plug-ins from " + file, ex);
                        result.AppendLine(Path.GetFileName(file) + ": " + ex.Message);
                        continue;
                    }
                    foreach (Type type in types)
                    {
                        Hashtable config = ConfigurationManager.GetSection(type.FullName) as Hashtable;
                        // The section must come back as a Hashtable; a missing section, or one of
                        // another type, skips that plug-in type.
                        if (config == null)
                        {
                            result.AppendLine(type.FullName + ": no settings section");
                            continue;
                        }
                        // This needs a public parameterless constructor, and an exception thrown
                        // here is not caught in this loop.
                        SearchEnginePlugin plugin = (SearchEnginePlugin)Activator.CreateInstance(type);
                        try
                        {
                            plugin.Init(config, this);
                            result.AppendLine(type.FullName + ": " + plugin.InfoString());
                        }
                        catch (Exception ex)
                        {
                            log.Error("Plug-in " + type.FullName + " init failed", ex);
                            result.AppendLine(type.FullName + ": " + ex.Message);
                        }
                        // The plug-in is kept and given a timer even when its Init threw.
                        plugins.Add(plugin);
                        pluginTimers.Add(new Timer(RunPlugin, plugin, c_pluginPeriod, c_pluginPeriod));
                    }
                }
            }
            // The result holds one line per failing file and per plug-in type found; an empty
            // result means none was found.
            return result.Length == 0 ? "No plug-in is configured" : result.ToString();
        }

        private static void RunPlugin(object state)
        {
            // an exception escaping a timer callback would end the process
            try
            {
                ((SearchEnginePlugin)state).Action(state);
            }
            catch (Exception ex)
            {
                log.Error("Plug-in action failed", ex);
            }
        }
    }
}
