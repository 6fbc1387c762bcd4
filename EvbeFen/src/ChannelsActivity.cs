/*
 * Lists the channels of a chart instrument and lets the user edit, delete or add them through
 * ChannelActivity. The static Instrument must be set before this activity starts, and it is
 * cleared when the activity is finally destroyed. The chosen channel goes to ChannelActivity
 * through its static Channel property and is also kept in a field. When the result comes back,
 * that field tells OnActivityResult which channel to remove or append, and the list is then
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;

[Activity(Label = "Channels")]
class ChannelsActivity : PresenterActivity
{
    /// <summary>
    /// Static, so the instrument stays shared across activity instances; callers assign it before
    /// launching the activity.
    /// </summary>
    private static XmlDashboardChartInstrument instrument;

    protected override Type PresenterType
    {
        get { return typeof(ChannelSelector); }
    }

    public static XmlDashboardChartInstrument Instrument
    {
        get { return instrument; }
        set { instrument = value; }
    }

    private class ChannelSelector : ActivityHostBase<ChannelsActivity>
    {
        private ListView ListView { get; set; }
        private TextView Message { get; set; }
        /// <summary>
        /// The channel last handed to ChannelActivity. It must stay set until OnActivityResult
        /// runs, which removes or appends exactly this instance.
        /// </summary>
        private XmlDashboardChartInstrumentChannel channel;
        /// <summary>
        /// The request codes tell OnActivityResult whether the result comes from an edit or an
        /// add.
        /// </summary>
        const int EditRequestCode = 0;
        const int AddRequestCode = 1;
        /// <summary>
        /// Rebuilt by refresh with one item per channel, in the same order as the Channels array.
        /// </summary>
        private QuickListItem[] listItems;

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            ((Android.App.Activity)Activity).SetContentView(Resource.Layout.Main);
            ((Android.App.Activity)Activity).SetActionBar(((Android.App.Activity)Activity).FindViewById<Toolbar>(Resource.Id.toolbar));
            ListView = ((Android.App.Activity)Activity).FindViewById<ListView>(Resource.Id.ListView);
            Message = ((Android.App.Activity)Activity).FindViewById<TextView>(Resource.Id.Message);
            // Needs Instrument to be non-null, because refresh reads its Channels right away.
            refresh();
            ListView.ItemClick += itemClick;
        }

        protected override void OnFinalDestroy()
        {
            base.OnFinalDestroy();
            // Releases the shared instrument once the activity is gone for good, not on a
            // configuration change.
            ChannelsActivity.Instrument = null;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            ((Android.App.Activity)Activity).MenuInflater.Inflate(Resource.Menu.channels_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_add_channel:
                    addChannel();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private void addChannel()
        {
            // The new channel is only appended to Channels after a non-cancelled result, so
            // cancelling leaves the instrument unchanged.
            channel = new XmlDashboardChartInstrumentChannel();
            ChannelActivity.Channel = channel;
            Activity.StartActivityOnce(typeof(ChannelActivity), AddRequestCode);
        }

        private void itemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            int position = e.Position;
            // The click position indexes Channels directly, which works because refresh builds
            // list items in array order.
            channel = ChannelsActivity.Instrument.Channels[position];
            ChannelActivity.Channel = channel;
            Activity.StartActivityOnce(typeof(ChannelActivity), EditRequestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == EditRequestCode)
            {
                // FirstUser from the edit screen means delete; any other result only refreshes the
                // list.
                if (resultCode == Result.FirstUser)
                {
                    // The object casts force a reference comparison, so only this exact instance
                    // is dropped, even if another channel compares equal.
                    ChannelsActivity.Instrument.Channels = ChannelsActivity.Instrument.Channels.Where(c => (object)c != (object)channel).ToArray();
                }
                refresh();
            }
            else if (requestCode == AddRequestCode && resultCode != Result.Canceled)
            {
                // Any result other than Canceled, FirstUser included, appends the new channel.
                ChannelsActivity.Instrument.Channels = ChannelsActivity.Instrument.Channels.Append(channel).ToArray();
                refresh();
            }
        }

        private void refresh()
        {
            List<QuickListItem> items = new List<QuickListItem>();
            XmlDashboardChartInstrumentChannel[] channels = ChannelsActivity.Instrument.Channels;
            foreach (XmlDashboardChartInstrumentChannel channel in channels)
            {
                string text = channel.ParamRef?.Name;
                string title = text;
                // A missing ParamRef or Name yields an empty title rather than null.
                if (title == null)
                {
                    title = "";
                }
                // ThemeColors.HighlightColor is passed as the fallback color for the channel's
                // Color string.
                Android.Graphics.Color color = HexColorConverter.ParseColor(channel.Color, ThemeColors.HighlightColor);
                items.Add(new QuickListColor(title, color, null));
            }
            listItems = items.ToArray();
            ListView.Adapter = new QuickListAdapter((Context)Activity, listItems);
            // With channels present the list is shown; with none, the hint message replaces it.
            if (!(listItems.Length == 0))
            {
                ListView.Visibility = ViewStates.Visible;
                Message.Visibility = ViewStates.Invisible;
                return;
            }
            Message.Text = "Please click the add button to add a channel";
            ListView.Visibility = ViewStates.Invisible;
            Message.Visibility = ViewStates.Visible;
        }
    }
}
