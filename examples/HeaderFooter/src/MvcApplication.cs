/*
 * Registers at start-up the single route {controller}/{action}, with Home and Index as defaults,
 * so the bare site address reaches HomeController.Index.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace HeaderFooter
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // ResourcesCommon/GetResource?file=... reaches Melnotro.Classes.ResourcesCommonController.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Home", action = "Index" });
        }
    }
}
