/*
 * Renders the Index view, which the default route serves at the site root.
 */
using System.Web.Mvc;

namespace HeaderFooter
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
