/*
 * Holds the request that Manager hands to an index's Query, QueryEx and FetchAllParameters, and
 * the response those calls fill in.
 */
using System;

namespace SearchEngine
{
    public class QueryRequestClass
    {
        public string Query { get; set; }
        public string[] FieldsToSearchIn { get; set; }
        public DocumentField[] Filters { get; set; }
        public SortSearchField[] SortFields { get; set; }
        public ReturnField[] FieldsToReturn { get; set; }
        public int MaxCount { get; set; }
        public int Offset { get; set; }
        public int PageSize { get; set; }
        public bool GroupAware { get; set; }
        public bool CatOnly { get; set; }
        public bool NoFacetRecalc { get; set; }
        /// <summary>
        /// Facet fields not to count
        /// </summary>
        public string[] IgnoredFacets { get; set; }

        /// <summary>
        /// This is true only when IgnoredFacets is set and holds facetName with exactly the same
        /// case; a null list ignores nothing.
        /// </summary>
        public bool IgnoredFacet(string facetName)
        {
            return IgnoredFacets != null && Array.IndexOf(IgnoredFacets, facetName) >= 0;
        }
    }

    public class QueryResponseClass
    {
        public int Total { get; set; }
        public ScoredDocument[] Documents { get; set; }
        public Facet[] FacetedCounters { get; set; }
        public bool CatOnly { get; set; }
        public bool NoFacetRecalc { get; set; }
    }
}
