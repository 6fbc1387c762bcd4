/*
 * Shows a 90 sp sample button and tints it from the static DashboardColors and AddMarkButtonWidget
 * values, which a caller must set before launch, since CreateButton reads AddMarkButtonWidget
 * without a null check. A one-entry list opens MarkButtonColourListActivity with those same
 * colors. When that activity returns Ok, the tint is rebuilt. A repeating countdown flips the
 * button's Enabled state so both the enabled and the disabled tint are shown.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using System.Collections.Generic;
using EvbeFen.XmlFiles;
using Android.App;
using EvbeFen.Android;
using DrareTo;
using DrareTo.Droid;

[Activity(Label = "Configure widget")]
class MarkButtonWidgetConfigActivity : InputDialogActivity
{
	/// <summary>
	/// Request code that OnActivityResult matches to rebuild the tint.
	/// </summary>
	const int
		ActivityCreateButton = 0;

	/// <summary>
	/// Countdown period in milliseconds; OnCountdownFinished restarts it with this value, so the
	/// toggle repeats.
	/// </summary>
	private const int
		DelayedTryToJoin = 1500;

	QuickListItem[] widgetList;
	ListView list;
	DashboardButtonWidgetView testButton;
	/// <summary>
	/// These fields are static so values set before launch reach the new instance; OnDestroy clears
	/// them only when the activity is finishing.
	/// </summary>
	private static XmlDashboardColors m_DashboardColors;
	private static XmlDashboardAddMarkButtonWidget m_AddMarkWidget;

	public static XmlDashboardColors DashboardColors
	{
		get { return m_DashboardColors; }
		set { m_DashboardColors = value; }
	}

	public static XmlDashboardAddMarkButtonWidget AddMarkButtonWidget
	{
		get { return m_AddMarkWidget; }
		set { m_AddMarkWidget = value; }
	}

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		if (IsLaunchRedirected)
			return;
		this.SetContentView(Resource.Layout.activity_pagelist);
		SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));
		list = FindViewById<ListView>(Resource.Id.pagelist);
		// Example: 90 sp at scaled density 2.0 gives 180.5, truncated to 180 px, used for both
		// width and height.
		var height = SpToPx(90);
		testButton = new DashboardButtonWidgetView(this)
		{
			LayoutParameters = new FrameLayout.LayoutParams(height, height)
			{
				Gravity = GravityFlags.Center
			},
			Text = ResourceText.GetString2(860930)
		};
		if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
		{
			testButton.TextColor = Android.Graphics.Color.White;
		}
		FindViewById<FrameLayout>(Resource.Id.content_frame).AddView(testButton);
		CreateList();
		CreateButton();
		list.ItemClick += OnPageListItemClicked;
		// The countdown chain is started here only when IsFreshStart is true.
		if (IsFreshStart)
		{
			StartCountdown(DelayedTryToJoin);
		}
	}
	protected override void OnDestroy()
	{
		// When the activity is destroyed without finishing, the statics and countdown are left
		// alone for the next instance.
		if (IsFinishing)
		{
			CancelCountdown();
			m_DashboardColors = null;
			m_AddMarkWidget = null;
		}

		base.OnDestroy();
	}

	protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
	{
		switch (requestCode)
		{
			case ActivityCreateButton:
				if (resultCode == Android.App.Result.Ok)
					CreateButton();
				break;
		}
	}

	protected override void OnCountdownFinished()
	{
		DoStuff();
		StartCountdown(DelayedTryToJoin);
	}

	void CreateList()
	{
		var widgets = new List<QuickListItem>();
		widgets.Add(new QuickListSpacer());
		widgets.Add(new QuickListText(ResourceText.GetString2(860413), ResourceText.GetString2(860405)));
		widgetList = widgets.ToArray();
		list.Adapter = new QuickListAdapter(this, widgetList);
	}

	void OnPageListItemClicked(object sender, AdapterView.ItemClickEventArgs e)
	{
		// Assumes every tag is a string; a spacer whose tag is null also fails the comparison
		// below.
		var tag = (string)widgetList[e.Position].Tag;

		if (tag == ResourceText.GetString2(860394))
		{
			MarkButtonColourListActivity.DashboardColors = m_DashboardColors;
			MarkButtonColourListActivity.AddMarkButtonColors = m_AddMarkWidget.Colors;
			StartActivityOnce(typeof(MarkButtonColourListActivity), ActivityCreateButton);
		}
	}

	void CreateButton()
	{
		var enabledColor = HexColorConverter.ShadeColor(m_AddMarkWidget.Colors.EnabledColor, ThemeColors.ShadowColor);
		var disabledColor = HexColorConverter.ShadeColor(m_AddMarkWidget.Colors.DisabledColor, ThemeColors.DividerColor);

		// The second state negates the enabled attribute, meaning not enabled; colors are matched
		// to states by index.
		var states = new[] { new[] { Android.Resource.Attribute.StateEnabled },new[] { -Android.Resource.Attribute.StateEnabled } };
		var colors = new int[] { (int)enabledColor, (int)disabledColor };

		testButton.BackgroundTintList = new Android.Content.Res.ColorStateList(states, colors);
	}

	void DoStuff()
	{
		testButton.Enabled = !testButton.Enabled;
	}

	int SpToPx(int _value)
	{
		var scale = Resources.DisplayMetrics.ScaledDensity;
		// Adding 0.5 before truncation rounds positive values to the nearest pixel.
		return (int)(_value * scale + (float)0.5);
	}
}
