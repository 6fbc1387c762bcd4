// Names for the resource ids that generation B's dashboard creation, dashboard manager and parameter pick screens use by
// number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int CreateDashboardLandscape = 2131165298;
			public const int CreateDashboardName = 2131165336;
			public const int CreateDashboardOk = 2131165256;
			public const int CreateDashboardPortrait = 2131165355;
			public const int MenuCreateDashboard = 2131165257;
		}
		public partial class Layout {
			public const int create_dashboard = 2131296279;
			public const int parameter_select = 2131296282;
			public const int parameter_select_row = 2131296283;
		}
		public partial class Menu {
			public const int dashboard_manager_menu = 2131361795;
		}
	}
}
