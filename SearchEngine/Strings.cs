/*
 * Holds the message texts for schema, field and index validation errors as compile-time constants.
 * Entries containing {0} or {1} are composite format strings to be filled through string.Format;
 * the others are used as written.
 */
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
    public static class Strings
    {
        public const string cInvalidIndexName = "Invalid index name '{0}'";
        public const string cInvalidFieldName = "Invalid field name '{0}'";
        public const string cInvalidFieldType = "Invalid field type '{0}'";
        public const string cInvalidFilterField = "Invalid field type for filtering '{0}'";
        public const string cInvalidNumericFieldVector = "Numeric fields cannot be vectored. Error in field '{0}'";
        public const string FieldMustHaveName = "Field must have name";
        /// <summary>
        /// Takes two format arguments, {0} and {1}; a call that passes only one makes string.Format
        /// throw a FormatException.
        /// </summary>
        public const string KeyFieldAlreadyDefined = "Key field already defined in field '{0}. Duplicate field is '{1}'";
        public const string KeyIsNotDefined = "Key field is not defined in schema";
        public const string cKeyFieldMustBeIndexed = "Key field must be indexed";
        public const string cMissingSearchFields = "Search fields are not set";
    }
}
