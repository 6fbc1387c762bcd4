/*
 * Titled widget base; every subclass must report its parameter references and implement
 * ClearParameter.
 */
using System.Xml.Serialization;

public abstract class Widget2 : PositionedWidget
{
    private string m_title;

    public abstract ParamReference[] Parameters { get; }
    public abstract void ClearParameter();

    [XmlElement("Title")]
    public string Title
    {
        get { return m_title; }
        set { m_title = value; }
    }
}
