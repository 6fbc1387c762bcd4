/*
 * Binds an array of BoostEntry items to Android list rows, choosing a toggle, slider, counter,
 * choice or press-and-hold button row from each entry's Owner.Mode. GetView inflates or reuses a
 * row and stores the item's position in the widget Tag. Shared handlers read that Tag back to find
 * the entry, so one handler serves every recycled row. Each handler writes the new value into the
 * entry's Ratio and then raises ValueChanged with that entry.
 */
using System;
using System.Text;
using Android.Content;
using Android.Views;
using Android.Widget;

class SettingsAdapter : BaseAdapter<BoostEntry>
{
    Context context;
    BoostEntry[] actions;
    /// <summary>
    /// Backing delegate for ValueChanged. Every widget handler invokes it after updating Ratio.
    /// </summary>
    EventHandler<BoostEntry> OnActionClicked;
    public event EventHandler<BoostEntry> ValueChanged
    {
        add { OnActionClicked += value; }
        remove { OnActionClicked -= value; }
    }

    public SettingsAdapter(Context context, BoostEntry[] actions)
    {
        this.context = context;
        this.actions = actions;
    }

    public override BoostEntry this[int position] {  get { return actions[position]; } }

    public override int Count { get { return actions.Length; } }

    public override long GetItemId(int position) { return position; }

    /// <summary>
    /// Must equal the number of distinct values GetItemViewType returns (0 to 4), so the list only
    /// passes a convertView that was inflated for the same row kind.
    /// </summary>
    public override int ViewTypeCount { get { return 5; } }

    public override int GetItemViewType(int position)
    {
        // The mapping mirrors the switch in GetView. Any other mode throws rather than return an
        // index outside ViewTypeCount.
        switch (actions[position].Owner.Mode)
        {
            case ReadMode.Toggle:
                return 0;
            case ReadMode.Slider:
                return 1;
            case ReadMode.Counter:
                return 2;
            case ReadMode.Choice:
                return 3;
            case ReadMode.Button:
                return 4;
        }
        throw new Exception(ResourceText.GetString(858809));
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        BoostEntry action = actions[position];
        ReadMode type = action.Owner.Mode;
        View view = null;
        switch (type)
        {
            case ReadMode.Toggle:
                // A recycled convertView is reused as is, which is safe because GetItemViewType
                // guarantees it has this row's layout.
                view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.input_toggle_row, null);
                Switch t = view.FindViewById<Android.Widget.Switch>(Resource.Id.InputSwitch);
                t.Text = action.Label;
                // The handler is detached before Checked is set, so showing the stored value does
                // not count as a user change. It is reattached after Tag is updated to this
                // position.
                t.CheckedChange -= T_CheckedChange;
                t.Checked = getIntValue(action) != 0;
                t.Tag = position;
                t.CheckedChange += T_CheckedChange;
                break;
            case ReadMode.Slider:
                view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.input_slider_row, null);
                view.FindViewById<TextView>(Resource.Id.InputLabel).Text = action.Label;
                view.FindViewById<TextView>(Resource.Id.InputDescription).Text = action.Owner.Description;
                SeekBar slider = view.FindViewById<Android.Widget.SeekBar>(Resource.Id.InputSeekBar);
                slider.Progress = getSliderValue(action);
                view.FindViewById<TextView>(Resource.Id.InputUnits).Text = action.Owner.Units;
                slider.Tag = position;
                // The handler is attached only when the row is first inflated. A recycled row
                // keeps its handler, which finds the right entry through the Tag updated above.
                if (convertView == null)
                {
                    slider.ProgressChanged += Slider_ProgressChanged;
                }
                break;
            case ReadMode.Counter:
                view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.input_counter_row, null);
                view.FindViewById<TextView>(Resource.Id.InputLabel).Text = action.Label;
                Android.Widget.Button adder = view.FindViewById<Android.Widget.Button>(Resource.Id.InputAddButton);
                Android.Widget.Button subber = view.FindViewById<Android.Widget.Button>(Resource.Id.InputSubtractButton);
                subber.Tag = position;
                adder.Tag = position;
                view.FindViewById<TextView>(Resource.Id.InputValue).Text = getIntValue(action) + "";
                if (convertView == null)
                {
                    subber.Click += Subber_Click;
                    adder.Click += Adder_Click;
                }
                break;
            case ReadMode.Choice:
                view = convertView ?? LayoutInflater.FromContext(context).Inflate(Android.Resource.Layout.SimpleListItem2, null);
                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = action.Label;
                view.Tag = position;
                // Shows the current choice text, or the fallback string from propertyToString when
                // Ratio is out of range.
                view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = propertyToString(action);
                if (convertView == null)
                {
                    view.Click += View_Click;
                }
                break;
            case ReadMode.Button:
                view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.input_button_row, null);
                Android.Widget.Button button = view.FindViewById<Android.Widget.Button>(2131165209);
                button.Text = action.Label;
                button.Tag = position;
                if (convertView == null)
                {
                    button.Touch += Button_Touch;
                }
                break;
        }

        return view;
    }

    #region Action-model helpers

    /// <summary>
    /// Truncates the float Ratio toward zero, for example 2.7 becomes 2, for toggles, counters and
    /// choice indexes.
    /// </summary>
    int getIntValue(BoostEntry action)
    {
        return (int)action.Ratio;
    }

    bool getBoolValue(BoostEntry action)
    {
        return getIntValue(action) != 0;
    }

    /// <summary>
    /// Maps Ratio into the 0..100 SeekBar range after clamping to Minimum..Maximum. With min 10,
    /// max 30 and Ratio 15, this gives 100*5/20 = 25.
    /// </summary>
    int getSliderValue(BoostEntry action)
    {
        float min = action.Owner.Minimum;
        float max = action.Owner.Maximum;
        float val = action.Ratio;
        if (val < min) val = min;
        if (val > max) val = max;
        return (int)((100 * (val - min)) / (max - min));
    }

    string[] getSpinnerValues(BoostEntry action)
    {
        // Choices holds one option per line, and an option's index in the split array is the value
        // stored in Ratio.
        return action.Owner.Choices.Split(new char[] { '\n' });
    }

    string propertyToString(BoostEntry action)
    {
        string[] values = getSpinnerValues(action);
        int iVal = getIntValue(action);
        // An out-of-range index yields the fallback text instead of throwing.
        if (iVal < 0 || iVal >= values.Length)
            return ResourceText.GetString(858788);
        return values[iVal];
    }

    #endregion

    private void T_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        Switch t = (Switch)sender;
        BoostEntry action = actions[(int)t.Tag];
        action.Ratio = e.IsChecked ? 1 : 0;
        OnActionClicked?.Invoke(this, action);
    }

    void Slider_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        // Progress set in code from GetView also raises this event, and those calls are skipped so
        // only user drags change Ratio.
        if (!e.FromUser)
            return;
        SeekBar slider = (SeekBar)sender;
        BoostEntry action = actions[(int)slider.Tag];
        float min = action.Owner.Minimum;
        float max = action.Owner.Maximum;
        // Inverts getSliderValue. With min 10, max 30 and progress 25, Ratio becomes 10 +
        // 20*25/100 = 15.
        action.Ratio = min + ((max - min) * e.Progress) / 100;
        OnActionClicked?.Invoke(this, action);
    }

    void View_Click(object sender, EventArgs e)
    {
        int selected;
        // The tag is read when the click happens, so a recycled row edits the entry it currently
        // shows.
        BoostEntry action = actions[(int)((View)sender).Tag];
        selected = getIntValue(action);
        string[] values = getSpinnerValues(action);

        new Android.App.AlertDialog.Builder(context)
            .SetSingleChoiceItems(values, selected, (s, args) =>
            {
                // The chosen index becomes Ratio. The row's secondary text is updated in place, so
                // the list is not rebound.
                action.Ratio = args.Which;
                OnActionClicked?.Invoke(this, action);
                ((View)sender).FindViewById<TextView>(Android.Resource.Id.Text2).Text = values[args.Which];
                ((Android.App.Dialog)s).Dismiss();
            })
            .SetNegativeButton(ResourceText.GetString(858776), (s, args) => { })
            .Show();
    }

    void Subber_Click(object sender, EventArgs e)
    {
        BoostEntry action;
        int value;
        int incr, min;

        Button btn = (Button)sender;
        action = actions[(int)btn.Tag];
        value = getIntValue(action);
        incr = action.Owner.Step;
        min = action.Owner.CountMinimum;

        // A step that would go below CountMinimum is ignored and does not clamp. For example,
        // value 4 with step 2 and minimum 3 gives 2, so nothing changes.
        value -= incr;
        if (value < min)
            return;

        action.Ratio = value;
        OnActionClicked?.Invoke(this, action);
        ((View)btn.Parent).FindViewById<TextView>(Resource.Id.InputValue).Text = value + "";
    }

    void Adder_Click(object sender, EventArgs e)
    {
        BoostEntry action;
        int value, incr, max;

        Button btn = (Button)sender;
        action = actions[(int)btn.Tag];
        value = getIntValue(action);
        incr = action.Owner.Step;
        max = action.Owner.CountMaximum;

        // The same rule applies at the top: a step past CountMaximum is dropped and the value
        // stays as it was.
        value += incr;
        if (value > max)
            return;

        action.Ratio = value;
        OnActionClicked?.Invoke(this, action);
        ((View)btn.Parent).FindViewById<TextView>(Resource.Id.InputValue).Text = value + "";
    }

    void Button_Touch(object sender, View.TouchEventArgs e)
    {
        // Leaving the touch unhandled lets the button go on with its normal press handling.
        e.Handled = false;
        Button sen = (Button)sender;
        BoostEntry action = actions[(int)sen.Tag];
        MotionEventActions evAction = e.Event.Action;
        // Ratio is 1 while the finger is down and returns to 0 on release or cancel. Each change
        // is reported, and other motion actions are ignored.
        if (evAction == MotionEventActions.Down)
        {
            action.Ratio = 1;
            OnActionClicked?.Invoke(this, action);
        }
        else if (evAction == MotionEventActions.Up || evAction == MotionEventActions.Cancel)
        {
            action.Ratio = 0;
            OnActionClicked?.Invoke(this, action);
        }
    }
}
