/*
 * Defines the abstract instrument bases. Every instrument has a title and exposes its parameter
 * references as an array that it can clear. The single-parameter base adds a unit and low and high
 * thresholds.
 */
namespace EvbeFen.XmlFiles
{
	public abstract class XmlDashboardInstrument : XmlDashboardWidget
	{
		public abstract XmlLogParamRef[] ParamRefs { get; }

		public abstract void ClearParamRefs();
		public string Title { get; set; }
	}
	public abstract class XmlDashboardSingleParamInstrument : XmlDashboardInstrument
	{
		public XmlLogParamRef ParamRef { get; set; }
		public string Unit { get; set; }
		public XmlDashboardThreshold ThresholdLow { get; set; } = new XmlDashboardThreshold();
		public XmlDashboardThreshold ThresholdHigh { get; set; } = new XmlDashboardThreshold();

		/// <summary>
		/// This is always a one-element array, and its element is null after ClearParamRefs.
		/// </summary>
		public override XmlLogParamRef[] ParamRefs => new[]
		{
			ParamRef
		};

		public override void ClearParamRefs()
		{
			ParamRef = null;
		}
	}
}
