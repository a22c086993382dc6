/*
 * Hands out one shared AppsServerConfig. It is created on first access and reloaded whenever the
 * INI file was written after the last load. Creation, the check and the reload all run under one
 * lock, so two requests never build or reload it at the same time.
 */
namespace Melnotro.Classes
{
    /// <summary>
    /// Wrapper for safe access to instance of AppsServerConfig (thread safety)
    /// </summary>
    public static class AppsServerConfigWrapper
    {
        private static readonly object padlock = new object();
        private static AppsServerConfig instance = null;        

        public static AppsServerConfig Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new AppsServerConfig();
                    }
                    else if (instance.NeedReload())
                    {
                        instance.Reload();
                    }

                    return instance;
                }
            }
        }
        
    }
}
