/*
 * Holds shared string constants and lookup helpers for return-field arrays and schema-field lists.
 * Both finders scan linearly with case-insensitive name matching and return the first match or
 * null. The schema lookup can also create a field and append it to the caller's list when the name
 * contains c_facet_suffix and canCreate is true.
 */
using System;
using System.Collections.Generic;

namespace SearchEngine
{
    public static class Extensions
    {
        public const string c_facet_suffix = "DD420E8DDD8B445E911A0601BB2B6D53";
        public const string c_dataField_suffix = "C623975962814A5FAAD7FA1CD85DA0DB";
        public const string c_field_Text = "TextC623975962814A5FAAD7FA1CD85DA0DB";
        public const string c_field_FolderGUID = "FolderGUIDC623975962814A5FAAD7FA1CD85DA0DB";
        public static ReturnField FindReturnField(this ReturnField[] fieldsToReturn, string name)
        {
            ReturnField field;
            for (int i = 0; i < fieldsToReturn.Length; i++)
            {
                field = fieldsToReturn[i];
                // Ordinal case-insensitive matching, so "Title" matches "TITLE".
                if (field.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return field;
            }
            return null;
        }

        public static SchemaField FindSchemaFieldByName(this List<SchemaField> fields, string name, bool canCreate)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                SchemaField field = fields[i];
                if (field.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return field;
            }

            // Only facet names are auto-created: text type, stored, indexed without analysis, no
            // term vector. Because the field is appended, later lookups find it in the list.
            if (name.Contains(c_facet_suffix) && canCreate)
            {
                SchemaField field = new SchemaField(name, false, FieldType.TextType, FieldStore.Store, FieldIndex.IndexNoAnalyze, FieldTermVector.NoVector);
                fields.Add(field);
                return field;
            }
            return null;
        }

        public static SchemaField GetSchemaFieldByName(this List<SchemaField> fields, string name, bool canCreate)
        {
            return FindSchemaFieldByName(fields, name, canCreate);
        }

        /// <summary>
        /// Whitespace-only input counts as empty: "   " trims to length 0 and returns true.
        /// </summary>
        public static Boolean IsStringNullOrEmpty(String data)
        { return String.IsNullOrEmpty(data) || data.Trim().Length == 0; }
    }
}
