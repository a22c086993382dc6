/*
 * Drives the search service's SOAP methods through Soap.Call against the server started by
 * SearchFixture. The tests cover index creation and deletion, schema checks, document replacement,
 * filters, sorting and paging, offsets, facets, folder counts and the QueryEx cache. Each test
 * builds its own named index with CreateParts, so no test sees another's documents. Answers are
 * read through Result, which fails on a SOAP fault, or through Values, which joins one field over
 * the hits in answer order. SearchPluginTests reuses the public static helpers and the namespace.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Melnotro.Tests
{
    /// <summary>
    /// The search service (WebService over SearchEngine) over SOAP through LocalWebServer.
    /// </summary>
    public class SearchTests : IClassFixture<SearchFixture>
    {
        /// <summary>
        /// Namespace of every element in the service's answers, and of the event server's answers
        /// too.
        /// </summary>
        public static readonly XNamespace T = "http://tempuri.org/";
        /// <summary>
        /// Field names used verbatim in schemas, documents and filters. Folder drives the CatOnly
        /// folder counts, and Cat, which no schema declares, is the facet field that QueryEx
        /// counts.
        /// </summary>
        public const string Text = "TextC623975962814A5FAAD7FA1CD85DA0DB";
        public const string Folder = "FolderGUIDC623975962814A5FAAD7FA1CD85DA0DB";
        public const string Cat = "CatDD420E8DDD8B445E911A0601BB2B6D53";
        private readonly ServerFixture server;

        public SearchTests(SearchFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Public and static so SearchPluginTests can reach the same service; the private overload
        /// below passes this class's fixture.
        /// </summary>
        public static XDocument Call(ServerFixture server, string method, string inner)
        {
            return Soap.Call(server.Url("SearchService.asmx"), T.NamespaceName, method, inner);
        }

        private XDocument Call(string method, string inner)
        {
            return Call(server, method, inner);
        }

        /// <summary>
        /// Every field is stored, and the defaults give an analyzed, non-vectored text field that
        /// is not the key. For example, Field("Qty", "IntegerType") gives IsKey false, FieldType
        /// IntegerType, Index Index and Vector NoVector.
        /// </summary>
        public static string Field(string name, string type = "TextType", string index = "Index", string vector = "NoVector", bool key = false)
        {
            return string.Format("<SchemaField><Name>{0}</Name><IsKey>{1}</IsKey><FieldType>{2}</FieldType><Store>Store</Store><Index>{3}</Index><Vector>{4}</Vector></SchemaField>",
                name, key ? "true" : "false", type, index, vector);
        }

        /// <summary>Document fields as name, value pairs, inside the given element</summary>
        public static string Doc(string element, params string[] nv)
        {
            return "<" + element + ">" + string.Concat(Enumerable.Range(0, nv.Length / 2).Select(i =>
                "<Fields><Name>" + nv[2 * i] + "</Name><Value>" + nv[2 * i + 1] + "</Value></Fields>")) + "</" + element + ">";
        }

        private static string Filters(params string[] nv)
        {
            // Pairs values the same way as Doc; a repeated name, as in Filters(Cat, "C0G", Cat,
            // "X7R"), gives two DocumentField elements for the same field.
            return "<Filters>" + string.Concat(Enumerable.Range(0, nv.Length / 2).Select(i =>
                "<DocumentField><Name>" + nv[2 * i] + "</Name><Value>" + nv[2 * i + 1] + "</Value></DocumentField>")) + "</Filters>";
        }

        public static string Result(XDocument answer, string name)
        {
            // Checking for a fault first makes a fault fail as a fault rather than as a missing
            // element; Single fails when the element is absent or repeated.
            Assert.Null(Soap.FaultDetail(answer));
            return (string)answer.Descendants(T + name).Single();
        }

        /// <summary>Each document's value of a field, joined by commas</summary>
        public static string Values(XDocument answer, string field)
        {
            Assert.Null(Soap.FaultDetail(answer));
            // A hit without the field yields a null value, which string.Join writes as empty, so
            // every hit keeps its place between the commas.
            return string.Join(",", answer.Descendants(T + "ScoredDocument").Select(d => (string)d.Elements(T + "Fields")
                .Where(f => (string)f.Element(T + "Name") == field).Select(f => f.Element(T + "Value")).FirstOrDefault()));
        }

        /// <summary>An index of three parts: p1 and p3 red, p1 and p2 capacitors</summary>
        private void CreateParts(string name)
        {
            // AddIndex answers true for a new name. Cat is left out of the schema, yet documents
            // still carry it.
            Assert.Equal("true", Result(Call("AddIndex", "<indexName>" + name + "</indexName><schema><Fields>" + Field("Id", index: "IndexNoAnalyze", key: true)
                + Field("Title", vector: "Vector") + Field("Qty", "IntegerType") + Field("Price", "DoubleType") + Field(Text)
                + Field(Folder, index: "IndexNoAnalyze") + "</Fields></schema>"), "AddIndexResult"));
            // p1 and p3 share "red" and p1 and p2 share "capacitor". p1 and p2 are in folder f1
            // and p3 in f2. p1 has Cat C0G, while p2 and p3 have X7R.
            Call("AddDocuments", "<indexName>" + name + "</indexName>"
                + Doc("documents", "Id", "p1", "Title", "red capacitor small", "Qty", "5", "Price", "1.5", Text, "red capacitor", Folder, "f1", Cat, "C0G")
                + Doc("documents", "Id", "p2", "Title", "blue capacitor", "Qty", "7", "Price", "2.25", Text, "blue capacitor", Folder, "f1", Cat, "X7R")
                + Doc("documents", "Id", "p3", "Title", "red resistor", "Qty", "5", "Price", "0.1", Text, "red resistor", Folder, "f2", Cat, "X7R"));
        }

        private XDocument Query(string index, string query, string more)
        {
            // Searches Title only and caps a page at 10 hits; more is inserted inside request for
            // filters, sorts and paging.
            return Call("Query", "<indexName>" + index + "</indexName><request><Query>" + query
                + "</Query><FieldsToSearchIn><string>Title</string></FieldsToSearchIn><PageSize>10</PageSize>" + more + "</request>");
        }

        private XDocument QueryEx(string index, string query, string more)
        {
            // Unlike Query, names no fields to search; the red relay test shows that the Text
            // field is searched.
            return Call("QueryEx", "<indexName>" + index + "</indexName><request><Query>" + query + "</Query><PageSize>10</PageSize>" + more + "</request>");
        }

        private static string Facets(XDocument answer)
        {
            // Each facet counter becomes Value=Count in answer order, for example C0G=1,X7R=1 for
            // "red".
            return string.Join(",", answer.Descendants(T + "Counters").Select(c => (string)c.Element(T + "Value") + "=" + (string)c.Element(T + "Count")));
        }

        [Fact]
        public void IndexLifecycle()
        {
            // created once, found again after closing with its saved schema, deleted once
            CreateParts("life");
            Assert.Equal("true", Result(Call("IndexExists", "<indexName>life</indexName>"), "IndexExistsResult"));
            // Adding an existing name answers false, not a fault, and the old schema stays, as the
            // Title query below shows.
            Assert.Equal("false", Result(Call("AddIndex", "<indexName>life</indexName><schema><Fields>" + Field("Id", key: true) + "</Fields></schema>"), "AddIndexResult"));
            Call("CloseIndex", "<indexName>life</indexName>");
            // The query reopens the closed index from its saved schema; p3 ranks before p1 because
            // its Title is shorter.
            Assert.Equal("p3,p1", Values(Query("life", "red", ""), "Id"));
            Assert.Equal("true", Result(Call("DeleteIndex", "<indexName>life</indexName>"), "DeleteIndexResult"));
            Assert.Equal("false", Result(Call("IndexExists", "<indexName>life</indexName>"), "IndexExistsResult"));
            // A second delete answers false rather than a fault.
            Assert.Equal("false", Result(Call("DeleteIndex", "<indexName>life</indexName>"), "DeleteIndexResult"));
            // A query on a deleted index is a fault whose message names the index.
            Assert.Equal("Invalid index name 'life'", (string)Soap.FaultDetail(Query("life", "red", "")).Element("ExceptionMessage"));
        }

        /// <summary>
        /// Each row gives the schema fields, the expected exception class and its exact message,
        /// compared verbatim.
        /// </summary>
        [Theory]
        [InlineData("<SchemaField><Name>Title</Name></SchemaField>", "InvalidDataException", "Key field is not defined in schema")]
        [InlineData("<SchemaField><IsKey>true</IsKey></SchemaField>", "InvalidOperationException", "Field must have name")]
        [InlineData("<SchemaField><Name>A</Name><IsKey>true</IsKey><Index>Index</Index></SchemaField><SchemaField><Name>B</Name><IsKey>true</IsKey><Index>Index</Index></SchemaField>",
            "InvalidDataException", "Key field already defined in field 'A. Duplicate field is 'B'")]
        [InlineData("<SchemaField><Name>A</Name><IsKey>true</IsKey><Index>NoIndex</Index></SchemaField>", "ArgumentException", "Key field must be indexed")]
        [InlineData("<SchemaField><Name>A</Name><IsKey>true</IsKey><Index>Index</Index></SchemaField><SchemaField><Name>N</Name><FieldType>IntegerType</FieldType><Vector>Vector</Vector></SchemaField>",
            "ArgumentException", "Numeric fields cannot be vectored. Error in field 'N'")]
        public void InvalidSchemaIsAFault(string fields, string exceptionClass, string message)
        {
            // the fault's detail names the exception's class and message; its stack stays in the server's log
            XElement detail = Soap.FaultDetail(Call("AddIndex", "<indexName>bad</indexName><schema><Fields>" + fields + "</Fields></schema>"));
            Assert.Equal(exceptionClass, (string)detail.Element("ExceptionClass"));
            Assert.Equal(message, (string)detail.Element("ExceptionMessage"));
            Assert.Null(detail.Element("ExceptionStack"));
            // A refused schema must leave no index behind.
            Assert.Equal("false", Result(Call("IndexExists", "<indexName>bad</indexName>"), "IndexExistsResult"));
        }

        [Fact]
        public void InvalidIndexNameIsRefused()
        {
            // A name containing ../ is refused with a fault that quotes the name.
            XElement detail = Soap.FaultDetail(Call("AddIndex", "<indexName>../up</indexName><schema><Fields>" + Field("Id", key: true) + "</Fields></schema>"));
            Assert.Equal("Invalid index name '../up'", (string)detail.Element("ExceptionMessage"));
        }

        [Fact]
        public void LaterDocumentWithSameKeyReplacesEarlier()
        {
            CreateParts("replace");
            // The new p3 replaces the old one with the same key, so "red" now finds only p1 and
            // "green" finds p3.
            Call("AddDocument", "<indexName>replace</indexName>" + Doc("document", "Id", "p3", "Title", "green resistor", "Qty", "1", "Price", "1"));
            Assert.Equal("p1", Values(Query("replace", "red", ""), "Id"));
            Assert.Equal("p3", Values(Query("replace", "green", ""), "Id"));
            Call("RemoveDocument", "<indexName>replace</indexName><keyFieldValue>p1</keyFieldValue>");
            Assert.Equal("", Values(Query("replace", "red", ""), "Id"));
            // The key field is not analyzed, so a hyphenated key such as P-7 is matched whole and
            // removed.
            Call("AddDocument", "<indexName>replace</indexName>" + Doc("document", "Id", "P-7", "Title", "red fuse"));
            Call("RemoveDocument", "<indexName>replace</indexName><keyFieldValue>P-7</keyFieldValue>");
            Assert.Equal("", Values(Query("replace", "red", ""), "Id"));
        }

        [Fact]
        public void QueryFiltersByEachFieldType()
        {
            // int, double and text filters, comma lists, several filters together
            CreateParts("filters");
            // A comma list ORs its values: Qty 5 or 9 keeps both red parts, p1 and p3.
            Assert.Equal("p3,p1", Values(Query("filters", "red", Filters("Qty", "5,9")), "Id"));
            Assert.Equal("p2", Values(Query("filters", "capacitor", Filters("Qty", "7")), "Id"));
            // Price 0.1 or 2.25: of the red parts only p3, at 0.1, matches.
            Assert.Equal("p3", Values(Query("filters", "red", Filters("Price", "0.1,2.25")), "Id"));
            Assert.Equal("p3", Values(Query("filters", "red", Filters(Folder, "f2")), "Id"));
            // Separate filters AND together: Qty 5 together with folder f1 or f3 leaves only p1.
            Assert.Equal("p1", Values(Query("filters", "red", Filters("Qty", "5", Folder, "f1,f3")), "Id"));
        }

        [Fact]
        public void QuerySortsPagesAndReturnsOffsets()
        {
            CreateParts("sort");
            string byQty = "<SortFields><SortSearchField><Name>Qty</Name><Order>Desc</Order></SortSearchField><SortSearchField><Name>Price</Name></SortSearchField></SortFields>";
            // p2 comes first with Qty 7, then the two 5s by Price, p3 at 0.1 before p1 at 1.5, so
            // a sort field without an Order ascends.
            Assert.Equal("p2,p3,p1", Values(Query("sort", "*", byQty), "Id"));
            // scores are kept when sorting: the shorter title scores higher
            Assert.Equal("p3,p1", Values(Query("sort", "red", "<SortFields><SortSearchField><Name>&lt;Score&gt;</Name><Order>Desc</Order></SortSearchField></SortFields>"), "Id"));
            Assert.Equal("p1,p3", Values(Query("sort", "red", "<SortFields><SortSearchField><Name>&lt;Score&gt;</Name><Order>Asc</Order></SortSearchField></SortFields>"), "Id"));
            XDocument page = Call("Query", "<indexName>sort</indexName><request><Query>*</Query><FieldsToSearchIn><string>Title</string></FieldsToSearchIn>"
                + byQty + "<Offset>1</Offset><PageSize>1</PageSize></request>");
            // Offset 1 with PageSize 1 takes the second hit in the sort order, p3.
            Assert.Equal("p3", Values(page, "Id"));
            // total still counts all three matches when only one is returned.
            Assert.Equal("3", Result(page, "total"));
            // MaxCount caps total at 2.
            Assert.Equal("2", Result(Query("sort", "*", byQty + "<MaxCount>2</MaxCount>"), "total"));

            XDocument parts = Query("sort", "small", "<FieldsToReturn><ReturnField><Name>Title</Name><ReturnPart>ValueAndOffsets</ReturnPart></ReturnField>"
                + "<ReturnField><Name>Price</Name><ReturnPart>Value</ReturnPart></ReturnField></FieldsToReturn>");
            XElement first = parts.Descendants(T + "ScoredDocument").First();
            // FieldsToReturn both limits and orders the fields: Title then Price, with no Id.
            Assert.Equal(new[] { "Title", "Price" }, first.Elements(T + "Fields").Select(f => (string)f.Element(T + "Name")));
            Assert.Equal("red capacitor small,1.5", string.Join(",", first.Elements(T + "Fields").Select(f => (string)f.Element(T + "Value"))));
            // In "red capacitor small", the text before "small" is "red capacitor ", which is 14
            // characters, so the match is offset 14 with length 5.
            Assert.Equal("14/5", string.Join(";", first.Descendants(T + "Offsets").Select(o => (string)o.Element(T + "Offset") + "/" + (string)o.Element(T + "Length"))));
            XElement offsetsOnly = Query("sort", "capacitor", "<FieldsToReturn><ReturnField><Name>Title</Name><ReturnPart>Offsets</ReturnPart></ReturnField></FieldsToReturn>")
                .Descendants(T + "Fields").First();
            // ReturnPart Offsets gives offsets without the value.
            Assert.Null(offsetsOnly.Element(T + "Value"));
            Assert.NotNull(offsetsOnly.Element(T + "Offsets"));
        }

        [Fact]
        public void QueryExCountsFacetsAndFolders()
        {
            // facet counts when GroupAware, several values of one filter OR-ed, folder counts when CatOnly
            CreateParts("facets");
            XDocument all = QueryEx("facets", "red", "<GroupAware>true</GroupAware>");
            // QueryEx returns p1 before p3, while Query returns p3,p1 for the same term.
            Assert.Equal("p1,p3", Values(all, "Id"));
            Assert.Equal("C0G=1,X7R=1", Facets(all));
            // NoFacetRecalc gives no facet counters.
            Assert.Equal("", Facets(QueryEx("facets", "red", "<GroupAware>true</GroupAware><NoFacetRecalc>true</NoFacetRecalc>")));
            // A Cat filter of C0G leaves only p1, so only C0G is counted.
            Assert.Equal("C0G=1", Facets(QueryEx("facets", "red", "<GroupAware>true</GroupAware><IgnoredFacets><string>x</string></IgnoredFacets>" + Filters(Cat, "C0G"))));
            // facets ignored by the caller (a query not cached yet: the cache keeps the facets of a query)
            Assert.Equal("", Facets(QueryEx("facets", "capacitor", "<GroupAware>true</GroupAware><IgnoredFacets><string>" + Cat + "</string></IgnoredFacets>")));
            // Two values of one filter are ORed: C0G or X7R keeps both capacitors.
            Assert.Equal("p1,p2", Values(QueryEx("facets", "capacitor", Filters(Cat, "C0G", Cat, "X7R")), "Id"));
            Assert.Equal("p2", Values(QueryEx("facets", "capacitor", Filters(Cat, "X7R")), "Id"));

            XDocument folders = QueryEx("facets", "capacitor", "<CatOnly>true</CatOnly>");
            // CatOnly answers with one entry per folder and its hit count: both capacitors lie in
            // f1, so the answer is f1 with Count 2.
            Assert.Equal("f1", Values(folders, Folder));
            Assert.Equal("2", Values(folders, "Count"));
            Assert.Equal("true", Result(folders, "CatOnly"));
            // A query that does not parse is answered with exactly one Name element reading
            // Exception, checked without Result's fault assertion.
            Assert.Equal("Exception", (string)QueryEx("facets", "red AND (", "").Descendants(T + "Name").Single());
        }

        [Fact]
        public void NewDocumentEmptiesQueryCache()
        {
            CreateParts("cache");
            Assert.Equal("p1,p3", Values(QueryEx("cache", "red", ""), "Id"));
            Call("AddDocument", "<indexName>cache</indexName>" + Doc("document", "Id", "p4", Text, "red relay"));
            // p4 has only the Text field set, yet the repeated query finds it, so AddDocument must
            // have emptied the cache of "red".
            Assert.Equal("p1,p3,p4", Values(QueryEx("cache", "red", ""), "Id"));
        }

        [Fact]
        public void QueryExCacheKeepsEachMaxCount()
        {
            CreateParts("maxcount");
            Assert.Equal("p1", Values(QueryEx("maxcount", "red", "<MaxCount>1</MaxCount>"), "Id"));
            // An answer cached for MaxCount 1 must not be reused when MaxCount is 5.
            Assert.Equal("p1,p3", Values(QueryEx("maxcount", "red", "<MaxCount>5</MaxCount>"), "Id"));
        }

        [Fact]
        public void FetchAllParametersListsFacetsKeptAcrossClose()
        {
            // a facet field first met in a document joins the saved schema
            CreateParts("params");
            // The Pkg field appears in no schema; after CloseIndex it is listed after Cat.
            Call("AddDocument", "<indexName>params</indexName>" + Doc("document", "Id", "p9", "PkgDD420E8DDD8B445E911A0601BB2B6D53", "0603"));
            Call("CloseIndex", "<indexName>params</indexName>");
            XDocument answer = Call("FetchAllParameters", "<indexName>params</indexName><request />");
            Assert.Equal(new[] { Cat, "PkgDD420E8DDD8B445E911A0601BB2B6D53" }, answer.Descendants(T + "FacetName").Select(f => (string)f));
        }

        [Fact]
        public void QueryDbgRunsFromPlainArguments()
        {
            // a Forum index is searched in its text field with facets
            CreateParts("Forum1");
            // Arguments are sent as plain elements, not as a request object. Offset 1 with
            // pageSize 1 gives p3, while Total and the facets cover both red parts.
            XDocument answer = Call("QueryDBG", "<query>red</query><indexName>Forum1</indexName><offset>1</offset><pageSize>1</pageSize><queryfilter /><catOnly>false</catOnly><noFacetRecalc>false</noFacetRecalc>");
            Assert.Equal("p3", Values(answer, "Id"));
            Assert.Equal("2", Result(answer, "Total"));
            Assert.Equal("C0G=1,X7R=1", Facets(answer));
        }

        [Fact]
        public void FlushCacheReportsMemory()
        {
            CreateParts("flush");
            // Only the form "Before: n / After: n" is checked, not the numbers.
            Assert.Matches(@"^Before: \d+ / After: \d+$", Result(Call("FlushCache", "<indexName>flush</indexName>"), "FlushCacheResult"));
        }
    }
}
