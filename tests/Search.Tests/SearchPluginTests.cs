/*
 * Tests the search service's SearchIndexQueue plug-in end to end. EdsFixture launches Eds.exe
 * under mono beside the hosted service. The test posts JSON events to that server's SendEvent SOAP
 * method and polls the search service until the plug-in has applied them. SearchFixture clears
 * App_Data before the first request, so no index or log from an earlier run is visible.
 * SearchPluginNoEdsTests runs the plug-in without that process and checks that the service still
 * answers; both classes reuse the SOAP helpers of SearchTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// LocalWebServer without the search data that a run from out/ may have left in Host/App_Data
    /// (read at the application's first request, so removing it after the start is in time).
    /// </summary>
    public class SearchFixture : ServerFixture
    {
        public SearchFixture()
        {
            string data = Path.Combine(HostPath, "App_Data");
            // Directory.Delete throws for a missing folder, hence the check; the recursive flag
            // removes indexes and logs together.
            if (Directory.Exists(data))
                Directory.Delete(data, true);
        }
    }

    /// <summary>
    /// LocalWebServer whose SearchIndexQueue plug-in reads events from the Eds stand-in (out/Eds) on the
    /// fixture's EdsPort: eds.localhost must name this machine (/etc/hosts).
    /// </summary>
    public class EdsFixture : SearchFixture
    {
        private Process eds;

        public EdsFixture()
        {
            // Both streams are redirected: the constructor blocks until the process writes its
            // first output line, and Dispose later sends a line on its input.
            eds = Process.Start(new ProcessStartInfo("mono", "Eds.exe " + EdsPort) { WorkingDirectory = Path.Combine(Root, "Eds"), UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            eds.StandardOutput.ReadLine();
        }

        public override void Dispose()
        {
            // An empty input line asks the process to end; after 10 seconds it is killed so it
            // cannot outlive the run, and the base fixture is disposed last.
            eds.StandardInput.WriteLine();
            if (!eds.WaitForExit(10000))
                eds.Kill();
            base.Dispose();
        }
    }

    public class SearchPluginTests : IClassFixture<EdsFixture>
    {
        private readonly EdsFixture server;

        public SearchPluginTests(EdsFixture server)
        {
            this.server = server;
        }

        private XDocument Eds(string method, string inner)
        {
            // Calls the event server directly on the loopback address, using the same namespace as
            // the search service's answers.
            return Soap.Call("http://127.0.0.1:" + server.EdsPort + "/", SearchTests.T.NamespaceName, method, inner);
        }

        private void Send(string json)
        {
            // SecurityElement.Escape turns &, <, > and quotes into entities, so JSON such as
            // "green fuse & more" stays valid XML inside Content.
            Eds("SendEvent", "<ChannelName>SearchIndex</ChannelName><Content>" + SecurityElement.Escape(json) + "</Content>");
        }

        private string Found(string query, string field = "Id")
        {
            // Searches the events index in Title and returns the chosen field of each hit,
            // comma-joined; an empty string means no hits.
            return SearchTests.Values(SearchTests.Call(server, "Query", "<indexName>events</indexName><request><Query>" + query
                + "</Query><FieldsToSearchIn><string>Title</string></FieldsToSearchIn><PageSize>10</PageSize></request>"), field);
        }

        /// <summary>Waits up to 20 s (ten timer periods) for the plug-in to apply the events</summary>
        private static void WaitFor(string expected, Func<string> actual)
        {
            // Stops polling as soon as the value matches; the final Assert reports the last value
            // seen when it never matched.
            for (int i = 0; i < 40 && actual() != expected; i++)
                Thread.Sleep(500);
            Assert.Equal(expected, actual());
        }

        [Fact]
        public void EventsKeepTheIndexUpToDate()
        {
            // While the event server is reachable, the reload line names the SearchIndex channel;
            // the test without that server expects no channel part.
            Assert.StartsWith("SearchIndexQueue.Queue: <channel>SearchIndex</channel>", SearchTests.Result(SearchTests.Call(server, "ReloadPlugins", ""), "ReloadPluginsResult"));
            SearchTests.Call(server, "AddIndex", "<indexName>events</indexName><schema><Fields>" + SearchTests.Field("Id", index: "IndexNoAnalyze", key: true) + SearchTests.Field("Title") + "</Fields></schema>");
            Send("{\"ObjectType\":\"IndexDocument\",\"MethodName\":\"AddDocument\",\"SearchIndexName\":\"events\",\"SearchFields\":{\"Id\":\"e1\",\"Title\":\"green relay\"}}");
            Send("{\"ObjectType\":\"IndexDocument\",\"MethodName\":\"AddDocument\",\"SearchIndexName\":\"events\",\"SearchFields\":{\"Id\":\"e2\",\"Title\":\"green fuse & more\"}}");
            // Hits come back in score order, so the ids are sorted before comparing.
            WaitFor("e1,e2", () => string.Join(",", Found("green").Split(',').OrderBy(x => x)));
            Assert.Equal("green fuse & more", Found("fuse", "Title"));
            // Closing the index between the events is expected not to stop the following delete
            // from being applied.
            Send("{\"ObjectType\":\"IndexDocument\",\"MethodName\":\"CloseIndex\",\"SearchIndexName\":\"events\"}");
            Send("{\"ObjectType\":\"IndexDocument\",\"MethodName\":\"DeleteDocument\",\"SearchIndexName\":\"events\",\"KeyField\":\"e1\"}");
            WaitFor("e2", () => Found("green"));

            // acknowledged once: nothing is left for the listener, and a document removed directly stays removed
            string read = "<MessageCount>10</MessageCount><ListenerName>" + Environment.MachineName + "-SearchIndexQueue</ListenerName>";
            // ReadEvents under the plug-in's listener name returns the items still waiting for it;
            // zero items means every event was consumed.
            WaitFor("0", () => Eds("ReadEvents", read).Descendants(SearchTests.T + "item").Count().ToString());
            SearchTests.Call(server, "RemoveDocument", "<indexName>events</indexName><keyFieldValue>e2</keyFieldValue>");
            // The pause gives the timer several periods; if acknowledged events were replayed, e2
            // would come back.
            Thread.Sleep(5000);
            Assert.Equal("", Found("green"));

            Send("{\"ObjectType\":\"IndexDocument\",\"MethodName\":\"DeleteIndex\",\"SearchIndexName\":\"events\"}");
            WaitFor("false", () => SearchTests.Result(SearchTests.Call(server, "IndexExists", "<indexName>events</indexName>"), "IndexExistsResult"));

            // an event that cannot be applied is logged with its content
            Send("{\"ObjectType\":\"IndexDocument\",\"MethodName\":\"AddDocument\",\"SearchIndexName\":\"events\",\"SearchFields\":{\"Id\":\"e3\"}}");
            // The index was deleted just before, so this AddDocument cannot be applied, and the
            // log under App_Data is polled until it holds the event's fields.
            WaitFor("True", () => File.ReadAllText(Path.Combine(server.HostPath, "App_Data/Logs/SearchService.log")).Contains("{\"Id\":\"e3\"}").ToString());
        }
    }

    public class SearchPluginNoEdsTests : IClassFixture<SearchFixture>
    {
        private readonly SearchFixture server;

        public SearchPluginNoEdsTests(SearchFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void UnreachableEventServerLeavesTheServerAnswering()
        {
            string line = SearchTests.Result(SearchTests.Call(server, "ReloadPlugins", ""), "ReloadPluginsResult");
            Assert.StartsWith("SearchIndexQueue.Queue: ", line);
            // With no event server the plug-in still loads, but its reload line names no channel.
            Assert.DoesNotContain("<channel>", line);
            // the timer's failing actions are logged, the process goes on
            Thread.Sleep(5000);
            // An ordinary call after several timer periods shows that the service is still
            // answering.
            Assert.Equal("false", SearchTests.Result(SearchTests.Call(server, "IndexExists", "<indexName>none</indexName>"), "IndexExistsResult"));
        }
    }
}
