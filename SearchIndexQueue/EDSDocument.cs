using System.Collections.Generic;

namespace SearchIndexQueue
{
    /// <summary>
    /// An event's content: what to do with which index, and the document's fields by name
    /// </summary>
    public class EDSDocument
    {
        public string ObjectType { get; set; }
        public string MethodName { get; set; }
        public string SearchIndexName { get; set; }
        public string KeyField { get; set; }
        public Dictionary<string, string> SearchFields { get; set; }
    }
}
