using System.Net;
using Xunit;

namespace Melnotro.Tests
{
    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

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
            // web.config exists in Host and the application refuses to serve it; an unknown name is not found
            Assert.Equal(HttpStatusCode.Forbidden, Get(server.Url("web.config")));
            Assert.Equal(HttpStatusCode.NotFound, Get(server.Url("NoSuchPage.aspx")));
        }
    }
}
