/*
 * Checks over HTTP that the running server answers known pages with 200 and unknown ones with 404.
 */
using System.Net;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// xUnit creates one ServerFixture for this class, so every test here shares one running
    /// server.
    /// </summary>
    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// WebRequest throws on 4xx and 5xx answers, so the status is taken from the exception's
        /// response as well.
        /// </summary>
        private static HttpStatusCode Get(string url)
        {
            try
            {
                using (HttpWebResponse r = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                    return r.StatusCode;
            }
            catch (WebException ex)
            {
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
        }

        [Fact]
        public void ServesTheHostApplication()
        {
            // the application describes its web service; an unknown name is not found
            Assert.Equal(HttpStatusCode.OK, Get(server.Url("SearchService.asmx?wsdl")));
            Assert.Equal(HttpStatusCode.NotFound, Get(server.Url("NoSuchPage.aspx")));
        }
    }
}
