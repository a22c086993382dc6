using System.Collections.Generic;

namespace SearchEngine
{
    /// <summary>
    /// Fields of an index; facet fields met in documents are appended to it
    /// </summary>
    public class Schema
    {
        public List<SchemaField> Fields = new List<SchemaField>();
    }

    public class SchemaField
    {
        public SchemaField()
        {
        }

        public SchemaField(string name, bool isKey, FieldType fieldType, FieldStore store, FieldIndex index, FieldTermVector vector)
        {
            Name = name;
            IsKey = isKey;
            FieldType = fieldType;
            Store = store;
            Index = index;
            Vector = vector;
        }

        public string Name { get; set; }
        public bool IsKey { get; set; }
        public FieldType FieldType { get; set; }
        public FieldStore Store { get; set; }
        public FieldIndex Index { get; set; }
        public FieldTermVector Vector { get; set; }
    }

    /// <summary>
    /// A field to return in results and which part of it
    /// </summary>
    public class ReturnField
    {
        public string Name { get; set; }
        public ReturnFieldPart ReturnPart { get; set; }
    }
}
