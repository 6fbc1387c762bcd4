/*
 * Reads and writes an XML file with XmlSerializer. The file holds a comment, a string property map
 * and EcuDtcGroup entries, each giving a type, a name and EcuDtc code and description pairs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

[XmlType("XmlDtcsFile")]
public class DtcsFile
{
    /// <summary>
    /// Backing store for both PropertyMap and XmlProperties; only XmlProperties reaches the XML,
    /// because the serializer ignores PropertyMap.
    /// </summary>
    Dictionary<string, string> m_xmlProperties = new Dictionary<string, string>();
    string m_comment = "";
    EcuDtcGroup[] m_ecusDtcs;

    [XmlIgnore]
    public Dictionary<string, string> PropertyMap
    {
        get { return m_xmlProperties; }
        set { m_xmlProperties = value; }
    }

    [XmlElement("Comment")]
    public string Comment
    {
        get { return m_comment; }
        set { m_comment = value; }
    }

    [XmlArray("EcusDtcs")]
    public EcuDtcGroup[] EcusDtcs
    {
        get { return m_ecusDtcs; }
        set { m_ecusDtcs = value; }
    }

    [XmlArray("XmlProperties")]
    public EvbeFen.NameValuePair[] XmlProperties
    {
        // The serializer reads this getter on save and calls the setter on load, so the dictionary
        // is rebuilt from the file's pairs; how duplicate or null names are handled depends on
        // XmlPropertyConverter.
        get { return XmlPropertyConverter.ToNameValuePairs(m_xmlProperties); }
        set { m_xmlProperties = XmlPropertyConverter.ToDictionary(value); }
    }

    // load from disk
    public static DtcsFile Load(string filename)
    {
        // Opens the file read-only and deserializes it whole; a missing file or malformed XML
        // throws, and the stream is closed either way.
        using (Stream str = File.Open(filename, FileMode.Open, FileAccess.Read))
        {
            XmlSerializer ser = new XmlSerializer(typeof(DtcsFile));
            return (DtcsFile)ser.Deserialize(str);
        }
    }

    // save to disk
    public void Save(string filename)
    {
        // FileMode.Create truncates any existing file before the new XML is written.
        using (Stream str = File.Open(filename, FileMode.Create, FileAccess.Write))
        {
            XmlSerializer ser = new XmlSerializer(typeof(DtcsFile));
            ser.Serialize(str, this);
        }
    }
}

// --------------------------------------------------------------

[XmlType("XmlEcuDtcs")]
public class EcuDtcGroup
{
    string m_ecuName = "";
    string m_ecuType;
    EcuDtc[] m_dtcs = new EcuDtc[0];


    [XmlElement("EcuType")]
    public string EcuType
    {
        get { return m_ecuType; }
        set { m_ecuType = value; }
    }

    [XmlElement("EcuName")]
    public string EcuName
    {
        get { return m_ecuName; }
        set { m_ecuName = value; }
    }

    [XmlArray("Dtcs")]
    public EcuDtc[] Dtcs
    {
        get { return m_dtcs; }
        set { m_dtcs = value; }
    }
}

// --------------------------------------------------------------

[XmlType("XmlEcuDtc")]
public class EcuDtc
{
    string m_code;
    string m_description;

    [XmlElement("Code")]
    public string Code
    {
        get { return m_code; }
        set { m_code = value; }
    }

    [XmlElement("Description")]
    public string Description
    {
        get { return m_description; }
        set { m_description = value; }
    }
}
