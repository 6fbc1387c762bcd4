/*
 * Landing screen that takes its title from the string table when initialized, applies inset
 * padding to its intro view once the view loads, and leaves for the connect screen when continue
 * is tapped.
 */
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

class LandingViewController : HudViewControllerBase
{
	[Bind(Resource.Id.content_view)]
	View introImage { get; set; }
	[Bind(Resource.Id.continue_button)]
	Button continueButton { get; set; }
	protected override int LayoutId => Resource.Layout.landing_view_controller_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	public override void Init()
	{
		base.Init();

		Title = StringTable.GetString(100959);
	}

	public override void ViewDidLoad() {
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(introImage, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
		// Each tap builds a new ConnectScreen, which takes this controller's place at the top of
		// the navigation stack.
		continueButton.Click += delegate { NavigationController.ReplaceTopViewController(new ConnectScreen(), true); ; };
	}
}
