// Names for the resource ids that generation B's start, its feature hub and the screens it opens use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int ButtonCancel = 2131165220;
			public const int ButtonContinue = 2131165253;
			public const int ButtonManual = 2131165316;
			public const int ButtonReset = 2131165194;
			public const int ButtonRetry = 2131165425;
			public const int ButtonStart = 2131165372;
			public const int FragmentContainer = 2131165284;
			public const int LabelClutchCount = 2131165244;
			public const int LabelDetailsText = 2131165275;
			public const int LabelDetailsTitle = 2131165278;
			public const int LabelMessage = 2131165399;
			public const int LabelSoCloseCount = 2131165245;
			public const int LabelSuccessCount = 2131165420;
			public const int LabelTotalCount = 2131165423;
			public const int LayoutDetails = 2131165277;
			public const int LayoutMessage = 2131165304;
		}
		public partial class Layout {
			public const int mainactivity = 2131296265;
			public const int mainactivity2 = 2131296319;
			public const int passcode = 2131296336;
			public const int passcode_first_page = 2131296339;
			public const int passcode_second_page = 2131296338;
		}
	}
}
