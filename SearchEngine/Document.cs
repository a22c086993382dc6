/*
 * Defines XML-serializable document shapes: a Document holds an array of named string fields, each
 * field can carry offset and length pairs, and ScoredDocument adds a float score.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SearchEngine
{
  public class DocumentFieldOffset
  {
    private int offset;
    private int length;

    public int Offset
    {
      get { return offset; }
      set { offset = value; }
    }

    public int Length
    {
      get { return length; }
      set { length = value; }
    }
  }

  public class DocumentField
  {
    private string name;
    private string value;
    private DocumentFieldOffset[] offsets;

    public DocumentField()
    {
      
    }

    public DocumentField(string name, string value)
    {
      this.name = name;
      this.value = value;
    }

    public DocumentField(String name, int value) : this(name, value.ToString())
    {
    }

    /// <summary>
    /// Dates are stored as their OLE Automation number turned into a string, so a time of noon
    /// gives a fractional part of .5.
    /// </summary>
    public DocumentField(String name, DateTime value) : this(name, value.ToOADate().ToString())
    {
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string Value
    {
      get { return value; }
      set { this.value = value; }
    }

    /// <summary>
    /// [XmlElement] writes each offset as a repeated element directly under the field, with no
    /// wrapping array element.
    /// </summary>
    [XmlElement]
    public DocumentFieldOffset[] Offsets
    {
      get { return offsets; }
      set { offsets = value; }
    }
  }


  public class Document
  {
    [XmlElement]
    public DocumentField[] Fields;
  }

  public class ScoredDocument : Document
  {
    private float score;

    public float Score
    {
      get { return score; }
      set { score = value; }
    }
  }
}
