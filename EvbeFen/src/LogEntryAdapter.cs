using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

//
// Adaptor linking Data Log entries into a list suitable for displaying using appropriate UI widgets.
//
class LogEntryAdapter : ItemListAdapter<LogEntryItem>
{
    public LogEntryAdapter(Context context) : base(context) { }

    public LogEntryAdapter(Context context, IEnumerable<LogEntryItem> items) : base(context, items) { }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        // A recycled row from the list is reused as is; a new row is inflated only when no view is
        // supplied, so both text views must exist in this layout.
        View view = convertView;
        // Double-check _view is non-null.
        if (view == null)
            view = LayoutInflater.FromContext(this.Context).Inflate(Resource.Layout.DataLogOperation, null);

        LogEntryItem item = this[position];
        view.FindViewById<TextView>(Resource.Id.titleName).Text = item.Title;
        view.FindViewById<TextView>(Resource.Id.timeStamp).Text = item.Value;
        return view;
    }
}

//
// Overloaded object that is used to hold one log entry's properties.
//
class LogEntryItem
{
    /// <summary>
    /// Records that extraction has run once, whatever its result, so the file is parsed at most
    /// once per item.
    /// </summary>
    private bool _getterCalled;
    private readonly LoaderSettings _item;
    /// <summary>
    /// Set only when the extractor returns a timestamp, so it reads true for entries that have one.
    /// </summary>
    private bool _detailsExtracted;
    private string _title;
    private string _timeStamp;

    public LoaderSettings Source { get { return _item; } }

    public bool IsLoaded
    {
        get
        {
            extractDetails();
            return _detailsExtracted;
        }
    }

    public string Title
    {
        get
        {
            extractDetails();
            return _title;
        }
    }

    public string Value
    {
        get
        {
            extractDetails();
            return _timeStamp;
        }
    }

    public LogEntryItem(LoaderSettings item)
    {
        _item = item;
    }

    /// <summary>
    /// Every getter calls this first, so the first of Title, Value or IsLoaded to be read triggers
    /// the single extraction.
    /// </summary>
    private void extractDetails()
    {
        if (_getterCalled)
            return;

        LoaderSettings item = this.Source;
        TuningFiles.ExtractFileInfo(item, out _title, out _timeStamp);
        _detailsExtracted = _timeStamp != null;
        if (_timeStamp == null)
        {
            // A missing timestamp is replaced by fixed text, so Value never returns null after
            // extraction.
            _timeStamp = ResourceText.GetString(846264);
        }
        _getterCalled = true;
    }
}
