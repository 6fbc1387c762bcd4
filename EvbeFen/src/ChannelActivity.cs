/*
 * Provides a screen for editing one dashboard chart channel's logged parameter and colour, working
 * directly on the static Channel object. The caller sets Channel before starting this activity.
 * RefreshList turns Channel into a two-row list, and a tapped row opens a picker activity. The
 * picker's result is written back into Channel, and the list is rebuilt. Save only reports Ok and
 * closes, because every edit has already been made in place.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;

[Activity(Label = "Channel")]
class ChannelActivity : PresenterActivity
{
    /// <summary>
    /// Request codes that tell the two picker results apart in OnActivityResult.
    /// </summary>
    const int RequestParam = 0;
    const int RequestColor = 1;

    QuickListItem[] items;

    ListView channelList;
    /// <summary>
    /// Shared with the launching code instead of passed through the intent, so it must be set
    /// before this activity starts.
    /// </summary>
    public static XmlDashboardChartInstrumentChannel Channel { get; set; }
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When the launch is redirected, setup is skipped, so channelList stays null.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.channel);
        channelList = FindViewById<ListView>(Resource.Id.lvChannel);
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));
        RefreshList();
        channelList.ItemClick += 
            OnItemClick;
    }
    protected override void OnDestroy()
    {
        // Cleared only on a real finish, so that a recreation such as a rotation keeps the channel
        // being edited.
        if (IsFinishing)
            Channel = null;

        base.OnDestroy();
    }
    public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.save, menu);

        return base.OnCreateOptionsMenu(menu);
    }
    public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
    {
        switch(item.ItemId)
        {
            case Resource.Id.action_save:
                Save();
                break;
        }

        return base.OnOptionsItemSelected(item);
    }

    void Save()
    {
        SetResult(Result.Ok);
        Finish();
    }
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        switch(requestCode)
        {
            case RequestParam:
                // A cancelled picker leaves Channel unchanged.
                if(resultCode == Result.Ok)
                {
                    Channel.ParamRef = ParameterSelectActivity.ParseParamRef(data);
                    RefreshList();
                }
                break;
            case RequestColor:
                if(resultCode == Result.Ok)
                {
                    Channel.Color = data.GetStringExtra(ResourceText.GetString(856058));
                    RefreshList();
                }
                break;
        }
    }

    void RefreshList()
    {
        string paramDisplayName;
        if(Channel.ParamRef == null || Channel.ParamRef.Name == null)
            paramDisplayName = "Not Chosen";
        else
            paramDisplayName = Channel.ParamRef.Name;
        // The theme highlight colour is passed as the second argument to the hex conversion.
        Android.Graphics.Color convertedColor = HexColorConverter.FromHex(Channel.Color, ThemeColors.HighlightColor);

        // Each third argument is the row tag, and it must match the case strings in OnItemClick.
        items = new QuickListItem[]
        {
            new QuickListNameValue("Log Value",paramDisplayName,"Log Param"),
            new QuickListColor("Color",convertedColor,"Color"),
        };

        channelList.Adapter = new QuickListAdapter(this, items);
    }

    void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        string i = (string)items[e.Position].Tag;
        switch(i)
        {
            case "Log Param":
                Intent paramIntent = new Intent(this, typeof(ParameterSelectActivity))
                    .PutExtra("source", 1);

                // The current reference is passed to the picker only when one exists.
                if(Channel.ParamRef != null)
                    ParameterSelectActivity.PutParamRefExtras(paramIntent, Channel.ParamRef);
                StartActivityOnce(paramIntent, RequestParam);
                break;
            case "Color":
                Intent colorIntent = new Intent(this, typeof(ColourPickerActivity))
                    .PutExtra(ResourceText.GetString(855604), Channel.Color)
                    .PutExtra(ResourceText.GetString(855609), HexColorConverter.ToHex(ThemeColors.HighlightColor));
                StartActivityOnce(colorIntent, RequestColor);
                break;
        }
        
    }


}
