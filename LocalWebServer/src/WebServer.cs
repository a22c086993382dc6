/*
 * Serves the Host folder beside the application's base directory at the virtual root through a
 * Cassini Server, on the port set in app settings.
 */
using System;
using System.Configuration;
using Cassini;
using System.IO;

namespace LocalWebServer
{
    public class WebServer
    {
        Server server;
        public WebServer()
        {
            string physicalPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host");
            // int.Parse throws if the port setting is missing or not a number, so construction
            // fails.
            server = new Server(int.Parse(ConfigurationManager.AppSettings["port"]), "/", physicalPath);
        }

        public void Start()
        {
            server.Start();
        }

        public void Stop()
        {
            try
            {
                if (server != null)
                    server.Stop();
            }
            catch {
            }
            finally
            {
                // Errors from Stop are swallowed and the field is always cleared, so a repeated
                // Stop does nothing.
                server = null;
            }
        }
    }
}
