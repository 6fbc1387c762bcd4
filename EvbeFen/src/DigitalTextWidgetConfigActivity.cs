using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using DrareTo;
using DrareTo.Droid;


/// <summary>
/// Configure the widget.
/// </summary>
[Activity(Label = "Configure widget")]
class DigitalTextWidgetConfigActivity : InputDialogActivity
{
    private QuickListItem[] mListItems;
    private ListView mListView;
    private DashboardTextWidgetView mWidgetView;

    private LogMessage[] mParams;
    private LogParam mParam;
    private LogParam mConvertedParam;

    private const int REQUEST_SELECT_PARAMETER = 0;
    private const int REQUEST_COLOURS = 1;

    // data that we share with other activities
    public static XmlDashboardColors SharedColors {get; set;}
    public static XmlDashboardTextDigInstrument Widget {get; set;}

    // the list view field (handle to the list view)
    private ListView FieldListView
    {
        get { return mListView; }
        set { mListView = value; }
    }

    /// <inheritdoc />
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.configure_digital_text);

        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));

        // find the views
        FieldListView = FindViewById<ListView>(Resource.Id.cfgdigtxt_param_listview);

        // add the widget preview into a view group
        mWidgetView = new DashboardTextWidgetView(this) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) };
        FrameLayout layout = FindViewById<FrameLayout>(Resource.Id.cfgdigtxt_preview_layout);
        layout.AddView(mWidgetView);

        mParams = LoggingPreferencesManager.Instance.GetLogParamSelections();

        mParam = DashboardParamHelpers.FindLogParam(mParams, Widget.ParamRef);
        mConvertedParam = DashboardParamHelpers.ConvertLogParam(mParam, LoggingPreferencesManager.Instance.Settings.Units);

        UpdateListView();
        UpdatePreview();

        FieldListView.ItemClick += OnListViewItemClick;
    }


    /// <inheritdoc />
    protected override void OnDestroy()
    {
        if (IsFinishing)
        {
            // clean up static variables
            SharedColors = null;
            Widget = null;
        }
        base.OnDestroy();
    }


    /// <inheritdoc />
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        switch (requestCode)
        {
            case REQUEST_SELECT_PARAMETER:
                if (resultCode == Result.Ok)
                {
                    // the user selected a new parameter, so update it
                    Widget.ParamRef = ParameterSelectActivity.ParseParamRef(data);
                    mParam = DashboardParamHelpers.FindLogParam(mParams, Widget.ParamRef);
                    mConvertedParam = DashboardParamHelpers.ConvertLogParam(mParam, LoggingPreferencesManager.Instance.Settings.Units);

                    UpdateUI();
                }
                break;

            case REQUEST_COLOURS:
                if (resultCode == Result.Ok)
                {
                    // the user accepted the colours, so refresh the preview
                    UpdatePreview();
                }
                break;
        }
    }


    // update the list view
    private void UpdateListView()
    {
        // get the params
        string paramName = Widget.ParamRef?.Name ?? GetString(Resource.String.Undefined); 
        string name = Widget.Title ?? GetString(Resource.String.Undefined);

        // add the params to the list

        List<QuickListItem> paramList = new List<QuickListItem>();

        paramList.Add(new QuickListSpacer());

        paramList.Add(new QuickListNameValue(GetString(Resource.String.Name), paramName, "Select_parameter..."));

        paramList.Add(new QuickListHeader(GetString(Resource.String.Text)));
        paramList.Add(new QuickListNameValue(GetString(Resource.String.Name), name, GetString(Resource.String.Name)));
        paramList.Add(new QuickListText(GetString(Resource.String.SelectParameter), GetString(Resource.String.Select_parameter_ellipsis)));

        mListItems = paramList.ToArray();

        FieldListView.Adapter = new QuickListAdapter(this, mListItems);
    }


    // handle list view item clicks
    private void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        string eventName = (string)mListItems[e.Position].Tag;

        switch (eventName)
        {
            case "Select_parameter...":
                {
                    // user selected select parameter, so start the select param activity
                    Intent intent = new Intent(this, typeof(ParameterSelectActivity));
                    intent.PutExtra("SendResult", 2);

                    // only put the param if it exists (it might be null if the user hasn't selected yet)
                    if (mParam != null)
                    {
                        var paramRef = new XmlLogParamRef(mParam);
                        ParameterSelectActivity.PutParamRefExtras(intent, paramRef);
                    }
                    StartActivityOnce(intent, REQUEST_SELECT_PARAMETER);
                }
                break;

            case "Name":
                {
                    // user selected name, so show the text input dialog
                    ShowTextInputDialog(GetString(Resource.String.EnterName), Widget.Title, value =>
                    {
                        Widget.Title = value;
                        UpdateUI();
                    });
                }
                break;

            case "Widget_style...":
                {
                    // share the colours with the colour list activity
                    DigitalTextColourListActivity.DashboardColors = SharedColors;
                    DigitalTextColourListActivity.DashboardTextColors = Widget.Colors;

                    StartActivityOnce(typeof(DigitalTextColourListActivity), REQUEST_COLOURS);
                }
                break;
        }
    }


    // update the user interface
    private void UpdateUI()
    {
        UpdatePreview();
        UpdateListView();
    }


    // update the widget preview
    private void UpdatePreview()
    {
        mWidgetView.Colors = DashboardParamHelpers.MergeTextDigColors(SharedColors, Widget.Colors);
        mWidgetView.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(Widget, mConvertedParam);
        AxisRange range = DashboardParamHelpers.GetDisplayRange(mConvertedParam);
        mWidgetView.ValueLabel.Text = mConvertedParam != null ? mConvertedParam.GetDisplayString(range.Step) : GetString(Resource.String.NA);
    }
}
