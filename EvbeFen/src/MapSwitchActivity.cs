/*
 * Runs a screen of up to four map buttons for the handler held as the logging preferences' Device,
 * with the button captions taken from the active record's labels. OnCreate wires the clicks, shows
 * the handler's current state and subscribes to its StateChanged, ActiveChanged and ErrorRaised
 * events, and OnDestroy removes those subscriptions. Every later state event redraws the rows and
 * the selection, and clicks send the chosen map number back to the handler. With no handler, all
 * rows are hidden and the inactive status shows.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

[Activity(Label = "Map switch")]
internal class MapSwitchActivity : PresenterActivity
{
	private MapSwitchHandler session;
	private MapSwitchHandler Session
	{
		get
		{
			return session;
		}
		set
		{
			session = value;
		}
	}

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		// Returning here skips all setup, so Session stays null and OnDestroy has nothing to
		// unsubscribe.
		if (IsLaunchRedirected)
		{
			return;
		}
		SetContentView(Resource.Layout.activity_map_switch);
		SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
		FindViewById<Button>(Resource.Id.btnMap1).Click += OnMap1Click;
		FindViewById<Button>(Resource.Id.btnMap2).Click += OnMap2Click;
		FindViewById<Button>(Resource.Id.btnMap3).Click += OnMap3Click;
		FindViewById<Button>(Resource.Id.btnMap4).Click += OnMap4Click;
		// Each label index feeds the row with the same number. A short array or an empty entry
		// keeps that row's layout text, so {"A", ""} sets only map 1 to "A".
		string[] labels = LoggingPreferencesManager.Instance.ActiveRecord.Labels;
		if (labels.Length >= 1)
		{
			if (labels[0] != "")
			{
				FindViewById<TextView>(Resource.Id.tvMap1).Text = labels[0];
			}
		}
		if (labels.Length >= 2)
		{
			if (labels[1] != "")
			{
				FindViewById<TextView>(Resource.Id.tvMap2).Text = labels[1];
			}
		}
		if (labels.Length >= 3)
		{
			if (labels[2] != "")
			{
				FindViewById<TextView>(Resource.Id.tvMap3).Text = labels[2];
			}
		}
		if (labels.Length >= 4)
		{
			if (labels[3] != "")
			{
				FindViewById<TextView>(Resource.Id.tvMap4).Text = labels[3];
			}
		}
		// A null Device gives a null Session, but a Device of any other type throws
		// InvalidCastException here.
		Session = (MapSwitchHandler)LoggingPreferencesManager.Instance.Device;
		if (Session != null)
		{
			ClearStatus();
			Dimensions mapState = Session.GetState();
			ShowState(mapState);
			// The handler keeps a reference to this activity through these handlers until
			// OnDestroy removes them.
			Session.StateChanged += OnStateChanged;
			Session.ActiveChanged += OnActiveChanged;
			Session.ErrorRaised += OnErrorRaised;
		}
		else
		{
			FindViewById(Resource.Id.layoutMap1).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.layoutMap2).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.layoutMap3).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.layoutMap4).Visibility = ViewStates.Gone;
			ShowInactiveStatus();
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		// The screen stays on only between OnStart and OnStop, which clears the flag again.
		Window.AddFlags(WindowManagerFlags.KeepScreenOn);
	}

	protected override void OnStop()
	{
		Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
		base.OnStop();
	}

	protected override void OnDestroy()
	{
		if (Session != null)
		{
			Session.StateChanged -= OnStateChanged;
			Session.ActiveChanged -= OnActiveChanged;
			Session.ErrorRaised -= OnErrorRaised;
		}
		base.OnDestroy();
	}

	private void OnStateChanged(object sender, Dimensions state)
	{
		ShowState(state);
	}

	private void OnActiveChanged(object sender, bool active)
	{
		if (active)
		{
			ClearStatus();
		}
		else
		{
			ShowInactiveStatus();
		}
	}

	private void OnErrorRaised(object sender, string message)
	{
		ShowErrorMessage(message);
	}

	private void ShowState(Dimensions state)
	{
		LinearLayout llMapButtons;
		LinearLayout llMapExtra;
		View map1 = FindViewById(Resource.Id.layoutMap1);
		// Height is the number of maps the device offers, so the rows show as a prefix: 2 shows
		// maps 1 and 2 and hides 3 and 4. A value of 0 or less hides all four.
		map1.Visibility = state.Height >= 1 ? ViewStates.Visible : ViewStates.Gone;
		View map2 = FindViewById(Resource.Id.layoutMap2);
		map2.Visibility = state.Height >= 2 ? ViewStates.Visible : ViewStates.Gone;
		View map3 = FindViewById(Resource.Id.layoutMap3);
		map3.Visibility = state.Height >= 3 ? ViewStates.Visible : ViewStates.Gone;
		FindViewById(Resource.Id.layoutMap4).Visibility = state.Height >= 4 ? ViewStates.Visible : ViewStates.Gone;
		// Width is the active map number from 1 to 4. Any other value leaves no button selected.
		UpdateSelection(state.Width);
		// More than two maps right-aligns the button row and shows the extra layout. For example,
		// 3 right-aligns the row and shows the extra layout, while 2 centres the row and hides it.
		// Either layout is changed only when it is found.
		int mapCount = state.Height;
		llMapButtons = FindViewById<LinearLayout>(Resource.Id.mapButtons_layout);
		llMapExtra = FindViewById<LinearLayout>(Resource.Id.mapExtra_layout);
		if (llMapButtons != null)
		{
			llMapButtons.SetGravity(mapCount > 2 ? GravityFlags.Right : GravityFlags.Center);
		}
		if (llMapExtra != null)
		{
			llMapExtra.Visibility = mapCount > 2 ? ViewStates.Visible : ViewStates.Gone;
		}
	}

	private void UpdateSelection(int mode)
	{
		// At most one button ends up selected, because each compares against a different number.
		FindViewById<Button>(Resource.Id.btnMap1).Selected = mode == 1;
		FindViewById<Button>(Resource.Id.btnMap2).Selected = mode == 2;
		FindViewById<Button>(Resource.Id.btnMap3).Selected = mode == 3;
		FindViewById<Button>(Resource.Id.btnMap4).Selected = mode == 4;
	}

	private void ClearStatus()
	{
		FindViewById<TextView>(Resource.Id.tvStatus).Text = "";
	}

	private void ShowInactiveStatus()
	{
		// The status text comes from a string resource looked up by number.
		FindViewById<TextView>(Resource.Id.tvStatus).Text = ResourceText.GetString(852924);
	}

	private void SelectMap(int mode)
	{
		// The selection is marked at once rather than waiting for StateChanged. A later state
		// event overwrites it with the device's own Width.
		Session.SetLevel(mode);
		UpdateSelection(mode);
	}

	private void OnMap1Click(object sender, EventArgs e)
	{
		// Each click handler passes its fixed map number from 1 to 4 to SelectMap.
		SelectMap(1);
	}

	private void OnMap2Click(object sender, EventArgs e)
	{
		SelectMap(2);
	}

	private void OnMap3Click(object sender, EventArgs e)
	{
		SelectMap(3);
	}

	private void OnMap4Click(object sender, EventArgs e)
	{
		SelectMap(4);
	}
}
