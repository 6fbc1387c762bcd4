/*
 * Base for instruments that show one parameter. It holds the parameter reference, the unit text
 * and a low and a high threshold, all mapped to XML elements. Parameters wraps the single ParamRef
 * in a one-slot array, and ClearParameter empties that slot.
 */
using System.Xml.Serialization;

public abstract class Instrument : Widget2
{
    private ParamReference m_paramRef;
    private string m_unit;

    [XmlElement("ParamRef")]
    public ParamReference ParamRef
    {
        get { return m_paramRef; }
        set { m_paramRef = value; }
    }

    [XmlElement("Unit")]
    public string Unit
    {
        get { return m_unit; }
        set { m_unit = value; }
    }

    [XmlElement("ThresholdLow")]
    public Threshold ThresholdLow
    {
        get { return m_thresholdLow; }
        set { m_thresholdLow = value; }
    }

    [XmlElement("ThresholdHigh")]
    public Threshold ThresholdHigh
    {
        get { return m_thresholdHigh; }
        set { m_thresholdHigh = value; }
    }

    public override ParamReference[] Parameters
    {
        get
        {
            // One slot, as in XmlDashboardSingleParamInstrument; it is null while no parameter is
            // chosen, so callers must skip nulls.
            ParamReference[] parameters = new ParamReference[1];
            parameters[0] = ParamRef;
            return parameters;
        }
    }

    public override void ClearParameter()
    {
        ParamRef = null;
    }

    /// <summary>
    /// Both thresholds start as empty objects, so a new instrument has non-null ThresholdLow and
    /// ThresholdHigh unless a caller sets them to null.
    /// </summary>
    private Threshold m_thresholdLow = new Threshold();
    private Threshold m_thresholdHigh = new Threshold();
}
