/*
 * Defines Lucene.NET filters that keep documents whose field cache value is in a fixed set. The
 * numeric base class copies the given values into a HashSet and asks each subclass for a
 * per-segment function mapping a docID to its value. It combines that function with the
 * docs-with-field bits, so documents lacking the field are dropped even when their default value
 * is in the set. The int and double subclasses differ only in which cache array they load, and the
 * string filter takes all its behavior from FieldCacheTermsFilter.
 */
using System;
using System.Collections.Generic;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Lucene.Melnotro
{
    /// <summary>
    /// Keeps the documents whose single value of a numeric field is one of the given values
    /// </summary>
    public abstract class NumericFieldCacheTermsFilter<T> : Filter
    {
        protected readonly string field;
        private readonly HashSet<T> values;

        protected NumericFieldCacheTermsFilter(string field, T[] values)
        {
            this.field = field;
            // Duplicate values collapse into one entry, and a null array makes the HashSet
            // constructor throw.
            this.values = new HashSet<T>(values);
        }

        protected abstract Func<int, T> Values(AtomicReader reader);

        public override DocIdSet GetDocIdSet(AtomicReaderContext context, IBits acceptDocs)
        {
            Func<int, T> value = Values(context.AtomicReader);
            IBits hasValue = FieldCache.DEFAULT.GetDocsWithField(context.AtomicReader, field);
            // Example: with values {0, 5}, a document holding 5 passes, while a document without
            // the field reads as 0 but fails the hasValue check.
            return new FieldCacheDocIdSet(context.Reader.MaxDoc, acceptDocs, doc => hasValue.Get(doc) && values.Contains(value(doc)));
        }
    }

    public class IntFieldCacheTermsFilter : NumericFieldCacheTermsFilter<int>
    {
        public IntFieldCacheTermsFilter(string field, int[] values) : base(field, values)
        {
        }

        protected override Func<int, int> Values(AtomicReader reader)
        {
            // The parser expects trie-encoded numeric terms, and the final true also records which
            // documents have the field, for GetDocsWithField to use.
            return FieldCache.DEFAULT.GetInt32s(reader, field, FieldCache.NUMERIC_UTILS_INT32_PARSER, true).Get;
        }
    }

    public class DoubleFieldCacheTermsFilter : NumericFieldCacheTermsFilter<double>
    {
        public DoubleFieldCacheTermsFilter(string field, double[] values) : base(field, values)
        {
        }

        protected override Func<int, double> Values(AtomicReader reader)
        {
            return FieldCache.DEFAULT.GetDoubles(reader, field, FieldCache.NUMERIC_UTILS_DOUBLE_PARSER, true).Get;
        }
    }

    /// <summary>
    /// Keeps the documents whose single term of a text field is one of the given values
    /// </summary>
    public class StringFieldCacheTermsFilter : FieldCacheTermsFilter
    {
        public StringFieldCacheTermsFilter(string field, string[] values) : base(field, values)
        {
        }
    }
}
