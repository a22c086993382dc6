/*
 * Starts the example web application once for the whole class through ExampleFixture, then
 * requests its pages over HTTP and checks the rendered sign-in line, navigation lists, footer
 * product lines and the header stylesheet. Every test goes through Get, which builds a new request
 * with its own user agent and its own cookie container. No cookies carry over between calls, so
 * the running server is the only state the tests share. The user agent decides which chrome comes
 * back: a plain browser agent gets the full page, and a designer agent gets a reduced one.
 */
using System.IO;
using System.Net;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>Runs out/example: the MVC example application showing Melnotro.Classes' header, navigation and footer.</summary>
    public class ExampleFixture : ServerFixture
    {
        /// <summary>
        /// Points the base fixture at out/example; xunit builds one instance and hands it to every
        /// test of ChromeTests.
        /// </summary>
        public ExampleFixture() : base("out/example")
        {
        }
    }

    public class ChromeTests : IClassFixture<ExampleFixture>
    {
        /// <summary>
        /// User agent for an ordinary visitor; the designer test passes its own agent string
        /// instead.
        /// </summary>
        private const string Browser = "Mozilla/5.0";
        private readonly ExampleFixture server;

        public ChromeTests(ExampleFixture server)
        {
            this.server = server;
        }

        // Returns the content type and body of the page; cookies of redirects are kept.
        private string Get(string path, string userAgent, out string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.Url(path));
            request.UserAgent = userAgent;
            // A new container on each call keeps each call separate while still letting the forms
            // cookie from a login redirect reach the final page.
            request.CookieContainer = new CookieContainer();
            // GetResponse throws WebException for an error status such as 404, so the body is read
            // only for successful answers.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                contentType = response.ContentType;
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void GuestSeesHeaderWithActiveEntryNavigationAndProducts()
        {
            string type;
            string page = Get("/", Browser, out type);

            // the example's LocalVault.ini: Home=/ is this application's root, Vault=/Vault/ is not
            Assert.Contains("<div id=\"logOut\">Guest | <a href=\"/Account/Login\">Sign In</a></div>", page);
            Assert.Contains("<div id=\"DXPServerHeader_Navigation\">", page);
            // The guest page holds the navigation twice: one list marks Home active and the next
            // one marks no entry.
            Assert.Contains("<ul><li class=\"active\"><a href=\"/\">Home</a></li><li><a href=\"/Vault/\">Vault</a></li>", page);
            Assert.Contains("<ul><li><a href=\"/\">Home</a></li><li><a href=\"/Vault/\">Vault</a></li>", page);
            // Footer product lines with name and version; the designer test expects the first of
            // them to be absent.
            Assert.Contains(">Vault Service 1.0</div>", page);
            Assert.Contains(">Search Service 1.0.2</div>", page);
            // The header links its stylesheet through the resource action that
            // StylesheetComesBackAsCss requests directly.
            Assert.Contains("href=\"/ResourcesCommon/GetResource?file=DXPServerHeader.css\"", page);
        }

        [Fact]
        public void SignedInUserSeesHisNameAndSignOut()
        {
            string type;
            // Login signs the user in with a forms cookie and redirects to the page
            string page = Get("Account/Login?user=ann", Browser, out type);

            // The login's redirect keeps the forms cookie, so the final page shows ann instead of
            // Guest, with a sign-out link.
            Assert.Contains("<div id=\"logOut\">ann | <a href=\"/Account/LogOut\">Sign Out</a></div>", page);
            // the name is shown as text, never as markup
            Assert.Contains("<div id=\"logOut\">R&amp;D | <a href=\"/Account/LogOut\">", Get("Account/Login?user=R%26D", Browser, out type));
        }

        [Fact]
        public void DesignerGetsNeitherFooterNorNavigation()
        {
            string type;
            string page = Get("/", "Melnotro Designer/2.1", out type);

            Assert.Contains("<div id=\"DXPServerHeader_Navigation\">", page);
            Assert.DoesNotContain("Vault Service 1.0", page);
            // Splitting on the Vault link and subtracting one counts its occurrences; a page with
            // the link once splits into 2 pieces, and 2 - 1 = 1, so only one navigation list
            // remains.
            Assert.Equal(1, page.Split(new[] { "<a href=\"/Vault/\">" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void StylesheetComesBackAsCss()
        {
            string type;
            string css = Get("ResourcesCommon/GetResource?file=DXPServerHeader.css", Browser, out type);

            // The content type must be exactly text/css, with no charset suffix.
            Assert.Equal("text/css", type);
            Assert.Contains("#DXPServerHeader_Navigation li.active", css);
        }

        [Fact]
        public void UnknownNameIsNotFoundAndUnsupportedNameGivesNothing()
        {
            string type;
            // For a missing file the server answers 404; HttpWebRequest turns this into a
            // WebException whose Response carries the status.
            WebException missing = Assert.Throws<WebException>(() => Get("ResourcesCommon/GetResource?file=NoSuch.css", Browser, out type));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            // A known base name with an unsupported extension answers successfully, but with an
            // empty body.
            Assert.Equal("", Get("ResourcesCommon/GetResource?file=DXPServerHeader.txt", Browser, out type));
        }
    }
}
