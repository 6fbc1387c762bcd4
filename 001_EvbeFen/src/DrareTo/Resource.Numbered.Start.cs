// Names for the resource ids that generation B's start and its feature hub use by number (the numbers stay as the code has them).
namespace DrareTo {
	public partial class Resource {
		public partial class Id {
			public const int ButtonCancel = 2131165220;
			public const int ButtonManual = 2131165316;
			public const int ButtonRetry = 2131165425;
			public const int LabelDetailsText = 2131165275;
			public const int LabelDetailsTitle = 2131165278;
			public const int LabelMessage = 2131165399;
			public const int LayoutDetails = 2131165277;
			public const int LayoutMessage = 2131165304;
		}
		public partial class Layout {
			public const int mainactivity = 2131296265;
		}
	}
}
