/*
 * Shows the result lines for one indicator severity, passed in the launching intent, and keeps
 * them current while the activity is alive. OnCreate reads the title and severity from intent
 * extras, takes the device from LoggingPreferencesManager as a MalfunctionIndicatorMonitor, fills
 * results and isActive, and subscribes to three monitor events that OnDestroy detaches again.
 * Every change to results or isActive ends in UpdateDisplay, which chooses between the list and a
 * status message. The options menu offers clearing only when a monitor exists and the indicator is
 * not status-only.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using System;
using System.Linq;

[Activity(Label = "")]
class ItemDetailActivity : PresenterActivity
{
	QuickListItem[] items;
	private ListView main_listview;
	private TextView status_text;

	MalfunctionIndicatorMonitor connection;
	private MalfunctionIndicatorMonitor Connection
	{
		get
		{
			return connection;
		}
		set
		{
			connection = value;
		}
	}

	Severity indicator;
	private Severity Indicator
	{
		get
		{
			return indicator;
		}
		set
		{
			indicator = value;
		}
	}

	string[] results;
	bool isActive;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		// A redirected launch never sets the layout or looks up any views, so the method must
		// return before touching them.
		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.list_activity);

		SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));

		Title = Intent.GetStringExtra(ResourceText.GetString(867592));

		// The extra is written by MalfunctionIndicatorsActivity as an int taken from a byte, so
		// casting back through byte restores the Severity. A missing extra gives 0.
		Indicator = (Severity)(byte)Intent.GetIntExtra(ResourceText.GetString(867614), 0);

		main_listview = FindViewById<ListView>(Resource.Id.ListItems);

		status_text = FindViewById<Android.Widget.TextView>(Resource.Id.ContentMessage);

		// A null device passes through the cast. Any other device type throws here.
		Connection = (MalfunctionIndicatorMonitor)LoggingPreferencesManager.Instance.Device;
		if (Connection != null)
		{
			results = MalfunctionIndicatorMonitor.GetResultLines(Connection.GetIndicator(Indicator));

			isActive = Connection.IsActive2;
			UpdateDisplay();

			Connection.IndicatorsUpdated += HandleIndicatorsUpdated;
			Connection.ErrorRaised += HandleStatusChanged;
			Connection.ActiveChanged += HandleConnectedUpdated;
		}
		else
		{
			// Without a monitor, the empty results and a false isActive make UpdateDisplay show
			// the red message, and no events are attached.
			results = new string[] { };
			isActive = false;
			UpdateDisplay();
		}
	}

	protected override void OnDestroy()
	{
		// Detaches exactly the handlers attached in OnCreate. After a redirected launch Connection
		// is null, so this is skipped.
		if (Connection != null)
		{
			Connection.IndicatorsUpdated -= HandleIndicatorsUpdated;
			Connection.ErrorRaised -= HandleStatusChanged;
			Connection.ActiveChanged -= HandleConnectedUpdated;
		}

		base.OnDestroy();
	}

	public override bool OnCreateOptionsMenu(IMenu menu)
	{
		// The clear item is added only when both conditions hold, so a status-only indicator or a
		// missing monitor gives no clear menu.
		if (!MalfunctionIndicatorMonitor.IsStatusOnly(Indicator) && Connection != null)
		{
			MenuInflater.Inflate(Resource.Menu.clear_menu, menu);
		}
		return base.OnCreateOptionsMenu(menu);
	}

	public override bool OnOptionsItemSelected(IMenuItem item)
	{
		if (item.ItemId == Resource.Id.MenuClear)
		{
			Button_ClearFaultsClicked();
			return true;
		}
		else
		{
			return base.OnOptionsItemSelected(item);
		}
	}

	/// <summary>
	/// Handles three cases. Active with lines shows the list: for example, three result lines give
	/// three rows and hide the status text. Active with no lines shows a light-gray message.
	/// Inactive shows a red message whatever results holds.
	/// </summary>
	void UpdateDisplay()
	{
		if (isActive)
		{
			if (results.Length > 0)
			{
				items = results.Select(d => new QuickListText(d, null)).ToArray();
				main_listview.Adapter = new QuickListAdapter(this, items);

				status_text.Visibility = ViewStates.Gone;
				main_listview.Visibility = ViewStates.Visible;
			}
			else
			{
				status_text.Text = ResourceText.GetString(860898);
				status_text.SetTextColor(Color.LightGray);
				main_listview.Visibility = ViewStates.Gone;
				status_text.Visibility = ViewStates.Visible;
			}
		}
		else
		{
			status_text.Text = ResourceText.GetString(860926);
			status_text.SetTextColor(Color.Red);
			main_listview.Visibility = ViewStates.Gone;
			status_text.Visibility = ViewStates.Visible;
		}
	}

	void Button_ClearFaultsClicked()
	{
		Connection.ClearIndicator(Indicator);
	}

	void HandleIndicatorsUpdated(object sender, TaggedAddress[] updated)
	{
		// Single requires exactly one entry in the update whose Source equals this activity's
		// severity. Zero or several matches throw.
		TaggedAddress match = updated.Single(mil => mil.Source == Indicator);

		results = MalfunctionIndicatorMonitor.GetResultLines(match);
		UpdateDisplay();
	}

	void HandleStatusChanged(object sender, string e)
	{
		ShowErrorMessage(e);
	}

	void HandleConnectedUpdated(object sender, bool e)
	{
		// Only the flag changes here. The previous results are kept and reused if the monitor
		// becomes active again.
		isActive = e;
		UpdateDisplay();
	}
}
