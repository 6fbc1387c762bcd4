/*
 * XML shapes for a version listing: a Files root holds File elements, and each one is read into a
 * LansavexVersionInfo with a type attribute and a version.
 */
using System.Xml.Serialization;

namespace EvbeFen.WebApi.LansavexUpdateDownloader {
  [XmlRoot("Files")]
  public class LansavexVersionInfoList {
    /// <summary>
    /// Starting with an empty array means a newly constructed list has non-null Items.
    /// </summary>
    private LansavexVersionInfo[] items = new LansavexVersionInfo[0];

    [XmlElement("File")]
    public LansavexVersionInfo[] Items {
      get { return this.items; }
      set { this.items = value; }
    }
  }

  public class LansavexVersionInfo {
    private string type;
    private string version;

    /// <summary>
    /// BootType and MainType come from ResourceText lookups.
    /// </summary>
    public static string BootType {
      get { return ResourceText.GetString(23917); }
    }

    public static string MainType {
      get { return ResourceText.GetString(23904); }
    }

    [XmlAttribute("type")] public string Type {
      get { return this.type; }
      set { this.type = value; }
    }

    /// <summary>
    /// Version has no attribute mapping, so XmlSerializer reads it from a child Version element.
    /// </summary>
    public string Version {
      get { return this.version; }
      set { this.version = value; }
    }
  }
}
