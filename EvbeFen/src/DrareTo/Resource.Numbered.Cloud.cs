// Names for the resource ids that generation B's log-in and dealer details screens and generation A's store map and custom
// inputs screen (DealerListScreen) use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int LoginButton = 2131165306;
			public const int LoginEmail = 2131165274;
			public const int LoginForgotPassword = 2131165283;
			public const int LoginPassword = 2131165352;
			public const int LoginTitle = 2131165416;
			public const int LoginToolbarNoActionBar = 2131165345;
			public const int store_map_filter = 2131230828;
			public const int store_map_view = 2131230875;
		}
		public partial class Layout {
			public const int dealer_details = 2131296291;
			public const int dealer_list_screen = 2131427372;
			public const int dealer_list_screen_footer = 2131427368;
			public const int login = 2131296299;
			public const int store_map = 2131427385;
		}
		public partial class Menu {
			public const int store_map = 2131558407;
		}
	}
}
