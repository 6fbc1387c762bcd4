// Names for the resource ids that the generation-B code uses by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int ActionBarToolbar = 2131165417;
			public const int ButtonConnect = 2131165333;
			public const int ButtonDealerLocator = 2131165261;
			public const int ButtonFiles = 2131165193;
			public const int LabelDemoMode = 2131165267;
			public const int LabelFirstStart = 2131165367;
			public const int LayoutMainContent = 2131165366;
			public const int MenuSettings = 2131165391;
			public const int MenuClear = 2131165242;
			public const int ContentMessage = 2131165330;
			public const int remote_connect_button = 2131165209;
			public const int remote_host = 2131165294;
			public const int remote_port = 2131165354;
			public const int remote_received_count = 2131165382;
			public const int remote_sent_count = 2131165426;
		}
		public partial class Layout {
			public const int ecuconnectactivity = 2131296311;
			public const int dashboard_manager = 2131296281;
			public const int remote_connection = 2131296304;
		}
		public partial class Menu {
			public const int ecuconnectactivity = 2131361801;
			public const int clear_menu = 2131361803;
		}
	}
}
