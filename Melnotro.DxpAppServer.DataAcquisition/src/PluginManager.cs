/*
 * Finds filter plug-ins. Every top-level *.dll in a plugins folder is loaded, each concrete type
 * implementing IAcquisitionFilter is created, and each instance with a non-empty Guid is handed to
 * the OnLoadFilter subscribers. FilterManager's static constructor subscribes RegisterFilter and
 * calls LoadPlugins, so plug-ins are registered right after the built-in filters.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using Melnotro.Sdk.DxpAppServer;
using NLog;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    public class PluginManager
    {
        private string pluginPath;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public PluginManager()
        {
            // RelativeSearchPath is used when the domain has one, otherwise the application base
            // directory, giving e.g. <base>\plugins.
            var baseDir = AppDomain.CurrentDomain.RelativeSearchPath;
            if (baseDir == null)
            {
                baseDir = AppDomain.CurrentDomain.BaseDirectory;
            }
            pluginPath = System.IO.Path.Combine(baseDir, "plugins");
        }

        public event FilterLoadHandler OnLoadFilter;

        /// <summary>
        /// Load plugins from plugins folder.
        /// </summary>
        public void LoadPlugins()
		{
            // A missing folder simply means no plug-ins are loaded.
            if (!Directory.Exists(pluginPath)) return;
									

			// Iterate over the dll files getting their entry points
			var dllFiles = Directory.GetFiles(pluginPath, "*.dll");
            Assembly pluginAssembly;

			foreach (var file in dllFiles)
			{
                try
                {
                    // Any failure while loading or scanning one assembly ends only that assembly
                    // and is logged, and the later files are still tried. This covers a type that
                    // cannot be created and a RegisterFilter call that throws on a duplicate Guid.
                    pluginAssembly = Assembly.LoadFile(file);
                    LoadAllFiltersFromAssembly(pluginAssembly);
                }
                catch (Exception ex)
                {
                    logger.ErrorException(String.Format("Error loading plugins from assembly {0} ", file), ex);
                }
			}
		}

        private void LoadAllFiltersFromAssembly(Assembly pluginAssembly)
        {
            var types = pluginAssembly.GetTypes();            
            foreach (var type in types)
            {
                // Only concrete types that implement the interface directly or by inheritance
                // qualify; each needs a public parameterless constructor for Activator.
                if (!type.IsAbstract && type.GetInterfaces().Contains(typeof(IAcquisitionFilter)))
                {
                    IAcquisitionFilter filter = (IAcquisitionFilter)Activator.CreateInstance(type);
                    // Instances with no subscriber or an empty Guid are created and then dropped.
                    if (OnLoadFilter != null && !string.IsNullOrEmpty(filter.Guid))
                    {
                        OnLoadFilter(filter);
                    }                    
                }
            }
        }
    }
}
