/*
 * Leads the user to a SendVehicleInfoScreen by one of two routes: scanning a value with a "tel:"
 * prefix, or submitting text on a code-entry screen. Each route pushes a child screen, handles its
 * result event, and passes the string to openTunerSettings. That method keeps only the controllers
 * below this one in the navigation stack and puts the new screen on top, so this screen and the
 * child are removed.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class OptionsController : HudViewControllerBase
{
	protected override int LayoutId => Resource.Layout.options_controller_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;
	[Bind (Resource.Id.content_view)] View _listFrame { get; set; }
	[Bind (Resource.Id.support_call_button)] Button _call { get; set; }
	[Bind (Resource.Id.support_code_button)] Button _email { get; set; }

	public override void ViewDidLoad ()
	{
		base.ViewDidLoad ();
		Title = "Tuner's Support";
		InsetsExtensions.SetInsetsPadding (_listFrame, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		// The call button is hidden, not just disabled, when the package manager lacks the named
		// system feature.
		var callAvailable = ApplicationContext.PackageManager.HasSystemFeature (StringTable.GetString (118068));
		_call.Visibility = callAvailable ? ViewStates.Visible : ViewStates.Gone;
		_call.Click += _call_Click;
		_email.Click += _email_Click;
	}

	void _call_Click (object sender, EventArgs e)
	{
		_requestedPhoneNumber = false;
		var callVC = new ScannerViewController ();
		callVC.ScanResultReceived += _call_Requested;
		NavigationController.PushViewController (callVC, true);
	}

	bool _requestedPhoneNumber = false;
	void _call_Requested (object sender, string tel)
	{
		// Only the first valid scan result opens a screen; _call_Click clears this flag for each
		// new scan.
		if (_requestedPhoneNumber)
			return;

		if (!tel.StartsWith ("tel:"))
			return;

		var phoneNumber = tel.Substring ("tel:".Length);
		// For example, "tel:" plus 16 characters passes, while 15 or 17 characters are ignored and
		// scanning goes on.
		if (phoneNumber.Length != 16)
			return;

		_requestedPhoneNumber = true;
		openTunerSettings (phoneNumber);
	}

	void _email_Click (object sender, EventArgs e)
	{
		var emailVC = new CodeEntryController ();
		emailVC.Submitted += _email_Requested;
		NavigationController.PushViewController (emailVC, true);
	}

	void _email_Requested (object sender, string email)
	{
		openTunerSettings (email);
	}

	void openTunerSettings (string tel)
	{
		var tunerVC = new SendVehicleInfoScreen () { ProductCode = tel };
		var vcs = NavigationController.ViewControllers.TakeWhile (vc => vc != this);
		NavigationController.SetViewControllers (vcs.Append (tunerVC).ToArray (), true);
	}
}
