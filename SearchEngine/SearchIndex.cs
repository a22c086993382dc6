using System;
using System.Collections;
using System.Linq;

using System.ServiceModel;


using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;


using System.Runtime.ExceptionServices;
using System.Web.Script.Serialization;

using System.Security.Permissions;

using log4net;
using log4net.Config;
namespace SearchEngine
{
    /// <summary>
    /// Type of fields
    /// </summary>
    public enum FieldType
    {
        IntegerType = 0,
        DoubleType = 1,
        DateTimeType = 2,
        TextType = 3,
        Unknown = 4
    }
    /// <summary>
    /// Field indexing options
    /// </summary>
    public enum FieldIndex
    {
        NoIndex = 0,                /// Do not index field
        Index = 1,                  /// Index field (decompose field into terms)
        IndexNoAnalyze = 2,         /// Process the entire field as a term without analysis
        IndexNoAnalyzeNoNorms = 3   /// Same as IndexNoAnalyze and remove fiel length from index.
    }
    /// <summary>
    /// Field storage options
    /// </summary>
    public enum FieldStore
    {
        NoStore = 0,                /// Do not store field
        Store = 1                   /// Store field inside index
    }
    /// <summary>
    /// See lucene.net docs
    /// </summary>
    public enum FieldTermVector
    {
        NoVector = 0,
        Vector = 1
    }
    /// <summary>
    /// Sort order 
    /// </summary>
    public enum SortOrder
    {
        Asc = 0,
        Desc = 1
    }
    /// <summary>
    /// Sorting information
    /// </summary>
    public class SortSearchField
    {
        private string name;
        private SortOrder order;

        public SortSearchField()
        {
        }
        public SortSearchField(string name)
            : this(name, SortOrder.Asc)
        {
        }
        public SortSearchField(string name, SortOrder order)
        {
            this.name = name;
            this.order = order;
        }
        /// <summary>
        /// Field name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Sort order
        /// </summary>
        public SortOrder Order
        {
            get { return order; }
            set { order = value; }
        }
    }
    /// <summary>
    /// Return a field part from which to restore the highlighted field
    /// </summary>
    public enum ReturnFieldPart
    {
        Value,                 /// Return only the field value
        Offsets,               /// Return the field offsets
        ValueAndOffsets        /// Return both offsets and value
    }

    /// <summary>
    /// Interface to a search plugin to satisfy
    /// SearchIndex requirements
    /// </summary>
    public interface SearchEnginePlugin
    {
        bool Init(System.Collections.Hashtable config, Manager searchManager);
        void Action(object state);
        void Terminate();
        string InfoString();
    }
}
