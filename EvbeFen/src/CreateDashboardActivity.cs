/*
 * Lets the user name a new dashboard and choose portrait or landscape. It then builds the
 * dashboard from the screen size and the current logging profile, and returns it to the calling
 * activity as a result. The selected orientation is the shared state: the two orientation clicks
 * set it, UpdateOrientationButtons tints the buttons to show it, and it is saved and restored
 * across recreation. OK is enabled only while the name is non-empty. Pressing it sizes the
 * dashboard with GetDashboardSize, calls DashboardFileStore.CreateDashboard, puts the returned
 * string in the result intent and finishes.
 */
using System;
using System.IO;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Widget;
using EvbeFen.XmlFiles;

[Android.App.Activity(Label = "Create new dashboard")]
internal class CreateDashboardActivity : PresenterActivity
{
	XmlDashboardOrientation selectedOrientation;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		// When the base class has redirected the launch, no layout is set, so the view lookups
		// below must not run.
		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.create_dashboard);
		SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));

		// The key must match the one written in OnSaveInstanceState. On a first launch the field
		// keeps the enum's default value.
		if (savedInstanceState != null)
		{
			int tmp = savedInstanceState.GetInt("dashboard.orientation");
			this.selectedOrientation = (XmlDashboardOrientation)tmp;
		}

		// On API level 21 and below, both orientation buttons get a plain light grey background
		// before any tint is applied.
		if ((int)Android.OS.Build.VERSION.SdkInt <= 21)
		{
			FindViewById<ImageButton>(Resource.Id.CreateDashboardPortrait).Background = new ColorDrawable(Color.LightGray);
			FindViewById<ImageButton>(Resource.Id.CreateDashboardLandscape).Background = new ColorDrawable(Color.LightGray);
		}

		// These run before the handlers are attached, so the buttons reflect a restored
		// orientation and the initial name from the start.
		UpdateOrientationButtons();
		UpdateOkButton();

		FindViewById<ImageButton>(Resource.Id.CreateDashboardLandscape).Click += this.OnLandscapeClicked;
		FindViewById<ImageButton>(Resource.Id.CreateDashboardPortrait).Click += this.OnPortraitClicked;
		FindViewById<Button>(Resource.Id.CreateDashboardOk).Click += this.OnOkClicked;
		FindViewById<TextView>(Resource.Id.CreateDashboardName).TextChanged += this.OnNameTextChanged;
	}

	protected override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState(outState);
		outState.PutInt("dashboard.orientation", (int)this.selectedOrientation);
	}

	private void OnNameTextChanged(object sender, TextChangedEventArgs e)
	{
		this.UpdateOkButton();
	}

	void OnPortraitClicked(object sender, EventArgs e)
	{
		selectedOrientation = XmlDashboardOrientation.Portrait;
		UpdateOrientationButtons();
	}

	void OnLandscapeClicked(object sender, EventArgs e)
	{
		selectedOrientation = XmlDashboardOrientation.Landscape;
		UpdateOrientationButtons();
	}

	void UpdateOrientationButtons()
	{
		ImageButton portrait = FindViewById<ImageButton>(Resource.Id.CreateDashboardPortrait);
		ImageButton landscape = FindViewById<ImageButton>(Resource.Id.CreateDashboardLandscape);
		Color selectedColour;
		Color otherColour;

		selectedColour = ResultColors.SuccessColor;
		otherColour = Android.Graphics.Color.LightGray;

		// An orientation that is neither Portrait nor Landscape leaves both tints unchanged.
		if (this.selectedOrientation == XmlDashboardOrientation.Portrait)
		{
			portrait.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selectedColour);
			landscape.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(otherColour);
		}
		else if (this.selectedOrientation == XmlDashboardOrientation.Landscape)
		{
			portrait.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(otherColour);
			landscape.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selectedColour);
		}
	}

	void UpdateOkButton()
	{
		TextView name_entry = FindViewById<TextView>(Resource.Id.CreateDashboardName);
		// Only the length is checked, so a name made only of spaces still enables OK.
		FindViewById<Button>(Resource.Id.CreateDashboardOk).Enabled = name_entry.Text.Length > 0;
	}

	private void OnOkClicked(object sender, EventArgs e)
	{
		Rect size = this.GetDashboardSize(selectedOrientation);
		DisplayMetrics metrics = Resources.DisplayMetrics;

		// Converts pixels to scaled units and truncates. For example, 1080x2340 px at a
		// ScaledDensity of 2.75 gives 392x850.
		int widthOut = (int)(size.Width() / metrics.ScaledDensity);
		int heightOut = (int)(size.Height() / metrics.ScaledDensity);

		int scaleOut = 30;
		String name;

		name = FindViewById<TextView>(Resource.Id.CreateDashboardName).Text;
		var orientation = this.selectedOrientation;
		string profileName;
		EcuDefinition ecm;
		EvbeFen.Logging.LogParam[] logParams;

		profileName = LoggingPreferencesManager.Instance.Catalog.ProfileName;
		ecm = LoggingPreferencesManager.Instance.Catalog.Ecm;

		// With no ECU in the catalog, the dashboard is created with an empty parameter list.
		if (ecm != null)
		{
			logParams = LoggingPreferencesManager.Instance.GetLogParams(ecm);
		}
		else
		{
			logParams = new EvbeFen.Logging.LogParam[0];
		}

		string dashboard = DashboardFileStore.CreateDashboard(widthOut, heightOut, scaleOut, name, orientation, profileName, logParams);

		Intent data = new Intent();
		data.PutExtra(ResourceText.GetString(852467), dashboard);

		SetResult(Android.App.Result.Ok, data);

		Finish();
	}

	/// <summary>
	/// Uses the display's real size and orders its sides by orientation. Landscape puts the longer
	/// side in the width, and any other orientation puts it in the height. For example, a 1080x2340
	/// display in landscape gives 2340x1080. A square display is returned unchanged.
	/// </summary>
	private Rect GetDashboardSize(XmlDashboardOrientation orientation)
	{
		Point displayRealSize = new Point(0, 0);

		WindowManager.DefaultDisplay.GetRealSize(displayRealSize);

		if (orientation == XmlDashboardOrientation.Landscape)
		{
			if (displayRealSize.X >= displayRealSize.Y)
			{
				return new Rect(0, 0, displayRealSize.X, displayRealSize.Y);
			}

			return new Rect(0, 0, displayRealSize.Y, displayRealSize.X);
		}

		if (displayRealSize.Y >= displayRealSize.X)
		{
			return new Rect(0, 0, displayRealSize.X, displayRealSize.Y);
		}

		return new Rect(0, 0, displayRealSize.Y, displayRealSize.X);
	}
}
