// Names for the resource ids that generation B's log-in and dealer details screens use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int LoginButton = 2131165306;
			public const int LoginEmail = 2131165274;
			public const int LoginForgotPassword = 2131165283;
			public const int LoginPassword = 2131165352;
			public const int LoginTitle = 2131165416;
			public const int LoginToolbarNoActionBar = 2131165345;
		}
		public partial class Layout {
			public const int dealer_details = 2131296291;
			public const int login = 2131296299;
		}
	}
}
