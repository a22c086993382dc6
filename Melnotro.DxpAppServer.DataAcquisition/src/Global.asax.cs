/*
 * Configures NLog for the DataAcquisition application at startup before its first log call, then
 * logs when the application starts and when it ends.
 */
using Melnotro.Classes;
using System;
using System.Web;
using System.Web.SessionState;

namespace Melnotro.DxpAppServer.DataAcquisition
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
           NLogHelper.ConfigurateLogger("DataAcquisition");
           NLogHelper.Info("Application_Start");
        }

        protected void Application_End(object sender, EventArgs e)
        {
            NLogHelper.Info("Application_End");
        }
    }
}
