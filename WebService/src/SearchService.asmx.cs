/*
 * Exposes the search engine as an ASMX SOAP web service, and most web methods simply pass their
 * arguments to Manager.Instance and return its result or out values. CloseIndex, DeleteIndex and
 * Query first write a log line that includes the caller's address and host from GetRequestDetails,
 * and Query logs again when it finishes. Query and QueryDBG reshape data: Query splits a
 * QueryResponseClass into separate out parameters, and QueryDBG builds a QueryRequestClass from
 * plain arguments so a search can be issued without composing the request object.
 */
using System;
using System.Web;
using System.Linq;
using System.Web.Services;
using System.Configuration.Install;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using SearchEngine;

namespace WebService
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class SearchService : System.Web.Services.WebService
    {
        /// <summary>
        /// Builds a log text from the client's IP address and host name. It reads
        /// HttpContext.Current, so it only works while a request is being served.
        /// </summary>
        private string GetRequestDetails()
        {
            HttpRequest request = HttpContext.Current.Request;
            return string.Format ("User ip address {0}, user host {1}", request.UserHostAddress,request.UserHostName );
        }
        [WebMethod]
        public bool AddIndex(string indexName, Schema schema)
        {
            return Manager.Instance.AddIndex(indexName, schema);
        }
        [WebMethod]
        public void AddDocument(string indexName, [XmlElement] Document document)
        {
            Manager.Instance.AddDocument(indexName, document);
        }
        [WebMethod]
        public void AddDocuments(string indexName, [XmlElement] Document[] documents)
        {
            Manager.Instance.AddDocuments(indexName, documents);
        }
        [WebMethod]
        public void CloseIndex(string indexName)
        {
            // The log line is written before the call, so the request is recorded even if closing
            // the index throws.
            Manager.Instance.LogMessage (string.Format ("CloseIndex: {0}, {1}", indexName,GetRequestDetails()));
            Manager.Instance.CloseIndex(indexName);
        }
        [WebMethod]
        public bool DeleteIndex(string indexName)
        {
            Manager.Instance.LogMessage (string.Format ("DeleteIndex: {0}, {1}", indexName,GetRequestDetails()));
            return Manager.Instance.DeleteIndex(indexName);
        }
        [WebMethod]
        public void FetchAllParameters(string indexName, QueryRequestClass request, out QueryResponseClass response)
        {
            Manager.Instance.FetchAllParameters(indexName, request, out response);
        }
        [WebMethod]
        public bool IndexExists(string indexName)
        {
            return Manager.Instance.IndexExists(indexName);
        }
        [WebMethod]
        public void Query(string indexName, QueryRequestClass request,
            out ScoredDocument[] documents, out int total)
        {
			Manager.Instance.LogMessage (string.Format ("Query: {0}, {1}, {2}", indexName,request.Query,GetRequestDetails()));
			// resp starts null and is filled by Manager.Instance.Query through its out parameter.
			// Its Documents and Total are then copied into the two out parameters of this method.
			QueryResponseClass resp = null ;
            Manager.Instance.Query(indexName, request, out resp);
			documents = resp.Documents ;
			total = resp.Total ;
			// This line is reached only when Manager.Query returns without throwing, so a Query
			// log line with no completion line after it marks a failed query.
			Manager.Instance.LogMessage ("Query completed");
        }
		
		[WebMethod]
		public void QueryEx (string indexName , QueryRequestClass request, 
		out QueryResponseClass response )
		{
			Manager.Instance.QueryEx (indexName , request , out response );
		}
		
		[WebMethod]
		public string ReloadPlugins ()
		{
			return Manager.Instance.LoadPlugins (true);	
		}
        [WebMethod]
        public QueryResponseClass QueryDBG (string query, string indexName, int offset,
            int pageSize, string queryfilter, bool catOnly, bool noFacetRecalc)
        {
            QueryResponseClass response = null;

            // The request is filled from the plain arguments. GroupAware is always on and MaxCount
            // is fixed at 0, so callers of this method cannot change either value.
            QueryRequestClass request = new QueryRequestClass();
            request.GroupAware = true;
            request.Query = query;
            request.Offset = offset;
            request.MaxCount = 0;
            request.PageSize = pageSize;
            request.CatOnly = catOnly;
            request.NoFacetRecalc = noFacetRecalc;
            
            // Only the exact value "*" adds the four fixed filters. Any other value, including an
            // empty string, leaves Filters unset. Two of the filters use the same field name with
            // different values.
            if (queryfilter == "*")
            {
                request.Filters = new DocumentField[] {
                    new DocumentField ("DielectricDD420E8DDD8B445E911A0601BB2B6D53","C0G"),
                new DocumentField ("CatDD420E8DDD8B445E911A0601BB2B6D53","CAPC1608 (0603)"),
                new DocumentField ("DielectricDD420E8DDD8B445E911A0601BB2B6D53","X7R"),
                new DocumentField ("DielectricDD420E8DDD8B445E911A0601BB2B6D53","X5R")
                };
            }
            // An empty index name falls back to a fixed default index.
            if (indexName.Length < 1)
                indexName = "VaultV1Ex2_2";
            // The check is case-sensitive. "MyForum" goes through QueryEx on the field named by
            // SearchEngine.Extensions.c_field_Text, while "forum_posts" goes through Query on the
            // "Text" field.
            if (!indexName.Contains("Forum"))
            {
                request.FieldsToSearchIn = new string[] { "Text" };
                Manager.Instance.Query(indexName, request, out response);
            }
            else
            {
                request.FieldsToSearchIn = new string[] { SearchEngine.Extensions.c_field_Text };

                Manager.Instance.QueryEx(indexName, request, out response);
            }
            // The response is whatever the chosen Manager call set through its out parameter.
            return response ;
        }
        [WebMethod]
        public void RemoveDocument(string indexName, string keyFieldValue)
        {
            Manager.Instance.RemoveDocument(indexName, keyFieldValue);
        }
        [WebMethod]
        public string FlushCache(string indexName)
        {
            return Manager.Instance.FlushCache(indexName);
        }
                
    }
}
