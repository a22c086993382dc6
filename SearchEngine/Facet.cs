/*
 * Plain XML-serializable holders for a facet's name, total hit count and per-value counts.
 */
using System.Xml.Serialization;

namespace SearchEngine
{

  public class FacetCounter
  {
    public string Value;
    public long Count;
  }

  public class Facet
  {
    public string FacetName;
    public long TotalHitCount;
    [XmlElement]
    public FacetCounter[] Counters;
  }

}
