using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

class LandingViewController : HudViewControllerBase
{
	[Bind(2131230794)]
	View introImage { get; set; }
	[Bind(2131230795)]
	Button continueButton { get; set; }
	protected override int LayoutId => 2131427480;
	protected override int ToolbarId => 2131230982;

	public override void Init()
	{
		base.Init();

		Title = StringTable.GetString(100959);
	}

	public override void ViewDidLoad() {
		base.ViewDidLoad();

		// Pads the intro image by the system bar insets so the picture fits around the status and
		// navigation bars.
		InsetsExtensions.SetInsetsPadding(introImage, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
		// Replaces this screen with the connection screen instead of stacking on top of it.
		continueButton.Click += delegate { NavigationController.ReplaceTopViewController(new ConnectScreen(), true); ; };
	}
}
