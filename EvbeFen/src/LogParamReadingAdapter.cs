/*
 * Fills an Android list with one row per log parameter, showing its name and units and, once a
 * timing profile is set, readings taken from the profile's three tables at the row's index.
 * FirstTable feeds the value column, SecondTable the min column and ThirdTable the max column.
 * SetValues swaps the profile and triggers a redraw, and GetView rebuilds each row's text from the
 * current profile.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using EvbeFen.Logging;

internal class LogParamReadingAdapter : BaseAdapter
{
    Android.Content.Context context;
    LogParam[] parameters;
    TimingProfile profile;

    public LogParamReadingAdapter(Android.Content.Context context, LogParam[] parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(845802));
        }

        if (context == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(845796));
        }

        this.context = context;
        this.parameters = parameters;
    }

    public void SetValues(TimingProfile profile)
    {
        // A null profile is accepted and clears the readings; otherwise FirstTable must hold one
        // entry per parameter, because GetView indexes it by row position.
        if (profile != null && profile.FirstTable.Length != parameters.Length)
        {
            throw new ArgumentException(ResourceText.GetString(845788), ResourceText.GetString(845758));
        }

        this.profile = profile;
        // Rows are built only in GetView, so the list must be told to redraw before new readings
        // appear.
        this.NotifyDataSetChanged();
    }

    public override int Count
    {
        get { return parameters.Length; }
    }

    public override Java.Lang.Object GetItem(int position)
    {
        return null;
    }

    public override long GetItemId(int position)
    {
        // The row position doubles as the id, since the parameter array never changes after
        // construction.
        return position;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        View row = convertView;

        // A recycled row is reused as is; every field is overwritten below, so no old text carries
        // over.
        if (convertView == null)
        {
            row = LayoutInflater.FromContext(context).Inflate(Resource.Layout.list_view_row, null);
        }

        TextView label = (TextView)row.FindViewById(Resource.Id.label);
        TextView value = (TextView)row.FindViewById(Resource.Id.value);
        TextView valueMax = (TextView)row.FindViewById(Resource.Id.valueMax);
        TextView valueMin = (TextView)row.FindViewById(Resource.Id.valueMin);
        TextView units = (TextView)row.FindViewById(Resource.Id.units);

        LogParam param = parameters[position];
        TimingProfile output = profile;

        label.Text = param.Name;
        units.Text = param.DisplayUnitString;
        // Without a profile, each reading column shows the same placeholder resource text.
        value.Text = output != null
            ? output.FirstTable[position].FormattedValue
            : ResourceText.GetString(845736);

        // The layout may lack the min and max views, so those are filled only when FindViewById
        // finds them.
        if (valueMax != null)
        {
            valueMax.Text = output != null
                ? output.ThirdTable[position].FormattedValue
                : ResourceText.GetString(845736);
        }

        if (valueMin != null)
        {
            valueMin.Text = output != null
                ? output.SecondTable[position].FormattedValue
                : ResourceText.GetString(845736);
        }

        return row;
    }
}
