/*
 * Position and size of a dashboard widget as stored in XML. All four are whole numbers that start
 * at zero, and no bounds are checked here.
 */
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
	public class XmlDashboardWidget
	{
		private int x;
		private int y;
		private int width;
		private int height;

		public int X
		{
			get { return this.x; }
			set { this.x = value; }
		}

		public int Y
		{
			get { return this.y; }
			set { this.y = value; }
		}

		public int Width
		{
			get { return this.width; }
			set { this.width = value; }
		}

		public int Height
		{
			get { return this.height; }
			set { this.height = value; }
		}
	}
}
