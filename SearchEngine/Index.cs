/*
 * Keeps one Lucene index in a folder and runs its writes and searches. Initialize opens the
 * directory, a standard analyzer and a writer. Add and remove calls turn each document into Lucene
 * fields by its schema type, insert or replace it by its key term, and commit; after that the
 * shared reader and the query cache are dropped. Searches use one reader that is opened on first
 * use and shared under indexReaderSync. Query parses a per-term, per-field query with cache-based
 * filters. QueryEx builds boolean queries and caches them together with their unsorted hits,
 * folder counts and facet counts. The constructor validates the schema and finds the key field, so
 * it must run before Initialize. Initialize must run before any add, search or remove, and Close
 * disposes everything Initialize opened.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Configuration;

using Lucene.Net.Util;
using Lucene.Net.Search;
using Lucene.Net.Search.VectorHighlight;
using Lucene.Net.Store;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Queries;
using Lucene.Melnotro;

namespace SearchEngine
{
    /// <summary>
    /// One index instance. The writer and the cached reader are both guarded by indexReaderSync,
    /// and q_cache is locked on itself; any write clears q_cache, because cached hits are tied to
    /// the reader they came from.
    /// </summary>
    public class Index
    {
        /// <summary>
        /// One entry of q_cache. It holds a parsed boolean query, a usage counter that drives
        /// eviction, and lazily filled result sets. The result sets stay valid only until the cache
        /// is cleared, which happens on every write, flush or close.
        /// </summary>
        private class CachedQuery
        {
            /// <summary>
            /// The combined query (text plus filter clauses) built once by BuildSearchQueryEx and
            /// reused on every cache hit.
            /// </summary>
            public BooleanQuery Query;
            /// <summary>
            /// Starts at 1 when the entry is built and goes up on each cache hit; when the cache is
            /// full, the entry with the lowest value is evicted.
            /// </summary>
            public int HitCount;

            /// <summary>
            /// Facet counts computed over all hits of this query; filled by the first QueryEx call
            /// that requests group-aware results.
            /// </summary>
            public List<Facet> cache_facets = null;
            /// <summary>
            /// Unsorted hits, reused only when no sort fields are requested; sorted searches always
            /// run again.
            /// </summary>
            public ScoreDoc[] cache_nonsorted_hits = null;
            /// <summary>
            /// Hit counts per folder-guid value, filled by the first CatOnly request for this
            /// query.
            /// </summary>
            public Dictionary<string, int> cache_folders = null;
        }

        /// <summary>
        /// Version passed to the query parsers, the analyzer and the writer config, so they all use
        /// the same version-dependent behaviour.
        /// </summary>
        private const LuceneVersion LUCENE_VERSION = LuceneVersion.LUCENE_30;
        /// <summary>
        /// Upper bound on q_cache entries; adding a new key at this size first evicts the entry
        /// with the lowest HitCount.
        /// </summary>
        const int c_max_query_cache_size = 30;
        /// <summary>
        /// Maximum number of distinct facet field names collected per query; once reached, no new
        /// facet names are added and hit scanning stops.
        /// </summary>
        const int c_max_facetsPerQuery = 180;
        /// <summary>
        /// Maximum number of distinct values counted per facet; values first seen after this is
        /// reached are dropped, while values already present keep counting.
        /// </summary>
        const int c_max_hitsPerFacet = 70;

        private string name;
        /// <summary>
        /// Root folder of this index; the Lucene files live in its "Index" subfolder, and
        /// DeleteIndex removes the whole tree.
        /// </summary>
        private string path;
        private Schema schema;
        /// <summary>
        /// Set by Initialize to path/Index.
        /// </summary>
        private string indexPath;

        /// <summary>
        /// The single schema field marked as key; ValidateSchema sets it and fails if there are
        /// none or more than one. Its value is the term used to replace and delete documents.
        /// </summary>
        private SchemaField keyField = null;
        /// <summary>
        /// Lock shared by reader creation and disposal and by writer update, commit and delete
        /// calls, so a commit and a reader swap never interleave.
        /// </summary>
        private object indexReaderSync = new object();
        private Lucene.Net.Store.Directory directory;
        private Analyzer analyzer;
        /// <summary>
        /// Reader opened lazily by GetIndexReader; InvalidateIndexReader and Close dispose it and
        /// set it back to null.
        /// </summary>
        private Lucene.Net.Index.IndexReader indexReader = null;
        private IndexWriter writer;
        // key - query string, value - cached query
        private Dictionary<string, CachedQuery> q_cache = new Dictionary<string, CachedQuery>();
        /// <summary>
        /// Indexed by (int)FieldStore: position 0 means not stored and position 1 means stored, so
        /// the schema enum values must match these positions.
        /// </summary>
        private static Lucene.Net.Documents.Field.Store[] LuceneToSchemaStore = 
            new Lucene.Net.Documents.Field.Store[] { Lucene.Net.Documents.Field.Store.NO, Lucene.Net.Documents.Field.Store.YES };
        /// <summary>
        /// Indexed by (int)FieldIndex for numeric fields only: 0 gives not indexed and 1 gives
        /// indexed. Text fields use the four-entry table below instead.
        /// </summary>
        private static bool[] LuceneIndexToBool = 
            new bool[] { false, true };
        /// <summary>
        /// Indexed by (int)FieldIndex for text fields: not indexed, analyzed, not analyzed, or not
        /// analyzed without norms, in that order.
        /// </summary>
        private static Field.Index[] LuceneToSchemaIndex =
            new Field.Index[] { Lucene.Net.Documents.Field.Index.NO, Lucene.Net.Documents.Field.Index.ANALYZED, Lucene.Net.Documents.Field.Index.NOT_ANALYZED, Lucene.Net.Documents.Field.Index.NOT_ANALYZED_NO_NORMS };        
        /// <summary>
        /// Indexed by (int)FieldTermVector. Position 1 stores positions and offsets, which
        /// AddDocumentOffsets needs to report match positions.
        /// </summary>
        private static Field.TermVector[] LuceneToSchemaVector =
            new Field.TermVector[] { Lucene.Net.Documents.Field.TermVector.NO, Lucene.Net.Documents.Field.TermVector.WITH_POSITIONS_OFFSETS };
        /// <summary>
        /// Read once from the allowStartWildcards app setting. TryParse leaves it false when the
        /// setting is missing or not a boolean.
        /// </summary>
        private static bool allowStartWildcards = false;

        /// <summary>
        /// Builds the field type for numeric fields: stored per schema, indexed per
        /// LuceneIndexToBool, docs-only postings and no norms. The precision step sets how many
        /// trie terms are written per value; for example, a 32-bit int with step 4 gives 32/4 = 8
        /// terms, and a 64-bit double with step 8 also gives 8.
        /// </summary>
        private static Lucene.Net.Documents.FieldType NumericFieldType(NumericType type, int precisionStep, SchemaField field)
        {
            return new Lucene.Net.Documents.FieldType { IsStored = field.Store == FieldStore.Store, IsIndexed = LuceneIndexToBool[(int)field.Index], IsTokenized = true,
                OmitNorms = true, IndexOptions = IndexOptions.DOCS_ONLY, NumericType = type, NumericPrecisionStep = precisionStep };
        }

        /// <summary>
        /// Runs once per process, before any parser is created, so that CreateQueryParser sees the
        /// configured wildcard setting.
        /// </summary>
        static Index()
        {
            bool.TryParse(ConfigurationManager.AppSettings["allowStartWildcards"], out allowStartWildcards);
        }

        /// <summary>
        /// Only stores the arguments and validates the schema; nothing is opened on disk until
        /// Initialize is called.
        /// </summary>
        public Index(string name, string path, Schema schema)
        {
            this.name = name;
            this.path = path;
            this.schema = schema;

            ValidateSchema();
        }

        /// <summary>
        /// Every parser in this class is made here, so all of them share the configured
        /// leading-wildcard rule, unless the caller overrides it afterwards as CreateQuery does.
        /// </summary>
        public static QueryParser CreateQueryParser(LuceneVersion matchVersion, string defaultField, Analyzer analyzer)
        {
            QueryParser parser = new QueryParser(matchVersion, defaultField, analyzer);
            parser.AllowLeadingWildcard = allowStartWildcards;
            return parser;
        }

        /// <summary>
        /// All work about adding doc to index is here
        /// </summary>
        /// <param name="document"></param>
        /// <param name="commitInterval"></param>
        private void AddDocumentInternal(Document document, int commitInterval = 1000)
        {
            // Builds a Lucene document field by field according to each field's schema type,
            // remembers the key value, then inserts or replaces the document in the writer.
            Lucene.Net.Documents.Document luceneDocument = new Lucene.Net.Documents.Document();
            string key = null;

            foreach (DocumentField field in document.Fields)
            {
                SchemaField schemaField = schema.Fields.GetSchemaFieldByName(field.Name, true);

                switch (schemaField.FieldType)
                {
                    case FieldType.IntegerType:
                        {
                            // The field is made with a placeholder value, added to the document
                            // and then given its real value; the document holds this same field
                            // object, so the later setter still takes effect.
                            Int32Field numericField =
                            new Int32Field(schemaField.Name, 0, NumericFieldType(NumericType.INT32, 4, schemaField));
                            luceneDocument.Add(numericField);

                            // int.Parse throws on text that is not an integer. This aborts the
                            // whole document before the writer sees it.
                            numericField.SetInt32Value(int.Parse(field.Value));

                            break;
                        }
                    case FieldType.DoubleType:
                        {
                            DoubleField numericField =
                            new DoubleField(schemaField.Name, 0, NumericFieldType(NumericType.DOUBLE, 8, schemaField));
                            luceneDocument.Add(numericField);

                            // Both '.' and ',' become the current culture's decimal separator, so
                            // "3.5" and "3,5" both parse as 3.5. "1,234.5" becomes "1.234.5" under
                            // a '.' culture and fails to parse.
                            string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            string localizedValue = field.Value.Replace(".", separator).Replace(",", separator);

                            numericField.SetDoubleValue(double.Parse(localizedValue));

                            break;
                        }
                    // Date-time values are stored exactly like doubles: the text is parsed as a
                    // number with the same separator normalisation.
                    case FieldType.DateTimeType:
                        {
                            DoubleField numericField =
                            new DoubleField(schemaField.Name, 0, NumericFieldType(NumericType.DOUBLE, 8, schemaField));
                            luceneDocument.Add(numericField);

                            string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            string localizedValue = field.Value.Replace(".", separator).Replace(",", separator);

                            numericField.SetDoubleValue(double.Parse(localizedValue));

                            break;
                        }
                    case FieldType.TextType:
                        {
                            // Store, index and term-vector options come from the three lookup
                            // tables, using the schema enum values as positions.
                            Field luceneField = new Field(schemaField.Name, field.Value, LuceneToSchemaStore[(int)schemaField.Store],
                                LuceneToSchemaIndex[(int)schemaField.Index], LuceneToSchemaVector[(int)schemaField.Vector]);
                            luceneDocument.Add(luceneField);

                            break;
                        }
                    default:
                        throw new ArgumentException(string.Format(Strings.cInvalidFieldType, schemaField.FieldType.ToString()));
                }

                // Only one schema field can be the key, so at most one value is captured here. If
                // the document has no key field, key stays null.
                if (schemaField.IsKey)
                    key = field.Value;
            }
            // UpdateDocument deletes every document holding the same key term and then adds this
            // one, so adding an existing key replaces that document. The change is not visible to
            // searches until a commit and a new reader.
            Term keyTerm = new Term(keyField.Name, key);
            lock (indexReaderSync)
            {
                writer.UpdateDocument(keyTerm, luceneDocument);
            }
            // Cached queries keep hit arrays and counts, so they are discarded on any change even
            // before the commit.
            lock (q_cache)
            {
                q_cache.Clear();
            }

        }

        private void AddDocumentOffsets(DocumentField docField, FieldQuery fieldQuery, IndexReader indexReader, int docId)
        {
            // Reads this hit's term vector for the field and matches it against the highlighter's
            // field query. Each matched phrase becomes one offset entry; for example, a phrase
            // from 10 to 15 gives Offset 10 and Length 5. This needs term vectors stored with
            // positions and offsets.
            FieldTermStack termStack = new FieldTermStack(indexReader, docId, docField.Name, fieldQuery);
            FieldPhraseList phraseList = new FieldPhraseList(termStack, fieldQuery);

            List<DocumentFieldOffset> offsets = new List<DocumentFieldOffset>();

            foreach (FieldPhraseList.WeightedPhraseInfo phraseInfo in phraseList.PhraseList)
            {
                int startOffset = phraseInfo.StartOffset;
                int endOffset = phraseInfo.EndOffset;

                offsets.Add(new DocumentFieldOffset
                {
                    Offset = startOffset,
                    Length = endOffset - startOffset
                });
            }

            docField.Offsets = offsets.ToArray();
        }

        /// <summary>
        /// A null or empty return list means every field part may be returned. Otherwise the field
        /// must be listed with exactly this part or with ValueAndOffsets.
        /// </summary>
        private bool CanReturnField(string fieldName, ReturnField[] fieldsToReturn, ReturnFieldPart value)
        {
            if (fieldsToReturn == null || fieldsToReturn.Length == 0)
                return true;

            ReturnField field = fieldsToReturn.FindReturnField(fieldName);
            return field != null && (field.ReturnPart == value || field.ReturnPart == ReturnFieldPart.ValueAndOffsets);
        }

        private bool CanReturnFieldValue(string fieldName, ReturnField[] fieldsToReturn)
        {
            return CanReturnField(fieldName, fieldsToReturn, ReturnFieldPart.Value);
        }

        private bool CanReturnFieldOffset(string fieldName, ReturnField[] fieldsToReturn)
        {
            return CanReturnField(fieldName, fieldsToReturn, ReturnFieldPart.Offsets);
        }

        /// <summary>
        /// Returns null when there are no filters, which means unfiltered search. A single filter
        /// is used directly, and several filters are combined with MUST so that a document has to
        /// pass all of them.
        /// </summary>
        private Filter CreateFilter(DocumentField[] filterFields)
        {
            if (filterFields == null || filterFields.Length == 0)
                return null;

            if (filterFields.Length == 1)
            {
                DocumentField filterField = filterFields[0];

                return CreateFilterForDocumentField(filterField);
            }
            else
            {
                BooleanFilter filters = new BooleanFilter();

                for (int i = 0; i < filterFields.Length; i++)
                {
                    DocumentField filterField = filterFields[i];

                    filters.Add(new FilterClause(CreateFilterForDocumentField(filterField), Occur.MUST));
                }

                return filters;
            }
        }

        /// <summary>
        /// The query text is expanded into explicit field clauses, so the parser gets no default
        /// field. After parsing, top-level term clauses on numeric fields are replaced, because
        /// those fields are indexed as trie terms and a plain term query would not match them.
        /// </summary>
        private Query CreateQuery(string queryText, string[] fieldsToSearchIn)
        {
            string fullQueryText = GenerateFullQueryText(queryText, fieldsToSearchIn);

            QueryParser parser = CreateQueryParser(LUCENE_VERSION, null, analyzer);
            // This overrides the configured setting, so leading wildcards are always accepted for
            // Query requests.
            parser.AllowLeadingWildcard = true;
            Query query = parser.Parse(fullQueryText);

            BooleanQuery booleanQuery = query as BooleanQuery;
            if (booleanQuery == null)
                return query;

            // Only the top-level clauses of the parsed query are inspected; term queries nested
            // inside sub-queries are left as parsed.
            foreach (BooleanClause clause in booleanQuery.GetClauses())
            {
                TermQuery termQuery = clause.Query as TermQuery;
                if (termQuery == null)
                    continue;

                Term term = termQuery.Term;
                string name = term.Field;

                SchemaField schemaField = schema.Fields.GetSchemaFieldByName(name, false);
                switch (schemaField.FieldType)
                {
                    case FieldType.IntegerType:
                        int int_val;
                        // A value that does not parse as a number keeps its original term clause.
                        // A parsed value becomes an inclusive range with both ends equal; for
                        // example, price:5 on an integer field becomes [5,5].
                        if (!int.TryParse(term.Text, out int_val))
                            continue;

                        clause.Query = NumericRangeQuery.NewInt32Range(name, int_val, int_val, true, true);
                        break;
                    case FieldType.DoubleType:
                        double double_val;
                        if (!double.TryParse(term.Text, out double_val))
                            continue;

                        clause.Query = NumericRangeQuery.NewDoubleRange(name, double_val, double_val, true, true);
                        break;
                }
            }

            return query;
        }

        /// <summary>
        /// Returns null when no sort is requested; Query and QueryEx treat null as the signal to
        /// run an unsorted, score-ordered search.
        /// </summary>
        private Sort CreateSort(SortSearchField[] sorts)
        {
            if (sorts == null)
                return null;

            List<SortField> sortFields = new List<SortField>(sorts.Length);

            foreach (SortSearchField sort in sorts)
                sortFields.Add(CreateSortField(sort.Name, sort.Order));

            return new Sort(sortFields.ToArray());
        }

        /// <summary>
        /// Opens a snapshot of the last commit; commits made later are not visible through this
        /// reader.
        /// </summary>
        private Lucene.Net.Index.IndexReader CreateIndexReader()
        {
            return DirectoryReader.Open(directory);
        }

        /// <summary>
        /// The pseudo-name "&lt;Score&gt;", matched without regard to case, sorts by relevance.
        /// Score's natural order is descending, so reverse is set for Asc; other fields are
        /// naturally ascending, so reverse is set for Desc.
        /// </summary>
        private Lucene.Net.Search.SortField CreateSortField(string name, SortOrder order)
        {
            if (name.Equals("<Score>", StringComparison.InvariantCultureIgnoreCase))
                return new SortField(null, SortFieldType.SCORE, order == SortOrder.Asc);

            return new SortField(name, GetSortFieldType(name), order == SortOrder.Desc);
        }

        /// <summary>
        /// Double-checked creation: the field is read once without the lock, and only if it is null
        /// is it checked again under the lock, so concurrent callers end up sharing one reader. The
        /// local copy is returned, so a later invalidation does not change what this caller holds.
        /// </summary>
        private Lucene.Net.Index.IndexReader GetIndexReader()
        {
            Lucene.Net.Index.IndexReader indexReader = this.indexReader;

            if (indexReader == null)
            {
                lock (indexReaderSync)
                {
                    if (this.indexReader == null)
                        this.indexReader = CreateIndexReader();

                    indexReader = this.indexReader;
                }
            }

            return indexReader;
        }

        /// <summary>
        /// A field name missing from the schema falls back to a CUSTOM sort type.
        /// </summary>
        private SortFieldType GetSortFieldType(string fieldName)
        {
            SchemaField schemaField = schema.Fields.GetSchemaFieldByName(fieldName, false);

            if (schemaField != null)
                return GetSortFieldType(schemaField.FieldType);
            else
                return GetSortFieldType(FieldType.Unknown);
        }

        /// <summary>
        /// Maps schema types to Lucene sort types; any type not listed throws.
        /// </summary>
        private static SortFieldType GetSortFieldType(FieldType fieldType)
        {
            switch (fieldType)
            {
                case FieldType.IntegerType:
                    return SortFieldType.INT32;
                case FieldType.DateTimeType:
                    return SortFieldType.INT64;
                case FieldType.DoubleType:
                    return SortFieldType.DOUBLE;
                case FieldType.TextType:
                    return SortFieldType.STRING;
                case FieldType.Unknown:
                    return SortFieldType.CUSTOM;
                default:
                    throw new ArgumentException(string.Format(Strings.cInvalidFieldType, fieldType.ToString()));
            }
        }

        /// <summary>
        /// Splits query text into terms, keeping quoted phrases together: foo "bar baz" qux gives
        /// [foo, "bar baz", qux]. A leading space gives an empty first term, so " foo" gives ["",
        /// foo].
        /// </summary>
        private static List<string> SplitTerms(string queryText)
        {
            List<string> terms = new List<string>();

            int pos = 0;
            string term;

            while (GetNextTerm(queryText, ref pos, out term))
                terms.Add(term);

            return terms;
        }

        /// <summary>
        /// Reports the end only when pos is exactly at the end of the text. This works because
        /// GetNextTermString skips trailing spaces, so pos always lands on a term start or on the
        /// end.
        /// </summary>
        private static bool GetNextTerm(string queryText, ref int pos, out string term)
        {
            if (pos == queryText.Length)
            {
                term = null;
                return false;
            }

            GetNextTermString(queryText, ref pos, out term);
            return true;
        }

        /// <summary>
        /// Reads one term starting at pos. Outside quotes, a space ends the term. A quote starts
        /// phrase mode, in which spaces are kept, a doubled quote becomes \" and a single quote
        /// closes the phrase. For example, "a ""b"" c" gives "a \"b\" c".
        /// </summary>
        private static void GetNextTermString(string queryText, ref int pos, out string term)
        {
            StringBuilder builder = new StringBuilder();

            bool phraseMode = false;
            int length = queryText.Length;

            while (pos < length)
            {
                char c = queryText[pos];

                if (c == '\"')
                {
                    if (phraseMode)
                    {
                        // When the quote is the last character, nothing is appended here; the loop
                        // then ends, and the closing quote is added after it.
                        if (pos < length-1)
                        {
                            if (queryText[pos+1] == '\"')
                            {
                                builder.Append('\\');
                                builder.Append('\"');
                                pos += 1;
                            }
                            else
                            {
                                // The closing quote is skipped here, because break bypasses the
                                // shared increment at the end of the loop.
                                pos += 1;
                                // end phrase mode
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A quote directly after word characters ends the current term, and the
                        // phrase starts at the next call.
                        if (builder.Length > 0)
                            break;

                        builder.Append('\"');
                        phraseMode = true;
                    }
                }
                else if (c == ' ')
                {
                    if (phraseMode)
                        builder.Append(c);
                    else
                        break;
                }
                else
                    builder.Append(c);

                pos += 1;
            }

            // Phrases always end with a quote, even when the input did not close them.
            if (phraseMode)
            {
                builder.Append('\"');

                if (builder.Length == 2)
                    term = string.Empty;
            }

            // Skipping spaces here is what lets GetNextTerm detect the end by position alone.
            while (pos < length && queryText[pos] == ' ')
                pos += 1;

            term = builder.ToString();
        }

        /// <summary>
        /// Each term is required, and each term may match in any of the fields. For terms [foo,
        /// bar] and fields [title, body] the result is +((title:foo) Or (body:foo)) And
        /// +((title:bar) Or (body:bar)). Empty query text gives an empty string.
        /// </summary>
        private static string GenerateFullQueryText(string queryText, string[] fieldsToSearchIn)
        {
            StringBuilder builder = new StringBuilder();

            if (fieldsToSearchIn == null)
                throw new InvalidOperationException(Strings.cMissingSearchFields);

            List<string> terms = SplitTerms(queryText);

            for (int i = 0; i < terms.Count; i++)
            {
                string term = terms[i];

                if (i > 0)
                    builder.Append(" And ");

                builder.Append("+(");

                for (int j = 0; j < fieldsToSearchIn.Length; j++)
                {
                    string fieldName = fieldsToSearchIn[j];

                    if (j > 0)
                        builder.Append(" Or ");

                    builder.AppendFormat("({0}:{1})", fieldName, term);
                }

                builder.Append(")");
            }

            return builder.ToString();
        }

        /// <summary>
        /// The filter value is a comma-separated list, and a document passes if its field-cache
        /// value equals any entry; for example, "1,2,3" on an integer field gives the ints 1, 2 and
        /// 3. Entries are not trimmed, so "a, b" yields " b". A numeric entry that does not parse
        /// throws, and any other field type throws too.
        /// </summary>
        private Filter CreateFilterForDocumentField(DocumentField filterField)
        {
            SchemaField schemaField = schema.Fields.GetSchemaFieldByName(filterField.Name, false);

            switch (schemaField.FieldType)
            {
                case FieldType.IntegerType:
                    string[] int_values = filterField.Value.Split(',');
                    List<int> int_data = new List<int>(int_values.Length);

                    foreach (string value in int_values)
                        int_data.Add(int.Parse(value));

                    return new IntFieldCacheTermsFilter(filterField.Name, int_data.ToArray());
                case FieldType.DoubleType:
                    string[] double_values = filterField.Value.Split(',');
                    List<double> double_data = new List<double>(double_values.Length);

                    foreach (string value in double_values)
                        double_data.Add(double.Parse(value));

                    return new DoubleFieldCacheTermsFilter(filterField.Name, double_data.ToArray());
                case FieldType.TextType:
                    string[] values = filterField.Value.Split(',');
                    return new StringFieldCacheTermsFilter(filterField.Name, values);
                default:
                    throw new ArgumentException(string.Format(Strings.cInvalidFilterField, schemaField.Name));
            }
        }

        /// <summary>
        /// Walks the schema fields in schema order. A field's value is included when it is stored
        /// and the value was requested; its offsets are included when it has term vectors and
        /// offsets were requested. A field requested only for offsets appears with a null value.
        /// With a null hit, no offsets and no score are set.
        /// </summary>
        private ScoredDocument CreateDocumentFromLucene(IndexReader indexReader, FieldQuery fieldQuery, ScoreDoc hit, Lucene.Net.Documents.Document hitDoc, ReturnField[] fieldsToReturn)
        {
            ScoredDocument document = new ScoredDocument();
            List<DocumentField> fields = new List<DocumentField>();

            foreach (SchemaField schemaField in schema.Fields)
            {
                // for each lucene doc
                //  Store index condition for document fields:
                //      store: stored and return in results
                //      analyzed of tokenized: not stored but return in results with offets calculated
                //      other stored: skiped from results
                bool storeField = schemaField.Store == FieldStore.Store && CanReturnFieldValue(schemaField.Name, fieldsToReturn); 
                bool vectorField =  schemaField.Vector == FieldTermVector.Vector && CanReturnFieldOffset(schemaField.Name, fieldsToReturn);

                if (storeField == false && vectorField == false)
                    continue;

                string fieldValue = null;

                if (storeField)
                {
                    // A stored field that is absent from this document leaves fieldValue null. The
                    // field is then dropped unless offsets are wanted.
                    Lucene.Net.Documents.Field luceneField = hitDoc.GetField(schemaField.Name) as Lucene.Net.Documents.Field;
                    if (luceneField != null)
                        fieldValue = luceneField.GetStringValue("G", System.Globalization.CultureInfo.CurrentCulture);
                }

                DocumentField documentField = null;
                if (fieldValue != null || vectorField)
                     documentField = new DocumentField(schemaField.Name, fieldValue);


                if (vectorField && hit != null && documentField != null)
                    AddDocumentOffsets(documentField, fieldQuery, indexReader, hit.Doc);

                if (documentField != null)
                    fields.Add(documentField);
            }

            document.Fields = fields.ToArray();
            if (hit != null)
                document.Score = hit.Score;

            return document;
        }

        /// <summary>
        /// The cache is cleared first, then the reader is disposed and set to null, so the next
        /// GetIndexReader opens a reader on the latest commit.
        /// </summary>
        private void InvalidateIndexReader()
        {
            lock (q_cache)
            {
                q_cache.Clear();
            }

            lock (indexReaderSync)
            {
                if (indexReader != null)
                    indexReader.Dispose();

                indexReader = null;
            }
        }

        /// <summary>
        /// Checks each field in order and throws at the first problem: a missing name, a second key
        /// field, a key that is not indexed, or term vectors on an integer, double or date-time
        /// field. At the end it fails if no key was found.
        /// </summary>
        private void ValidateSchema()
        {
            foreach (SchemaField field in schema.Fields)
            {
                if (Extensions.IsStringNullOrEmpty(field.Name))
                    throw new InvalidOperationException(Strings.FieldMustHaveName);

                if (field.IsKey)
                {
                    if (keyField != null)
                        throw new InvalidDataException(string.Format(Strings.KeyFieldAlreadyDefined, keyField.Name, field.Name));

                    if (field.Index == FieldIndex.NoIndex)
                        throw new ArgumentException(string.Format(Strings.cKeyFieldMustBeIndexed, field.Name));

                    keyField = field;
                }

                if ((field.FieldType == FieldType.IntegerType || field.FieldType == FieldType.DoubleType || field.FieldType == FieldType.DateTimeType) && field.Vector != FieldTermVector.NoVector)
                    throw new ArgumentException(string.Format(Strings.cInvalidNumericFieldVector, field.Name));
            }

            if (keyField == null)
                throw new InvalidDataException(Strings.KeyIsNotDefined);
        }

        /// <summary>
        /// Builds a query string: every word is required, each filter name used once becomes an AND
        /// clause, and names used more than once are grouped with OR. For "a b" with color=red,
        /// size=1 and size=2 it gives +a +b AND color:"red" AND (size:"1" OR size:"2").
        /// </summary>
        private string BuildSearchQueryStr(string queryText, DocumentField[] Filters)
        {
            // prepend all terms with '+'
            string queryString = "+" + queryText.Replace(" ", " +");

            if (Filters != null)
            {
                Dictionary<string, int> fn_counter = new Dictionary<string, int>();

                foreach (DocumentField f in Filters)
                {
                    if (fn_counter.ContainsKey(f.Name))
                    {
                        fn_counter[f.Name] += 1;
                        continue;
                    }
                    fn_counter.Add(f.Name, 1);
                }

                Dictionary<string, string> orQueries = new Dictionary<string, string>();
                foreach (DocumentField f in Filters)
                {
                    string fieldClause = f.Name + ":\"" + f.Value + "\"";
                    if (fn_counter[f.Name] < 2)
                    {
                        queryString = queryString + " AND " + fieldClause;
                        continue;
                    }

                    // more than one item per filter name, adding as OR compare
                    if (!orQueries.ContainsKey(f.Name)) orQueries.Add(f.Name, fieldClause);
                    else orQueries[f.Name] += " OR " + fieldClause;
                }

                foreach (string v in orQueries.Values)
                    queryString = queryString + " AND (" + v + ")";
            }

            return queryString;
        }

        private CachedQuery BuildSearchQueryEx(string queryText, DocumentField[] Filters, int maxCount)
        {
            // Cache key made of maxCount, the text and each filter as name{value} in request
            // order; for example, 50, "red car" and group=7 give "50:red cargroup{7}". Sort,
            // offset and page size are not part of the key, so pages and sort orders share one
            // entry, and the same filters in a different order make a different entry.
            string queryString = maxCount + ":" + queryText;

            if (Filters != null)
                foreach (DocumentField f in Filters)
                    // note added suffix symbols to avoid wrong from-the-middle matching not applicable to
                    // Int eter like group and date fields
                    queryString += f.Name + "{" + f.Value + "}";

            CachedQuery cachedQuery = null;
            lock (q_cache)
            {
                if (q_cache.ContainsKey(queryString))
                {
                    cachedQuery = q_cache[queryString];
                    cachedQuery.HitCount++;
                }
            }

            if (cachedQuery == null)
            {
                BooleanQuery booleanQuery = new BooleanQuery();

                // Every space becomes " +", so each whitespace-separated word is required. Words
                // without a field go to the Extensions.c_field_Text field.
                queryText = "+" + queryText.Replace(" ", " +");
                QueryParser qp = CreateQueryParser(LUCENE_VERSION, Extensions.c_field_Text, analyzer);
                booleanQuery.Add(qp.Parse(queryText), Occur.MUST);

                // Filter values are quoted, escaped and parsed with a keyword analyzer, so each
                // value stays one exact term. A name used once is a MUST clause; a name used more
                // than once becomes a MUST group of SHOULD clauses, which means any of its values
                // matches.
                if (Filters != null)
                {
                    // Prepare dictionary with field names and number of their values in query
                    Analyzer keywordAnalyzer = new KeywordAnalyzer();
                    Dictionary<string, int> fn_counter = new Dictionary<string, int>();

                    foreach (DocumentField f in Filters)
                    {
                        if (fn_counter.ContainsKey(f.Name))
                        {
                            fn_counter[f.Name] += 1;
                            continue;
                        }
                        fn_counter.Add(f.Name, 1);
                    }

                    Dictionary<string, BooleanQuery> orQueries = new Dictionary<string, BooleanQuery>();
                    foreach (DocumentField f in Filters)
                    {
                        Query subq = CreateQueryParser(LUCENE_VERSION, Extensions.c_field_Text, keywordAnalyzer).Parse(
                                                f.Name + ":\"" + QueryParser.Escape(f.Value) + "\"");
                        if (fn_counter[f.Name] < 2)
                        {
                            booleanQuery.Add(subq, Occur.MUST);
                            continue;
                        }

                        // more than one item per filter name, adding OR compare to special buckle
                        if (!orQueries.ContainsKey(f.Name)) orQueries.Add(f.Name, new BooleanQuery());
                        orQueries[f.Name].Add(subq, Occur.SHOULD);
                    }

                    foreach (BooleanQuery v in orQueries.Values)
                        booleanQuery.Add(v, Occur.MUST);
                }
                cachedQuery = new CachedQuery { Query = booleanQuery, HitCount = 1 };

                // The key is checked again under the lock, since another thread may have stored
                // the same key while this query was built; in that case the new query is returned
                // but not cached.
                lock (q_cache)
                {
                    if (!q_cache.ContainsKey(queryString))
                    {
                        // if query cache has reched its max size of elements, find the one with smallest
                        // 'hit' value and remove it from array
                        if (q_cache.Count >= c_max_query_cache_size)
                        {
                            // Eviction scans every entry for the smallest HitCount, so a query
                            // that stays in use survives over ones that were used once.
                            int low = int.MaxValue;
                            string key_to_remove = "";
                            foreach (KeyValuePair<string, Index.CachedQuery> kv in q_cache)
                            {
                                if (kv.Value.HitCount < low)
                                {
                                    low = kv.Value.HitCount;
                                    key_to_remove = kv.Key;
                                }
                            }
                            if (key_to_remove != "")
                                q_cache.Remove(key_to_remove);
                        }
                        q_cache.Add(queryString, cachedQuery);
                    }
                }
            }

            return cachedQuery;
        }

        public Schema Schema
        {
            get
            {
                return schema;
            }
        }

        /// <summary>
        /// Add document to the index
        /// </summary>
        public void AddDocument(Document document)
        {

            // The document is inserted or replaced, committed under the writer lock, and then the
            // reader and cache are dropped so the next search sees the change.
            AddDocumentInternal(document);
            lock (indexReaderSync)
            {
                writer.Commit();
            }

            InvalidateIndexReader();
        }

        /// <summary>
        /// Add collection of documents to the index
        /// </summary>
        public void AddDocuments(Document[] documents)
        {
            // All documents are written before one commit. If one document throws, the ones before
            // it stay buffered in the writer and become visible at the next commit.
            foreach (Document document in documents)
                AddDocumentInternal(document, 10000);

            lock (indexReaderSync)
            {
                writer.Commit();
            }

            InvalidateIndexReader();
        }

        /// <summary>
        /// Check if the specific field is present in the index
        /// </summary>
        public bool CheckFieldValueExists(DocumentField filter)
        {
            // The name:value text is parsed with the standard analyzer, so the value is analyzed
            // and any query syntax in it is interpreted. One hit is enough to return true.
            IndexSearcher searcher = new IndexSearcher(GetIndexReader());
            QueryParser qp = CreateQueryParser(LUCENE_VERSION, null, analyzer);
            Query query = qp.Parse(string.Format("{0}:{1}", filter.Name, filter.Value));
            TopDocs topDocs = searcher.Search(query, 1);

            return topDocs.TotalHits > 0;
        }

        /// <summary>
        /// Close index i.e. close writer and released all resources
        /// </summary>
        public void Close()
        {
            // Releases the reader and the cache, then disposes the writer, analyzer and directory;
            // Initialize must run again before any further use.
            lock (indexReaderSync)
            {
                if (indexReader != null)
                    indexReader.Dispose();

                indexReader = null;
            }
            lock (q_cache)
            {
                q_cache.Clear();
            }

            writer.Dispose();
            analyzer.Dispose();
            directory.Dispose();
        }

        /// <summary>
        /// 	Delete index completely
        /// </summary>
        public void DeleteIndex()
        {
            // Removes the root folder recursively, including the Index subfolder, then clears the
            // query cache.
            System.IO.Directory.Delete(path, true);
            lock (q_cache)
            {
                q_cache.Clear();
            }
        }

        /// <summary>
        /// Get current document count in the index
        /// </summary>
        /// <returns></returns>
        public int DocumentCount()
        {
            // Counts live documents as seen by the current reader, which means as of the last
            // commit it was opened on.
            return GetIndexReader().NumDocs;
        }

        /// <summary>
        /// Fetch the last field value from index for specified field name, ordering based on field type
        /// </summary>
        public string GetLastValue(string fieldName, FieldType fieldType)
        {
            // The field:* wildcard matches documents that have any term in the field. They are
            // sorted descending by the given type, and the first one's stored value is returned.
            // The result is null when nothing matches, and it is also null when the field is not
            // stored.
            IndexSearcher searcher = new IndexSearcher(GetIndexReader());
            QueryParser qp = CreateQueryParser(LUCENE_VERSION, null, analyzer);
            Query query = qp.Parse(string.Format("{0}:*", fieldName));

            TopDocs docs = searcher.Search(query, null, 1, new Sort(new SortField(fieldName, GetSortFieldType(fieldType), true)));
            if (docs.TotalHits == 0)
                return null;

            int index = docs.ScoreDocs[0].Doc;
            Lucene.Net.Documents.Document doc = searcher.Doc(index);

            return doc.Get(fieldName);
        }

        /// <summary>
        /// Create index
        /// </summary>
        public void Initialize(bool create)
        {
            // With create true, CREATE replaces any existing index and the empty commit lets a
            // reader open at once. With false, APPEND expects an index already present under
            // indexPath.
            indexPath = Path.Combine(path, "Index");
            System.IO.Directory.CreateDirectory(indexPath);

            directory = FSDirectory.Open(new DirectoryInfo(indexPath));
            analyzer = new StandardAnalyzer(LUCENE_VERSION);

            writer = new IndexWriter(directory, new IndexWriterConfig(LUCENE_VERSION, analyzer) { OpenMode = create ? OpenMode.CREATE : OpenMode.APPEND });
            if (create)
                writer.Commit();
        }

        /// <summary>
        /// Execute query
        /// </summary>
        public void Query(QueryRequestClass request, out QueryResponseClass response)
        {
            Query query = CreateQuery(request.Query, request.FieldsToSearchIn);
            IndexSearcher searcher = new IndexSearcher(GetIndexReader());
            Filter filter = CreateFilter(request.Filters);
            Sort sorting = CreateSort(request.SortFields);

            TopDocs topDocs;
            // With MaxCount 0, exactly Offset+PageSize hits are collected and Total is the full
            // match count; for example, Offset 20 and PageSize 10 collect 30 hits and return hits
            // 20 to 29. With MaxCount set, that many are collected and Total is the number
            // collected.
            int maxCount = request.MaxCount == 0 ? request.Offset + request.PageSize : request.MaxCount;


            if (sorting == null)
                topDocs = searcher.Search(query, filter, maxCount);
            else
            {
                // Sorted searches still compute each hit's score, because trackDocScores is true,
                // but not the maximum score.
                topDocs = searcher.Search(query, filter, maxCount, sorting, true, false);
            }
            ScoreDoc[] hits = topDocs.ScoreDocs;

            response = new QueryResponseClass();
            response.Total = request.MaxCount == 0 ? topDocs.TotalHits : hits.Length;

            // This field query drives AddDocumentOffsets, which turns the query's phrase and term
            // matches into per-field offsets.
            FieldQuery fieldQuery = new FastVectorHighlighter(true, true).GetFieldQuery(query);

            List<ScoredDocument> documents = new List<ScoredDocument>();
            int offset = request.Offset + request.PageSize;

            // The page stops at the end of the hits, so an offset past the hits returns no
            // documents.
            for (int i = request.Offset; (i < hits.Length) && (i < offset); i++)
            {
                ScoreDoc hit = hits[i];
                Lucene.Net.Documents.Document hitDoc = searcher.Doc(hit.Doc);

                ScoredDocument document = CreateDocumentFromLucene(searcher.IndexReader, fieldQuery, hit, hitDoc, request.FieldsToReturn);
                documents.Add(document);
            }

            response.Documents = documents.ToArray();
        }

        /// <summary>
        /// Execute query (Extended)
        /// </summary>
        public void QueryEx(QueryRequestClass request, out QueryResponseClass response)
        {
            // Any exception becomes a one-document response whose single field "Exception" holds
            // the message, with Total set to 1.
            try
            {
                IndexSearcher searcher = new IndexSearcher(GetIndexReader());
                Sort sorting = CreateSort(request.SortFields);
                CachedQuery cachedQuery = BuildSearchQueryEx(request.Query, request.Filters, request.MaxCount);

                ScoreDoc[] hits;
                // MaxCount 0 asks for all hits. Total is always the number of hits collected here.
                int maxCount = request.MaxCount == 0 ? int.MaxValue : request.MaxCount;

                if (sorting == null)
                {
                    // Unsorted hits are taken from the cache entry when present; they are valid
                    // because maxCount is part of the cache key.
                    hits = cachedQuery.cache_nonsorted_hits;
                    if (hits == null)
                    {
                        hits = searcher.Search(cachedQuery.Query, maxCount).ScoreDocs;
                        cachedQuery.cache_nonsorted_hits = hits;
                    }
                }
                else
                {
                    hits = searcher.Search(cachedQuery.Query, null, maxCount, sorting, true, false).ScoreDocs;
                }
                response = new QueryResponseClass();
                response.Total = hits.Length;
                response.CatOnly = request.CatOnly;
                response.NoFacetRecalc = request.NoFacetRecalc;

                FieldQuery fieldQuery = new FastVectorHighlighter(true, true).GetFieldQuery(cachedQuery.Query);
                List<ScoredDocument> documents = new List<ScoredDocument>();

                // CatOnly returns one pseudo-document per folder-guid value, with a "Count" field
                // holding that value's number of hits across all hits. Hits without the field are
                // skipped.
                if (request.CatOnly)
                {
                    Dictionary<string, int> folders = cachedQuery.cache_folders;
                    if (folders == null)
                    {
                        folders = new Dictionary<string, int>();
                        foreach (ScoreDoc hit in hits)
                        {
                            Lucene.Net.Documents.Document hitDoc = searcher.Doc(hit.Doc);
                            IIndexableField fld = hitDoc.GetField(Extensions.c_field_FolderGUID);
                            if (fld == null) continue;

                            if (folders.ContainsKey(fld.GetStringValue()))
                                folders[fld.GetStringValue()]++;
                            else folders.Add(fld.GetStringValue(), 1);
                        }
                        cachedQuery.cache_folders = folders;
                    }

                    foreach (var item in folders)
                    {
                        ScoredDocument folderDocument = new ScoredDocument();
                        folderDocument.Fields = new DocumentField[2];
                        folderDocument.Fields[0] = new DocumentField();
                        folderDocument.Fields[0].Name = Extensions.c_field_FolderGUID;
                        folderDocument.Fields[0].Value = item.Key;
                        folderDocument.Fields[1] = new DocumentField();
                        folderDocument.Fields[1].Name = "Count";
                        folderDocument.Fields[1].Value = item.Value.ToString();
                        documents.Add(folderDocument);
                    }
                }
                else
                {
                    // The page end is clamped to the number of hits; an offset at or past that
                    // returns no documents.
                    int offset = request.Offset + request.PageSize;
                    if (hits.Length < offset) offset = hits.Length;

                    for (int i = request.Offset; i < offset; i++)
                    {
                        ScoreDoc hit = hits[i];
                        Lucene.Net.Documents.Document hitDoc = searcher.Doc(hit.Doc);

                        ScoredDocument document = CreateDocumentFromLucene(searcher.IndexReader, fieldQuery, hit, hitDoc, request.FieldsToReturn);
                        documents.Add(document);
                    }
                }
                response.Documents = documents.ToArray();

                // Send it only if GroupAware is requested
                if (request.GroupAware && response.Documents.Length > 0 && !request.CatOnly && !request.NoFacetRecalc)
                {
                    List<Facet> cached_fct = cachedQuery.cache_facets;
                    if (cached_fct == null)
                    {
                        Dictionary<string, Dictionary<string, int>> facetDic = new Dictionary<string, Dictionary<string, int>>();

                        foreach (ScoreDoc hit in hits)
                        {
                            Lucene.Net.Documents.Document hitDoc = searcher.Doc(hit.Doc);

                            foreach (IIndexableField field in hitDoc.Fields)
                                if (field.Name.Contains(Extensions.c_facet_suffix) && !(request.IgnoredFacet(field.Name)))
                                {
                                    Dictionary<string, int> actualCounters;
                                    if (facetDic.ContainsKey(field.Name)) actualCounters = facetDic[field.Name];
                                    else
                                    {
                                        // When the facet-name limit is reached, this break leaves
                                        // the field loop, and the check after it stops the scan of
                                        // further hits.
                                        if (facetDic.Count >= c_max_facetsPerQuery) break;
                                        actualCounters = new Dictionary<string, int>();
                                        facetDic.Add(field.Name, actualCounters);
                                    }

                                    if (actualCounters.ContainsKey(field.GetStringValue()))
                                        actualCounters[field.GetStringValue()]++;
                                    else
                                    {
                                        if (actualCounters.Count < c_max_hitsPerFacet)
                                            actualCounters.Add(field.GetStringValue(), 1);
                                    }
                                }
                            if (facetDic.Count >= c_max_facetsPerQuery) break;
                        }

                        cached_fct = new List<Facet>();
                        foreach (var item in facetDic)
                        {
                            Facet f = new Facet();
                            f.FacetName = item.Key;
                            // The total sums only counted values, so values dropped by the
                            // per-facet limit are not included.
                            f.TotalHitCount = 0;
                            List<FacetCounter> fc = new List<FacetCounter>();

                            foreach (var pair in item.Value)
                            {
                                fc.Add(new FacetCounter() { Value = pair.Key, Count = pair.Value });
                                f.TotalHitCount += pair.Value;
                            }
                            f.Counters = fc.ToArray();

                            cached_fct.Add(f);
                        }

                        cachedQuery.cache_facets = cached_fct;
                    }
                    response.FacetedCounters = cached_fct.ToArray();
                }
            }
            catch (Exception ex)
            {
                response = new QueryResponseClass();
                response.Documents = new ScoredDocument[1];
                response.Documents[0] = new ScoredDocument();
                response.Documents[0].Fields = new DocumentField[1];
                response.Documents[0].Fields[0] = new DocumentField();
                response.Documents[0].Fields[0].Name = "Exception";
                response.Documents[0].Fields[0].Value = ex.Message;
                response.Total = 1;
            }
        }

        /// <summary>
        /// Execute query extracting all parameters (Extended)
        /// </summary>
        public void FetchAllParameters(QueryRequestClass request, out QueryResponseClass response)
        {
            // Ignores the request and lists every schema field whose name contains the facet
            // suffix; TotalHitCount -1 marks that no counting was done.
            List<Facet> facets = new List<Facet>();

            foreach (SchemaField field in schema.Fields)
                if (field.Name.Contains(Extensions.c_facet_suffix)) facets.Add(new Facet() { FacetName = field.Name, TotalHitCount = -1 });

            response = new QueryResponseClass();
            response.FacetedCounters = facets.ToArray();
        }

        /// <summary>
        /// Clear the query cache and report memory usage before and after collection
        /// </summary>
        public string FlushCache()
        {
            // The first reading does not force a collection. The second one, taken after the cache
            // is cleared and a collection is forced, waits for collection to finish, so the two
            // byte counts show what the cache held.
            long totalMemBefore = GC.GetTotalMemory(false);
            lock (q_cache)
            {
                q_cache.Clear();
            }
            GC.Collect();
            long totalMemAfter = GC.GetTotalMemory(true);

            return ("Before: " + totalMemBefore.ToString() + " / After: " + totalMemAfter.ToString());
        }

        /// <summary>
        /// Remove document from the index
        /// </summary>
        public void RemoveDocument(string keyFieldValue)
        {
            lock (indexReaderSync)
            {
                // When the key field's Index setting is FieldIndex.Index, the escaped value is
                // parsed with the analyzer so its tokens match the indexed terms; otherwise the
                // raw value is deleted as one exact term. Delete and commit happen under the
                // writer lock, then the reader and cache are dropped.
                QueryParser qp = CreateQueryParser(LUCENE_VERSION, keyField.Name, analyzer);
                writer.DeleteDocuments(keyField.Index == FieldIndex.Index ? qp.Parse(QueryParser.Escape(keyFieldValue)) : new TermQuery(new Term(keyField.Name, keyFieldValue)));

                writer.Commit();
            }

            InvalidateIndexReader();
        }
    }
}
