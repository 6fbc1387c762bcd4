using System.Xml.Serialization;

/// <summary>
/// Logging options stored with a dashboard.
/// </summary>
public class LoggingSettings
{
    [XmlElement("ShouldLogExtraParams")]
    public bool ShouldLogExtraParams { get; set; }
}
