/*
 * Previews a square start/stop dashboard button tinted with the widget's start, stop and disabled
 * colors, using defaults for any that do not parse. Each refresh tick, set to 1500 ms, advances
 * previewState through three states, and UpdateButton rebuilds the tint and sets the activated,
 * enabled and text values for that state. Colors must be assigned before ViewDidLoad, which uses
 * it immediately. Tapping a list row whose tag matches a localized string opens a color list
 * editor on the same palette object.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo;

internal class StartStopButtonSettingsPage : SettingsPageBase
{
	private QuickListItem[] items;

	private int previewState;

	private DashboardButtonWidgetView button;

	private StartStopButtonWidget widget;

	protected override int RefreshIntervalMs => 1500;

	public StartStopButtonWidget Colors
	{
		get => widget;
		set => widget = value;
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		// The button is 90 units square after ToPixels conversion, centered in the container.
		int size = ToPixels(90);
		button = new DashboardButtonWidgetView(Activity)
		{
			LayoutParameters = new FrameLayout.LayoutParams(size, size)
			{
				Gravity = GravityFlags.Center
			}
		};
		ButtonContainer.AddView(button);
		BuildItems();
		UpdateButton();
		ItemList.ItemClick += OnItemClick;
	}

	protected override void OnRefresh()
	{
		CyclePreviewState();
	}

	private void BuildItems()
	{
		items = new QuickListItem[2]
		{
			new QuickListSpacer(),
			new QuickListText(StringTable.GetString(130358), StringTable.GetString(130405))
		};
		ItemList.Adapter = new QuickListAdapter(Activity, items);
	}

	private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// Only a row whose tag equals this localized string opens the editor; any other row is
		// ignored.
		if ((string)items[e.Position].Tag == StringTable.GetString(130531))
		{
			ColorListViewController controller = new ColorListViewController
			{
				Preferences = Scheme,
				Palette = Colors.Colors
			};
			NavigationController.PushViewController(controller, true);
		}
	}

	private void UpdateButton()
	{
		Color startColor = DashboardColors2.ParseColor(Colors.Colors.StartColor, ColorDefaults.StartButton);
		Color stopColor = DashboardColors2.ParseColor(Colors.Colors.StopColor, ColorDefaults.StopButton);
		Color disabledColor = DashboardColors2.ParseColor(Colors.Colors.DisabledColor, ColorDefaults.DisabledButton);
		// ColorStateList uses the first state set that matches, and a negated attribute means that
		// state must be absent. Enabled and not activated gives the start color, enabled and
		// activated gives the stop color, and not enabled gives the disabled color.
		int[][] states = new int[3][]
		{
			new int[2]
			{
				Android.Resource.Attribute.StateEnabled,
				-Android.Resource.Attribute.StateActivated
			},
			new int[2]
			{
				Android.Resource.Attribute.StateEnabled,
				Android.Resource.Attribute.StateActivated
			},
			new int[1]
			{
				-Android.Resource.Attribute.StateEnabled
			}
		};
		int[] colors = new int[3]
		{
			(int)startColor,
			(int)stopColor,
			(int)disabledColor
		};
		button.BackgroundTintList = new Android.Content.Res.ColorStateList(states, colors);
		if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
		{
			button.TextColor = Color.White;
		}
		// State 0 previews start, 1 previews stop with the activated tint, and 2 previews the
		// disabled start button.
		switch (previewState)
		{
		case 0:
			button.Activated = false;
			button.Enabled = true;
			button.Text = StringTable.GetString(130076);
			break;
		case 1:
			button.Activated = true;
			button.Enabled = true;
			button.Text = StringTable.GetString(130070);
			break;
		case 2:
			button.Activated = false;
			button.Enabled = false;
			button.Text = StringTable.GetString(130076);
			break;
		}
	}

	private void CyclePreviewState()
	{
		// This cycles 0, 1, 2, then back to 0, so the preview loops through all three states.
		previewState = (previewState + 1) % 3;
		UpdateButton();
	}
}
