/*
 * Offers two support actions, contacting the saved tuner and opening a fixed link. Both go through
 * openUri, which starts an activity for the URI and shows a message instead when no app can handle
 * it.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

class SupportController : HudViewControllerBase
{
	protected override int LayoutId => Resource.Layout.support_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;
	[Bind (Resource.Id.content_view)] View _listFrame { get; set; }
	[Bind (Resource.Id.support_tuner_button)] Button _tunerButton { get; set; }
	[Bind (Resource.Id.support_link_button)] Button _linkButton { get; set; }

	public override void ViewDidLoad ()
	{
		base.ViewDidLoad ();
		Title = "Tuner Map";
		InsetsExtensions.SetInsetsPadding (_listFrame, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		// Without a saved tuner name, the button keeps its layout text.
		if (SettingsManager.Instance.Settings.Tuner.Name != null)
			_tunerButton.Text = StringTable.GetString (118553) + SettingsManager.Instance.Settings.Tuner.Name;

		_tunerButton.Click += _tunerButton_Click;
		_linkButton.Click += _linkButton_Click;
	}

	void _tunerButton_Click (object sender, EventArgs e)
	{
		// With no tuner email saved, an alert is shown instead of launching anything.
		if (SettingsManager.Instance.Settings.Tuner.Email != null)
			openUri (SettingsManager.Instance.Settings.Tuner.EmailUrl);
		else
			showNoTunerEmail ();
	}

	void _linkButton_Click (object sender, EventArgs e)
	{
		openUri (StringTable.GetString (118544));
	}

	void openUri (string uri)
	{
		var intent = new Intent (StringTable.GetString (118610), Android.Net.Uri.Parse (uri));
		try
		{
			StartActivity (intent);
		}
		catch (ActivityNotFoundException)
		{
			// The failure message depends on whether the URI begins with a string-table prefix, so
			// URIs of that kind get their own text.
			if (uri.StartsWith (StringTable.GetString (118764)))
				ShowMessage (StringTable.GetString (118756));
			else
				ShowMessage (StringTable.GetString (118321));
		}
	}

	void showNoTunerEmail ()
	{
		ShowAlert (StringTable.GetString (118336), StringTable.GetString (118382));
	}
}
