/*
 * Renders shared page chrome as HtmlHelper extensions: a header with the user's sign-in state and
 * a navigation list, and a footer listing product entries. Every call reads
 * AppsServerConfigWrapper.Instance, so changes to the INI file show on the next render without a
 * restart. The methods use HttpContext.Current, so they work only while a request is being
 * handled.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web;

namespace Melnotro.Classes
{
    public static class DXPServerHeaderFooter
    {
        public static MvcHtmlString Header(this HtmlHelper html)
        {
            // Placeholders {0} and {1} are filled by string.Format below, so any literal brace
            // added to this markup must be doubled or Format throws.
            string headerTemplate = 
                      @"<div id=""dxpserverheader"">
                    <div id=""DXPServerHeader_Header"">
                        <h1>Melnotro DXP Server</h1>
                        <div id=""logOut"">{0}</div>
                    </div>     
                    <div id=""DXPServerHeader_Navigation"">
                        {1}
                    </div>  
                </div>";

            string signInSignOutText = string.Empty;

            // Authenticated users see their name and a sign-out link, and everyone else sees Guest
            // and a sign-in link; both links point to the Account controller.
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                signInSignOutText = HttpUtility.HtmlEncode(HttpContext.Current.User.Identity.Name) + " | " + html.ActionLink("Sign Out","LogOut","Account").ToHtmlString();
            }
            else
            {
                signInSignOutText = "Guest | " + html.ActionLink("Sign In", "Login", "Account");
            }

            string navigation = GetNavigation();

            headerTemplate = string.Format(headerTemplate, signInSignOutText, navigation);

            return new MvcHtmlString(headerTemplate);
        }

        private static string GetNavigation()
        {
            TagBuilder ul = new TagBuilder("ul");

            foreach (var navItem in AppsServerConfigWrapper.Instance.Navigation)
            {
                TagBuilder li = new TagBuilder("li");
                // An entry is marked active when its URL equals the application's virtual root,
                // both with trailing slashes removed; for example "/Vault/" matches ApplicationPath
                // "/Vault" and "/" the root "/", while an absolute URL with a scheme does not.
                if (navItem.Value.TrimEnd('/') == HttpContext.Current.Request.ApplicationPath.TrimEnd('/'))
                {
                    li.AddCssClass("active");
                }
                TagBuilder a = new TagBuilder("a");
                a.Attributes.Add("href", navItem.Value);
                // SetInnerText HTML-encodes the key, so the config key appears as plain text.
                a.SetInnerText(navItem.Key);

                li.InnerHtml += a.ToString();
                ul.InnerHtml += li.ToString();
            }

            return ul.ToString();
        }

        public static MvcHtmlString Footer(this HtmlHelper html)
        {
            // Requests whose upper-cased user agent contains this marker get an empty footer.
            if ((System.Web.HttpContext.Current.Request.UserAgent ?? string.Empty).ToUpper().Contains("MELNOTRO DESIGNER"))
            {
                return new MvcHtmlString( string.Empty );
            }

            TagBuilder top = new TagBuilder("div");
            
            foreach (var item in AppsServerConfigWrapper.Instance.Products)
            {
                TagBuilder div = new TagBuilder("div");
                div.Attributes.Add("style", "clear: both; padding: 0px 0px 5px 30px;");
                // Each line joins key and value with a space, so key "Tool" with value "1.0" shows
                // "Tool 1.0".
                div.SetInnerText(item.Key + " " + item.Value);

                top.InnerHtml += div.ToString();
            }
            
            return new MvcHtmlString(top.ToString());
        }

        [ObsoleteAttribute("You can used extension method @Html.Header() and action ResourcesCommonController.GetResource for access to embedded resources (images, css and js files)")]
        public static MvcHtmlString Navigation(this HtmlHelper html)
        {
            if ((System.Web.HttpContext.Current.Request.UserAgent ?? string.Empty).ToUpper().Contains("MELNOTRO DESIGNER"))
            {
                return new MvcHtmlString( "" );
            }

            TagBuilder ul = new TagBuilder("ul");

            foreach (var navItem in AppsServerConfigWrapper.Instance.Navigation)
            {
                TagBuilder li = new TagBuilder("li");
                TagBuilder a = new TagBuilder("a");
                a.Attributes.Add("href", navItem.Value);
                a.SetInnerText(navItem.Key);

                li.InnerHtml += a.ToString();
                ul.InnerHtml += li.ToString();
            }

            return new MvcHtmlString( ul.ToString() );
        }
    }
}
