/*
 * Shows a menu of instrument types grouped under headers and, when one is tapped, creates a new
 * instrument of that type and opens its settings page. LoadData fills mItems and builds the list
 * adapter from that same array, so a tapped position indexes straight into mItems. ItemClicked
 * compares the item's Tag against string table entries to choose which instrument and page to
 * pair. OpenController stores the new instrument in a static field and subscribes to the page's
 * ActionSelected, which is passed on as Dismissed carrying that instrument.
 */
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using System;

internal class MainMenuController : HudViewControllerBase
{
	/// <summary>
	/// Same array the adapter was built from, header rows included, so adapter positions and array
	/// indices line up.
	/// </summary>
	private QuickListItem[] mItems;
	private ListView mList;

	/// <summary>
	/// Static, so it is shared by every instance and holds only the most recently opened
	/// instrument. OnActionSelected reports whichever widget was stored last.
	/// </summary>
	private static PositionedWidget sWidget;

	protected override int LayoutId => Resource.Layout.list_screen;

	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.item_list)]
	private ListView list { get => mList; set => mList = value; }

	public DashboardColors Session { get; set; }

	/// <summary>
	/// Raised with the stored instrument when an opened settings page signals ActionSelected.
	/// Skipped if there are no subscribers.
	/// </summary>
	public event EventHandler<PositionedWidget> Dismissed;

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(101775);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(list, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		// Runs before the click handler is attached, because ItemClicked reads mItems, which this
		// call fills.
		LoadData();

		list.ItemClick += ItemClicked;
	}

	private void LoadData()
	{
		int iconColor = 16842806;

		var items = new System.Collections.Generic.List<QuickListItem>();

		items.Add(new QuickListHeader(StringTable.GetString(127344)));
		items.Add(new QuickListImageTextLarge(2131165359, iconColor, StringTable.GetString(101508), (object)StringTable.GetString(101581)));
		items.Add(new QuickListImageTextLarge(Resource.Id.CanSnifferResponseId, iconColor, StringTable.GetString(127737), (object)StringTable.GetString(127306)));
		items.Add(new QuickListImageTextLarge(Resource.Id.LoadingLayout, iconColor, StringTable.GetString(101453), (object)StringTable.GetString(101440)));
		items.Add(new QuickListImageTextLarge(Resource.Id.CreateDashboardPortrait, iconColor, StringTable.GetString(127026), (object)StringTable.GetString(127020)));
		items.Add(new QuickListImageTextLarge(Resource.Id.remote_port, iconColor, StringTable.GetString(127368), (object)StringTable.GetString(127039)));

		items.Add(new QuickListHeader(StringTable.GetString(127328)));
		items.Add(new QuickListImageTextLarge(2131165358, iconColor, StringTable.GetString(101508), (object)StringTable.GetString(127071)));
		items.Add(new QuickListImageTextLarge(2131165356, iconColor, StringTable.GetString(127359), (object)StringTable.GetString(127355)));

		items.Add(new QuickListHeader(StringTable.GetString(127375)));
		items.Add(new QuickListImageTextLarge(Resource.Id.BackgroundImageView, iconColor, StringTable.GetString(127806), (object)StringTable.GetString(127784)));
		items.Add(new QuickListImageTextLarge(Resource.Id.LoginPassword, iconColor, StringTable.GetString(127647), (object)StringTable.GetString(127693)));

		// Headers take positions too. The first header sits at position 0 and the first image row
		// at position 1, which is why ItemClicked can use e.Position directly.
		mItems = items.ToArray();

		list.Adapter = new QuickListAdapter(Activity, mItems);
	}

	private void ItemClicked(object sender, AdapterView.ItemClickEventArgs e)
	{
		// If the tag matches none of the entries below, the tap does nothing.
		string tag = (string)mItems[e.Position].Tag;

		if (tag == StringTable.GetString(127049))
		{
			// Each branch pairs a freshly created instrument with a matching settings page and
			// passes the shared Session as that page's scheme.
			var widget = new TextInstrument();
			var page = new ParameterSettingsController { Scheme = Session, Parameter = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(127135))
		{
			var widget = new DashboardBarInstrument();
			var page = new BarWidgetSettingsController { Scheme = Session, Model = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(127163))
		{
			var widget = new VerticalBarInstrument();
			var page = new BarWidgetSettingsController { Scheme = Session, Model = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(128830))
		{
			var widget = new GaugeInstrument();
			var page = new GaugeSettingsController { Scheme = Session, Gauge = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(128906))
		{
			var widget = new DashboardChartInstrument();
			var page = new ChartSettingsViewController { Scheme = Session, Settings = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(128973))
		{
			var widget = new TextDigInstrument();
			var page = new ParameterDetailViewController { Scheme = Session, Model = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(128547))
		{
			var widget = new LedInstrument();
			var page = new DigitalParamController { Scheme = Session, Model = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(128595))
		{
			var widget = new StartStopButtonWidget();
			var page = new StartStopButtonSettingsPage { Scheme = Session, Colors = widget };
			OpenController(page, widget);
		}
		else if (tag == StringTable.GetString(128579))
		{
			var widget = new DashboardAddMarkButtonWidget();
			var page = new ColorSettingsPage { Scheme = Session, Theme3 = widget };
			OpenController(page, widget);
		}
	}

	/// <summary>
	/// The widget is stored before the page is pushed so that OnActionSelected can report it later.
	/// The push is animated.
	/// </summary>
	private void OpenController(SettingsPageBase page, PositionedWidget widget)
	{
		sWidget = widget;
		page.ShowOptionsMenu = true;
		// A new subscription is added for each opened page, and this class never removes it.
		page.ActionSelected += OnActionSelected;
		NavigationController.PushViewController(page, true);
	}

	private void OnActionSelected(object sender, EventArgs e)
	{
		// Copying the delegate to a local keeps the null check and the call on the same handler
		// list, even if subscribers change in between.
		var evtHandler = Dismissed;
		if (evtHandler == null)
		{
			return;
		}
		evtHandler(this, sWidget);
	}
}
