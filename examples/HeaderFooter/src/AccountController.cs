using System.Web.Mvc;
using System.Web.Security;

namespace HeaderFooter
{
    /// <summary>
    /// The targets of the header's Sign In and Sign Out links: whoever gives a user name is signed in.
    /// </summary>
    public class AccountController : Controller
    {
        public ActionResult Login(string user)
        {
            if (string.IsNullOrEmpty(user))
                return Content("<form><input name=\"user\" /> <input type=\"submit\" value=\"Sign In\" /></form>", "text/html");
            FormsAuthentication.SetAuthCookie(user, false);
            return Redirect("~/");
        }

        public ActionResult LogOut()
        {
            FormsAuthentication.SignOut();
            return Redirect("~/");
        }
    }
}
