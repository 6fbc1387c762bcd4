/*
 * XML form of one dashboard threshold, with an optional value, its type and a flag for flashing
 * the screen.
 */
using System;
using System.Xml.Serialization;

using EvbeFen.Dashboards;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardThreshold
	{
		/// <summary>
		/// Nullable, so a threshold can be stored with no value at all; it starts null.
		/// </summary>
		private Nullable<float> value;
		private DashboardThresholdType type;
		private bool flashScreen;

		public Nullable<float> Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public DashboardThresholdType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		public bool FlashScreen
		{
			get { return this.flashScreen; }
			set { this.flashScreen = value; }
		}
	}
}
