/*
 * Shows a screen listing the items of a FeatureDescriptor whose flags match the current result
 * state, each with a float value from the current session, and sends edited values back to that
 * session. Init subscribes to the session's events, applies the filter, copies the current values
 * and selects the matching items. ViewDidLoad then builds the adapter over those items and that
 * value dictionary, so Init must run before ViewDidLoad. Session events refresh the values and
 * switch between the list and the empty label, and DeInit and ViewWillDetachFromActivity undo the
 * subscriptions.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using Android.Views;

using Android.Widget;

using EvbeFen.Android.Viewtiful;



/// <summary>

/// The <see cref="ItemListFragment"/> class.

/// </summary>

internal class ItemListFragment : HudViewControllerBase

{

  private FlaggedItem[] tables;

  /// <summary>
  /// Values keyed by item ordinal. It is the same instance handed to the adapter in ViewDidLoad,
  /// and it is later refilled in place.
  /// </summary>
  private Dictionary<int, float> _tablePageValues;



  private ValueAdapter adapter;



  private ListView tablesView;



  private TextView noDataView;



  private SensorValues sensorValues;



  private FeatureDescriptor data;



  /// <summary>

  /// Gets the layout id.

  /// </summary>

  /// <value>

  /// The layout id.

  /// </value>

  protected override int LayoutId => Resource.Layout.item_list_fragment_screen;



  /// <summary>

  /// Gets the toolbar id.

  /// </summary>

  /// <value>

  /// The toolbar id.

  /// </value>

  protected override int ToolbarId => Resource.Id.screen_toolbar;



  /// <summary>

  /// Gets or sets the tables view.

  /// </summary>

  /// <value>

  /// The tables view.

  /// </value>

  [Bind(Resource.Id.item_list)]

  private ListView TablesListView
  {

    get { return this.tablesView; }

    set { this.tablesView = value; }

  }



  /// <summary>

  /// Gets or sets the no data view.

  /// </summary>

  /// <value>

  /// The no data view.

  /// </value>

  [Bind(Resource.Id.empty_label)]

  private TextView NoDataView
  {

    get { return this.noDataView; }

    set { this.noDataView = value; }

  }



  private SensorValues SensorValues
  {

    get { return this.sensorValues; }

    set { this.sensorValues = value; }

  }



  public FeatureDescriptor Data
  {

    get { return this.data; }

    set { this.data = value; }

  }



  public override void Init()

  {

    base.Init();



    // Data must be assigned before Init; a null Data throws here.
    Title = this.Data.Name;



    // A null session passes the cast and skips the block below, leaving tables null so ViewDidLoad
    // shows the empty label.
    this.SensorValues = (SensorValues)SettingsManager.Instance.CurrentSession;



    this.SetKeepScreenOn(true);



    if (this.SensorValues != null)

    {

      this.SensorValues.ValuesChanged2 += this.SensorValuesOnValuesChanged;

      this.SensorValues.StateChanged += this.SensorValuesOnStateChanged;

      this.SensorValues.MessageReceived += this.SensorValuesOnMessageReceived;



      var position = SettingsManager.Instance.ResultState.Flags;



      // Any exception here leaves tables unassigned, since its assignment is the last step, and
      // detaches only the values handler.
      try

      {

        this.SensorValues.SetFilter(this.Data, position);



        this._tablePageValues = new Dictionary<int, float>(this.SensorValues.GetValues());



        tables = FilterTable(this.Data, position);

      }

      catch (Exception)

      {

        this.SensorValues.ValuesChanged2 -= this.SensorValuesOnValuesChanged;

      }

    }



  }



  public override void DeInit()

  {

    if (this.SensorValues != null)

    {

      this.SensorValues.StateChanged -= this.SensorValuesOnStateChanged;

      this.SensorValues.ValuesChanged2 -= this.SensorValuesOnValuesChanged;

      this.SensorValues.MessageReceived -= this.SensorValuesOnMessageReceived;

    }



    this.SetKeepScreenOn(false);



    base.DeInit();

  }



  public override void ViewDidLoad()

  {

    base.ViewDidLoad();



    InsetsExtensions.SetInsetsPadding(this.TablesListView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);



    // Tables is null only when there is no session or setup failed. A filter that matches nothing
    // still yields an empty, non-null array, so the list is shown rather than the label.
    if (this.tables != null)

    {

      adapter = new ValueAdapter(Activity, tables, _tablePageValues);

      this.adapter.ValueChanged += this.TablesAdapterOnValueChanged;



      this.TablesListView.Adapter = this.adapter;



      this.ShowData();

    }

    else

    {

      this.ShowNoData();

    }

  }



  public override void ViewWillDetachFromActivity()

  {

    if (this.adapter != null)

    {

      // The list drops the adapter before the fragment releases its reference.
      this.TablesListView.Adapter = null;

      this.adapter.ValueChanged -= this.TablesAdapterOnValueChanged;



      this.adapter = null;

    }



    base.ViewWillDetachFromActivity();

  }



  private void SensorValuesOnMessageReceived(object sender, string message)

  {

    this.ShowError(message);

  }



  private void SensorValuesOnStateChanged(object sender, bool state)

  {

    // True reveals the list, false the no-data label.
    if (state)

    {

      this.ShowData();



      return;

    }



    this.ShowNoData();

  }



  private void SensorValuesOnValuesChanged(object sender, IReadOnlyDictionary<int, float> tableValues)

  {

    // The dictionary is refilled rather than replaced so that the adapter's instance receives the
    // new values. Keys from the source dictionary are unique, so Add cannot hit a duplicate.
    this._tablePageValues.Clear();



    foreach (var value in tableValues)

    {

      var (index, tableValue) = value;

      this._tablePageValues.Add(index, tableValue);

    }



    // Skipped while adapter is null; it is nulled in ViewWillDetachFromActivity while this
    // handler stays subscribed until DeInit.
    this.adapter?.NotifyDataSetChanged();

  }



  private void TablesAdapterOnValueChanged(object sender, FlaggedItem item)

  {

    // The cast throws if the adapter reports an item that is not an OrdinalItem. For example, an
    // item with Ordinal 3 and values {3: 1.5} sends SetValue(3, 1.5). An ordinal missing from the
    // dictionary throws KeyNotFoundException.
    var table = (OrdinalItem)item;

    var value = this._tablePageValues[table.Ordinal];

    this.SensorValues.SetValue(table.Ordinal, value);

  }



  private static FlaggedItem[] FilterTable(FeatureDescriptor descriptor, uint position)

  {

    // Keeps only the items whose MatchesFlags returns true for the result-state flags.
    return descriptor.Items.Where(property => property.MatchesFlags(position)).ToArray();

  }



  /// <summary>

  /// Shows the "no data" text and hides the list.

  /// </summary>

  private void ShowNoData()

  {

    // The label text comes from the localized string table.
    this.NoDataView.Text = StringTable.GetString(102700);



    this.TablesListView.Visibility = ViewStates.Invisible;

    this.NoDataView.Visibility = ViewStates.Visible;

  }



  /// <summary>

  /// Shows the list and hides the "no data" text.

  /// </summary>

  private void ShowData()

  {

    this.NoDataView.Text = "";



    this.NoDataView.Visibility = ViewStates.Invisible;

    this.TablesListView.Visibility = ViewStates.Visible;

  }

}
