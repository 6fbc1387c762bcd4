/*
 * Holds a widget's position and size as X, Y, Width and Height XML elements; no range is checked,
 * so zero or negative values are kept as stored.
 */
using System.Xml.Serialization;

public class PositionedWidget
{
    private int m_x;
    private int m_y;
    private int m_width;
    private int m_height;

    [XmlElement("X")]
    public int X
    {
        get { return m_x; }
        set { m_x = value; }
    }

    [XmlElement("Y")]
    public int Y
    {
        get { return m_y; }
        set { m_y = value; }
    }

    [XmlElement("Width")]
    public int Width
    {
        get { return m_width; }
        set { m_width = value; }
    }

    [XmlElement("Height")]
    public int Height
    {
        get { return m_height; }
        set { m_height = value; }
    }
}
