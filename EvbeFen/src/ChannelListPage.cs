/*
 * Lists a dashboard chart instrument's channels by name and color, and lets the user add one or
 * open one for editing. Adding and tapping both push a ParameterListPage on the chosen channel.
 * That page's SaveRequested event rebuilds the list and pops back here. Model must be set before
 * ViewDidLoad, since Populate reads Model.Channels.
 */
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class ChannelListPage : HudViewControllerBase
{
    /// <summary>
    /// Rows are built in the same order as Model.Channels, so a clicked position maps straight back
    /// to a channel.
    /// </summary>
    private QuickListItem[] _items;
    private ChartInstrumentChannel _chosenChannel;

    protected override int LayoutId => Resource.Layout.translationtable;
    protected override int ToolbarId => Resource.Id.toolbar;
    protected override int OptionsMenuId => Resource.Menu.menu_adddelete;

    [Bind(Resource.Id.channel_list)] private ListView ChannelList { get; set; }
    [Bind(Resource.Id.translation_list_empty)] private TextView Empty { get; set; }

    public DashboardChartInstrument Model { get; set; }

    public override void Init()
    {
        base.Init();
        Title = Strings.Channels;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ChannelList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        Populate();
        // Subscribed once here, because Populate only swaps the adapter and can run again after
        // each save without adding handlers.
        ChannelList.ItemClick += ListItemClicked;
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        switch (item.ItemId)
        {
            case Resource.Id.menu_add:
                AddChannel();
                return true;
            default:
                return base.OptionsItemSelected(item);
        }
    }

    void AddChannel()
    {
        // The new channel is added to the model before the editor opens, so it is kept and
        // listed like any existing channel once saved.
        _chosenChannel = new ChartInstrumentChannel();
        Model.Channels = Model.Channels.Append(_chosenChannel).ToArray();

        var controller = new ParameterListPage { Parameter = _chosenChannel };
        controller.SaveRequested += ChannelUpdated;

        NavigationController.PushViewController(controller, animated: true);
    }

    private void Populate()
    {
        var list = Model.Channels.Select(
            x =>
            {
                // A channel with no ParamRef or no name shows Strings.NewChannel, as a freshly
                // added channel does.
                var name = x.ParamRef?.Name;
                if (name == null) name = Strings.NewChannel;
                return new QuickListColor(name, DashboardColors2.ParseColor(x.Color, ColorDefaults.Default), null) as QuickListItem;
            }
        ).ToList();

        _items = list.ToArray();
        ChannelList.Adapter = new QuickListAdapter(Activity, _items);
        // Both branches set both views, because a later Populate can turn an empty list into a
        // filled one or the reverse.
        if (_items.Length != 0)
        {
            ChannelList.Visibility = ViewStates.Visible;
            Empty.Visibility = ViewStates.Gone;
        }
        else
        {
            Empty.Text = Strings.NoTranslations;
            Empty.Visibility = ViewStates.Visible;
            ChannelList.Visibility = ViewStates.Gone;
        }
    }

    void ListItemClicked(object sender, AdapterView.ItemClickEventArgs args)
    {
        // Indexing Model.Channels by position relies on the adapter having been built from the
        // current array.
        _chosenChannel = Model.Channels[args.Position];

        var controller = new ParameterListPage { Parameter = _chosenChannel };
        controller.SaveRequested += ChannelUpdated;
        NavigationController.PushViewController(controller, animated: true);
    }

    private void ChannelUpdated(object sender, EventArgs args)
    {
        // The edited instance is already in the model, so the list is rebuilt to show its new values.
        Populate();

        // Cleared so a later event cannot act on a stale channel.
        _chosenChannel = null;
        // Returns to this page, removing the editor pushed by AddChannel or ListItemClicked.
        NavigationController.PopToViewController(this, animated: true);
    }
}
