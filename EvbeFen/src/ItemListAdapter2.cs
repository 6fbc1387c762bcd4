/// <summary>
/// Shows an array of LogParamEntry as list rows and lets the user edit each entry's Scale.
/// GetItemViewType and GetView choose one of five row kinds from the entry's descriptor command:
/// switch, slider, stepper, option picker and press button. Each control keeps its row position in
/// its Tag, so its handler can find the entry, write the new value into Scale and raise
/// ItemChanged. Listeners are attached once, when a row is first inflated, and recycled rows only
/// get a new Tag. The switch is the exception: it detaches and reattaches its listener on every
/// bind.
/// </summary>
internal class ItemListAdapter2 : Android.Widget.BaseAdapter<LogParamEntry>, IColorPickerView
{
    private Android.Content.Context context;
    /// <summary>
    /// The caller's array is kept, not copied, so Scale changes made by the handlers are visible to
    /// whoever supplied it.
    /// </summary>
    private LogParamEntry[] items;
    /// <summary>
    /// Raised after an entry's Scale has been changed by user input, with the changed entry as the
    /// argument.
    /// </summary>
    public event System.EventHandler<LogParamEntry> ItemChanged;
    public ItemListAdapter2(Android.Content.Context context, LogParamEntry[] data)
    {
        this.context = context;
        this.items = data;
    }
    public override LogParamEntry this[int position] => this.items[position];
    public override int Count => this.items.Length;
    public override long GetItemId(int position)
    {
        return position;
    }
    /// <summary>
    /// Must equal the number of distinct values GetItemViewType returns (0 to 4), so the list only
    /// hands GetView a convertView of the same row kind; GetView relies on that when it reuses
    /// convertView without checking its layout.
    /// </summary>
    public override int ViewTypeCount => 5;
    public override int GetItemViewType(int position)
    {
        switch (this.items[position].Descriptor.Command)
        {
            case CommandId.Read:
                {
                    return 0;
                }
            case CommandId.Write:
                {
                    return 1;
                }
            case CommandId.Erase:
                {
                    return 2;
                }
            case CommandId.Reset:
                {
                    return 3;
                }
            case CommandId.Verify:
                {
                    return 4;
                }
        }
        // Commands other than the five mapped ones throw here, so such entries cannot be shown.
        throw new System.Exception(StringTable.GetString(69389));
    }
    public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
    {
        Android.Views.View view = default;
        LogParamEntry datum = this.items[position];
        var command = datum.Descriptor.Command;
        switch (command)
        {
            case CommandId.Read:
                Android.Views.View v = convertView;
                if (convertView == null)
                {
                    v = Android.Views.LayoutInflater.FromContext(this.context).Inflate(Resource.Layout.item_switch_row, null);
                }
                view = v;
                Google.Android.Material.MaterialSwitch.MaterialSwitch materialSwitch = view.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.item_switch);
                materialSwitch.Text = datum.Name;
                // Setting Checked raises CheckedChange, so the handler is detached first;
                // otherwise binding a row would write into an entry and raise ItemChanged without
                // any user action. Detaching before attaching also keeps a single subscription on
                // a recycled switch.
                materialSwitch.CheckedChange -= this.OnSwitchCheckedChanged;
                materialSwitch.Checked = this.IsOn(datum);
                // The Tag is set before the handler is reattached, so later toggles resolve to the
                // current position and not to the one the recycled view last showed.
                materialSwitch.Tag = position;
                materialSwitch.CheckedChange += this.OnSwitchCheckedChanged;
                break;
            case CommandId.Write:
                Android.Views.View v2 = convertView;
                if (convertView == null)
                {
                    v2 = Android.Views.LayoutInflater.FromContext(this.context).Inflate(Resource.Layout.item_slider_row, null);
                }
                view = v2;
                view.FindViewById<Android.Widget.TextView>(Resource.Id.item_description).Text = datum.Descriptor.Description;
                Google.Android.Material.Slider.Slider slider = view.FindViewById<Google.Android.Material.Slider.Slider>(Resource.Id.value_slider);
                slider.ValueFrom = datum.Descriptor.RangeFrom;
                slider.ValueTo = datum.Descriptor.RangeTo;
                view.FindViewById<Android.Widget.TextView>(Resource.Id.LogRowName).Text = datum.Name;
                view.FindViewById<Android.Widget.TextView>(Resource.Id.item_unit).Text = datum.Descriptor.Unit;
                // Scale is clamped into the slider's range without changing the entry: with range
                // 0..100, a Scale of 150 shows as 100 and -5 shows as 0.
                if (((float)datum.Scale) >= slider.ValueFrom)
                {
                    if (((float)datum.Scale) > slider.ValueTo)
                    {
                        slider.Value = slider.ValueTo;
                    }
                    else
                    {
                        slider.Value = (float)datum.Scale;
                    }
                }
                else
                {
                    slider.Value = slider.ValueFrom;
                }
                slider.Tag = position;
                // Only freshly inflated sliders get a listener; a recycled one already has one,
                // and it reads the updated Tag.
                if (convertView == null)
                {
                    SliderExtensions.AddValueChangeListener(slider, this);
                }
                break;
            case CommandId.Erase:
                Android.Views.View v3 = convertView;
                if (convertView == null)
                {
                    v3 = Android.Views.LayoutInflater.FromContext(this.context).Inflate(Resource.Layout.item_stepper_row, null);
                }
                view = v3;
                Android.Widget.Button increaseButton = view.FindViewById<Android.Widget.Button>(Resource.Id.item_increase_button);
                Android.Widget.Button decreaseButton = view.FindViewById<Android.Widget.Button>(Resource.Id.item_decrease_button);
                // The stepper label shows Scale truncated to an integer.
                view.FindViewById<Android.Widget.TextView>(Resource.Id.value_label).Text = ((int)datum.Scale).ToString();
                view.FindViewById<Android.Widget.TextView>(Resource.Id.LogRowName).Text = datum.Name;
                increaseButton.Tag = position;
                decreaseButton.Tag = position;
                if (convertView is null)
                {
                    increaseButton.Click += this.OnIncreaseClick;
                    decreaseButton.Click += this.OnDecreaseClick;
                }
                break;
            case CommandId.Reset:
                Android.Views.View v5 = convertView;
                if (convertView == null)
                {
                    // Option rows use a platform two-line layout: the first text holds the name,
                    // the second the selected option, and the whole row is the click target.
                    v5 = Android.Views.LayoutInflater.FromContext(this.context).Inflate(17367044, null);
                }
                view = v5;
                view.FindViewById<Android.Widget.TextView>(16908308).Text = datum.Name;
                view.FindViewById<Android.Widget.TextView>(16908309).Text = this.GetSelectedOptionText(datum);
                // The Tag is on the row itself because OnOptionItemClick receives the row as
                // sender.
                view.Tag = position;
                if (convertView is null)
                {
                    view.Click += this.OnOptionItemClick;
                }
                break;
            case CommandId.Verify:
                Android.Views.View v6 = convertView;
                if (convertView == null)
                {
                    v6 = Android.Views.LayoutInflater.FromContext(this.context).Inflate(Resource.Layout.item_button_row, null);
                }
                view = v6;
                var textView = view.FindViewById<Android.Widget.Button>(Resource.Id.primary_button);
                textView.Text = datum.Name;
                textView.Tag = position;
                if (convertView == null)
                {
                    // Touch is used instead of Click so both press and release reach
                    // OnButtonTouch.
                    textView.Touch += this.OnButtonTouch;
                }
                break;
        }
        return view;
    }
    /// <summary>
    /// Truncates toward zero, e.g. 2.7 gives 2 and -0.5 gives 0.
    /// </summary>
    private int GetIntValue(LogParamEntry entry)
    {
        return (int)entry.Scale;
    }
    /// <summary>
    /// Any value that truncates to nonzero counts as on, so 0.4 is off and 1.2 is on.
    /// </summary>
    private bool IsOn(LogParamEntry entry)
    {
        return this.GetIntValue(entry) != 0;
    }
    private string[] GetOptions(LogParamEntry entry)
    {
        // Options are stored as one newline-separated string, and an entry's Scale is an index
        // into this split, e.g. "Low\nHigh" gives index 0 = "Low", 1 = "High".
        return entry.Descriptor.Options.Split(new char[] { '\n' });
    }
    private string GetSelectedOptionText(LogParamEntry entry)
    {
        string[] options = this.GetOptions(entry);
        int index = (int)entry.Scale;
        // An out-of-range index shows a fallback string instead of throwing.
        if (index < 0 || index >= options.Length)
        {
            return StringTable.GetString(69490);
        }
        return options[index];
    }
    private void OnSwitchCheckedChanged(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
    {
        Google.Android.Material.MaterialSwitch.MaterialSwitch materialSwitch = (Google.Android.Material.MaterialSwitch.MaterialSwitch)sender;
        LogParamEntry entry = this.items[(int)materialSwitch.Tag];
        LogParamEntry entry2 = entry;
        int num;
        // Checked is stored as 1 and unchecked as 0, matching IsOn's nonzero test.
        if (!e.IsChecked)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        entry2.Scale = num;
        // The event is copied to a local before the null check so that a subscriber removed in
        // between cannot cause a null call.
        System.EventHandler<LogParamEntry> handler = this.ItemChanged;
        if (handler is null)
        {
            return;
        }
        handler(this, entry);
    }
    public void OnSliderValueChanged(Google.Android.Material.Slider.Slider slider, float value, bool fromUser)
    {
        // Skips programmatic changes, such as the Value set while binding in GetView, so only user
        // drags raise ItemChanged.
        if (!fromUser)
        {
            return;
        }
        LogParamEntry entry = this.items[(int)slider.Tag];
        entry.Scale = slider.Value;
        System.EventHandler<LogParamEntry> handler = this.ItemChanged;
        if (handler is null)
        {
            return;
        }
        handler(this, entry);
    }
    private void OnOptionItemClick(object sender, System.EventArgs e)
    {
        // The state object keeps the entry, its row and the choices for the dialog callback, which
        // runs after this method has returned.
        DialogState state = new DialogState();
        state.Owner = this;
        state.ValueView = (Android.Views.View)sender;
        state.Item = this.items[(int)state.ValueView.Tag];
        state.Choices = this.GetOptions(state.Item);
        int selected = this.GetIntValue(state.Item);
        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this.context);
        // The negative button has no handler, so it only closes the dialog and leaves the entry
        // unchanged.
        builder.SetSingleChoiceItems(state.Choices, selected, state.OnChoiceSelected).SetNegativeButton(StringTable.GetString(69614), (System.EventHandler<Android.Content.DialogClickEventArgs>)null).Show();
    }
    private void OnIncreaseClick(object sender, System.EventArgs e)
    {
        Android.Widget.Button button = (Android.Widget.Button)sender;
        LogParamEntry entry = this.items[(int)button.Tag];
        int value = (int)entry.Scale;
        int maxValue = entry.Descriptor.MaxValue;
        int step = entry.Descriptor.Step;
        // The step is added before the limit check, and a step that would pass MaxValue is ignored
        // outright. Example: Scale 8, Step 5, Max 10 gives 13 > 10, so nothing changes, even
        // though 10 is still allowed.
        value += step;
        if (value > maxValue)
        {
            return;
        }
        entry.Scale = value;
        System.EventHandler<LogParamEntry> handler = this.ItemChanged;
        if (handler != null)
        {
            handler(this, entry);
        }
        // The label is found through the button's parent, so the buttons and value_label must
        // share the same direct parent in the row layout.
        Android.Views.View row = (Android.Views.View)button.Parent;
        row.FindViewById<Android.Widget.TextView>(Resource.Id.value_label).Text = value.ToString();
    }
    private void OnDecreaseClick(object sender, System.EventArgs e)
    {
        Android.Widget.Button button = (Android.Widget.Button)sender;
        LogParamEntry entry = this.items[(int)button.Tag];
        int value = (int)entry.Scale;
        int minValue = entry.Descriptor.MinValue;
        int step = entry.Descriptor.Step;
        // Mirrors OnIncreaseClick: Scale 3, Step 5, Min 0 gives -2 < 0, so the click does nothing.
        value -= step;
        if (value < minValue)
        {
            return;
        }
        entry.Scale = value;
        System.EventHandler<LogParamEntry> handler = this.ItemChanged;
        if (handler != null)
        {
            handler(this, entry);
        }
        Android.Views.View row = (Android.Views.View)button.Parent;
        row.FindViewById<Android.Widget.TextView>(Resource.Id.value_label).Text = value.ToString();
    }
    private void OnButtonTouch(object sender, Android.Views.View.TouchEventArgs e)
    {
        // Leaving the event unhandled lets the button's own touch processing, such as its pressed
        // state, continue.
        e.Handled = false;
        Android.Widget.Button button = (Android.Widget.Button)sender;
        LogParamEntry entry = this.items[(int)button.Tag];
        Android.Views.MotionEventActions action = e.Event.Action;
        switch (action)
        {
            // The button acts as a momentary input: Scale is 1 while pressed and 0 after release.
            // Cancel is treated like Up so the value returns to 0 when the gesture is taken away,
            // and other actions such as Move change nothing.
            case Android.Views.MotionEventActions.Down:
                entry.Scale = 1f;
                if (this.ItemChanged is null)
                {
                    return;
                }
                this.ItemChanged(this, entry);
                return;
            case Android.Views.MotionEventActions.Up:
            case Android.Views.MotionEventActions.Cancel:
                entry.Scale = 0f;
                if (this.ItemChanged is null)
                {
                    return;
                }
                this.ItemChanged(this, entry);
                break;
        }
    }
    /// <summary>
    /// Holds what the single-choice dialog needs to apply a selection to one entry and its row.
    /// </summary>
    private sealed class DialogState
    {
        public LogParamEntry Item;
        public ItemListAdapter2 Owner;
        public Android.Views.View ValueView;
        public string[] Choices;
        internal void OnChoiceSelected(object sender, Android.Content.DialogClickEventArgs e)
        {
            // e.Which is the tapped choice's index; it is stored as Scale, which
            // GetSelectedOptionText and OnOptionItemClick read back as an option index.
            this.Item.Scale = e.Which;
            System.EventHandler<LogParamEntry> handler = this.Owner.ItemChanged;
            if (handler != null)
            {
                handler(this.Owner, this.Item);
            }
            // The row's second text is updated directly, without redrawing the list, and the
            // dialog is dismissed because a single-choice list stays open after a tap.
            this.ValueView.FindViewById<Android.Widget.TextView>(16908309).Text = this.Choices[e.Which];
            ((Android.App.AlertDialog)sender).Dismiss();
        }
    }
}
