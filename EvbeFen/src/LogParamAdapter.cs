/// <summary>
/// Adapter that shows one list row per log parameter: the name and unit come from the parameter,
/// and three value labels come from an optional channel config read at the same position. SetConfig
/// swaps the config, checks that it matches the parameter count and refreshes the list; while no
/// config is set, every value cell shows a placeholder string.
/// </summary>
internal class LogParamAdapter : Android.Widget.BaseAdapter {
    private Android.Content.Context context;
    private EvbeFen.Logging.LogParam[] parameters;
    private ChannelConfig channels;
    public LogParamAdapter(Android.Content.Context context, EvbeFen.Logging.LogParam[] parameters) {
        if (parameters == null) {
            throw new System.ArgumentNullException(StringTable.GetString(66250));
        }
        if (context == null) {
            throw new System.ArgumentNullException(StringTable.GetString(65816));
        }
        this.context = context;
        this.parameters = parameters;
    }
    public void SetConfig(ChannelConfig channels) {
        // A null config is accepted and puts placeholders back; otherwise, for example, 12
        // parameters need 12 Primary entries.
        if (channels != null && channels.Primary.Length != parameters.Length) {
            throw new System.ArgumentException(StringTable.GetString(65799), StringTable.GetString(65824));
        }
        this.channels = channels;
        // Forces the visible rows to bind again with the new labels.
        NotifyDataSetChanged();
    }
    public override int Count {
        get {
            return parameters.Length;
        }
    }
    public override Java.Lang.Object GetItem(int position) {
        // Rows read the parameters array directly by position, so no item object is exposed.
        return null;
    }
    public override long GetItemId(int position) {
        return position;
    }
    public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent) {
        Android.Views.View view = convertView;
        // A recycled row is reused, and a new one is inflated without a parent only when none is
        // given.
        if (convertView == null) {
            view = Android.Views.LayoutInflater.FromContext(context).Inflate(Resource.Layout.live_log_row, (Android.Views.ViewGroup)null);
        }
        Android.Widget.TextView nameView = (Android.Widget.TextView)view.FindViewById(Resource.Id.LogRowName);
        Android.Widget.TextView primaryView = (Android.Widget.TextView)view.FindViewById(Resource.Id.LogRowValue);
        Android.Widget.TextView secondaryView = (Android.Widget.TextView)view.FindViewById(Resource.Id.LogRowMin);
        Android.Widget.TextView tertiaryView = (Android.Widget.TextView)view.FindViewById(Resource.Id.LogRowMax);
        Android.Widget.TextView unitView = (Android.Widget.TextView)view.FindViewById(Resource.Id.LogRowUnit);
        EvbeFen.Logging.LogParam param = parameters[position];
        // Copied to a local so that all three labels in a row come from the same config.
        ChannelConfig config = channels;
        nameView.Text = param.Name;
        unitView.Text = param.DisplayUnitString;
        primaryView.Text = config != null ? config.Primary[position].Label : StringTable.GetString(65878);
        // The null checks let row layouts that lack the min and max cells still bind.
        if (secondaryView != null) {
            secondaryView.Text = config != null ? config.Secondary[position].Label : StringTable.GetString(65878);
        }
        if (tertiaryView != null) {
            tertiaryView.Text = config != null ? config.Tertiary[position].Label : StringTable.GetString(65878);
        }
        return view;
    }
}
