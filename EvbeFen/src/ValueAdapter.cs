/*
 * Shows a fixed array of setting items as Android list rows and writes user edits into a shared
 * dictionary of float values keyed by each item's Ordinal. GetItemViewType picks one of eight row
 * kinds, and GetView fills a new or recycled row of that kind from the item and its cached value.
 * Each interactive control stores its row position in Tag, and the event handlers use it to find
 * the item, update the dictionary and raise ValueChanged. Switches, lists, steppers and the press
 * button store whole numbers as floats, so the same dictionary serves every kind.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.Slider;
using System;
using System.Collections.Generic;
using System.Text;

class ValueAdapter : BaseAdapter<FlaggedItem>, IColorPickerView
{
    /// <summary>
    /// Raised after each write to the value dictionary, with the item whose value changed.
    /// </summary>
    public event EventHandler<FlaggedItem> ValueChanged;

    Context context;
    FlaggedItem[] settings;
    /// <summary>
    /// Caller-owned value store keyed by Ordinal; it is a reference type, so every write here is
    /// seen by whoever passed it in, and a missing Ordinal makes reads throw KeyNotFoundException.
    /// </summary>
    Dictionary<int, float> settingsValuesCache;
    public ValueAdapter(Context context, FlaggedItem[] settings, Dictionary<int, float> settingsValuesCache)
    {
        this.context = context;
        this.settings = settings;
        this.settingsValuesCache = settingsValuesCache;
    }

    public override FlaggedItem this[int position]
    {
        get { return settings[position]; }
    }


    public override int Count
    {
        get { return settings.Length; }
    }

    public override long GetItemId(int position)
    {
        return (long)position;
    }

    /// <summary>
    /// Matches the eight indexes 0 to 7 that GetItemViewType returns; a recycled convertView
    /// therefore always has the layout of the item's own kind.
    /// </summary>
    public override int ViewTypeCount => 8;

    public override int GetItemViewType(int position)
    {
        // Type checks run in order and the first match wins; an item of any other type throws.
        var setting = settings[position];
        if (setting is LabeledItem)
        {
            return 0;
        }
        else if (setting is MeasuredItem)
        {
            return 1;
        }
        else if (setting is RangedItem)
        {
            return 2;
        }
        else if (setting is KeyValueItem)
        {
            return 3;
        }
        else if (setting is CaptionItem)
        {
            return 4;
        }
        else if (setting is TaggedItem)
        {
            return 5;
        }
        else if (setting is FormattedValue)
        {
            return 6;
        }
        else if (setting is DescribedItem)
        {
            return 7;
        }

        throw new Exception("Invalid settings item.");
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        View view = null;

        var setting = settings[position];

        if (setting is LabeledItem)
        {
            var labeledItem = (LabeledItem)setting;

            // A recycled convertView is reused as it is and only refilled below.
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.settings_switch, null);

            MaterialSwitch materialSwitch = view.FindViewById<MaterialSwitch>(Resource.Id.materialSwitch);
            // The handler is detached while Checked is set from the cache, so the programmatic
            // change neither writes back nor raises ValueChanged, and is then attached again
            // exactly once.
            materialSwitch.CheckedChange -= OnCheckedChange;
            materialSwitch.Tag = position;
            materialSwitch.Checked = GetBooleanValue(labeledItem);
            materialSwitch.CheckedChange += OnCheckedChange;
            materialSwitch.Text = labeledItem.Label;
        }

        else if (setting is MeasuredItem)
        {
            var measuredItem = (MeasuredItem)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.settings_slider, null);

            view.FindViewById<TextView>(Resource.Id.sliderCaption).Text = measuredItem.Name;

            // The cached value is clamped to [Width, Height], the same bounds given to the slider.
            // Example: Width 0, Height 10 and cached 12 gives 10; cached -3 gives 0.
            var value = GetFloatValue(measuredItem);
            if (value < measuredItem.Width)
            {
                value = measuredItem.Width;
            }

            Slider slider = view.FindViewById<Slider>(Resource.Id.slider);

            slider.ValueTo = measuredItem.Height;
            slider.ValueFrom = measuredItem.Width;
            view.FindViewById<TextView>(Resource.Id.minimumValueCaption).Text = measuredItem.Source;
            view.FindViewById<TextView>(Resource.Id.maximumValueCaption).Text = measuredItem.Alias;
            if (value > measuredItem.Height)
            {
                value = measuredItem.Height;
            }
            slider.Value = value;
            slider.Tag = position;

            // Listeners are added only when the row is first inflated; a recycled row keeps its
            // earlier listener, which reads the Tag that is refreshed on every bind, so no handler
            // is added twice.
            if (convertView == null)
            {
                SliderExtensions.AddValueChangeListener(slider, this);
            }
        }

        else if (setting is RangedItem)
        {
            var rangedItem = (RangedItem)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.settings_multiline_selection_view, null);

            view.FindViewById<TextView>(Resource.Id.sliderCaption).Text = rangedItem.Label;

            TextView textView = view.FindViewById<TextView>(Resource.Id.textView);

            var value = GetIntValue(rangedItem);
            textView.Text = value.ToString();

            Button buttonRight = view.FindViewById<Button>(Resource.Id.buttonRight);
            buttonRight.Tag = position;

            Button buttonLeft = view.FindViewById<Button>(Resource.Id.buttonLeft);
            buttonLeft.Tag = position;

            if (!(convertView != null))
            {
                buttonRight.Click += OnSelectionButtonClickRight;
                buttonLeft.Click += OnSelectionButtonClickLeft;
            }
        }

        else if (setting is KeyValueItem)
        {
            var keyValueItem = (KeyValueItem)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Android.Resource.Layout.SimpleListItem2, null);

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = keyValueItem.Key;
            // Text2 shows the list entry at the cached index, or "Error" when that index is out of
            // range.
            view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = GetListSelectionItem(keyValueItem, GetIntValue(keyValueItem));

            view.Tag = position;

            if (!(convertView != null))
            {
                view.Click += ListItemSelectionClick;
            }
        }

        else if (setting is CaptionItem)
        {
            var captionItem = (CaptionItem)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.settings_render_button_item, null);

            Button buttonRenderRed = view.FindViewById<Button>(Resource.Id.buttonRenderRed);

            buttonRenderRed.Text = captionItem.Text;
            buttonRenderRed.Tag = position;

            if (!(convertView != null))
            {
                // Touch rather than Click is used so that both press and release reach
                // OnRenderButtonTouched.
                buttonRenderRed.Touch += OnRenderButtonTouched;
            }
        }

        else if (setting is TaggedItem)
        {
            var taggedItem = (TaggedItem)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Android.Resource.Layout.SimpleListItem1, null);

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = taggedItem.Tag;
            // Clears any click listener so this display-only row runs no click handler.
            view.SetOnClickListener(null);
        }

        else if (setting is FormattedValue)
        {
            var formattedValue = (FormattedValue)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.value_item, null);

            view.FindViewById<TextView>(Resource.Id.sliderCaption).Text = formattedValue.Prefix;

            float value = GetFloatValue(formattedValue);

            // The shown text is the item's Format applied to the cached float, then a table
            // string, then Suffix.
            view.FindViewById<TextView>(Resource.Id.textView).Text = formattedValue.Format(value) + StringTable.GetString(67989) + formattedValue.Suffix;
            view.SetOnClickListener(null);
        }

        else if (setting is DescribedItem)
        {
            var describedItem = (DescribedItem)setting;

            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.value_item, null);

            view.FindViewById<TextView>(Resource.Id.sliderCaption).Text = describedItem.Title;

            int value = GetIntValue(describedItem);

            view.FindViewById<TextView>(Resource.Id.textView).Text = GetTextForValue(describedItem, value);
            view.SetOnClickListener(null);
        }

        else
            throw new Exception("Invalid settings item.");


        return view;
    }

    private float GetFloatValue(OrdinalItem setting)
    {
        // The stored float is returned as it is; GetIntValue truncates it toward zero, and
        // GetBooleanValue treats any value that truncates to nonzero as true.
        return (settingsValuesCache[setting.Ordinal]);
    }

    private int GetIntValue(OrdinalItem setting)
    {
        return (int)settingsValuesCache[setting.Ordinal];
    }

    private bool GetBooleanValue(OrdinalItem setting)
    {
        return GetIntValue(setting) != 0;
    }

    string[] ProcessListSelectionItems(KeyValueItem item)
    {
        // Entries are separated by '\n', and the cached int indexes this array, so entry order
        // defines the stored values.
        string[] items = item.Value.Split(new[] { '\n' });
        return items;
    }

    /// <summary>
    /// Example: Value "Low\nHigh" with value 1 gives "High"; 2 or -1 gives "Error".
    /// </summary>
    string GetListSelectionItem(KeyValueItem item, int value)
    {
        string[] items = ProcessListSelectionItems(item);

        if (value >= items.Length)
        {
            return "Error";
        }

        if (value < 0)
        {
            return "Error";
        }

        return items[value];
    }

    string GetTextForValue(DescribedItem valueOption, int value)
    {
        // Same lookup as GetListSelectionItem, but on Description: each line is the text for the
        // value equal to its index.
        string[] valuesStrings = valueOption.Description.Split(new[] { '\n' });

        if (value >= valuesStrings.Length)
        {
            return "Error";
        }

        if (value < 0)
        {
            return "Error";
        }

        return valuesStrings[value];
    }

    void OnCheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
    {
        MaterialSwitch materialSwitch = (MaterialSwitch)sender;
        LabeledItem labeledItem = (LabeledItem)settings[(int)materialSwitch.Tag];

        // A switch is stored as 1 or 0.
        settingsValuesCache[labeledItem.Ordinal] = e.IsChecked ? 1 : 0;

        if (ValueChanged != null)
        {
            ValueChanged(this, labeledItem);
        }
    }

    public void OnSliderValueChanged(Slider view, float value, bool fromUser)
    {
        // Changes not made by the user are ignored, so setting slider.Value in GetView writes
        // nothing back.
        if (!fromUser)
        {
            return;
        }

        var setting = settings[(int)view.Tag];
        var measuredItem = (MeasuredItem)setting;

        settingsValuesCache[measuredItem.Ordinal] = value;

        if (ValueChanged != null)
        {
            ValueChanged(this, measuredItem);
        }
    }

    void OnValueChanged(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
        SeekBar seekBar = (SeekBar)sender;

        var setting = settings[(int)seekBar.Tag];
        var measuredItem = ((MeasuredItem)setting);

        float minimum = measuredItem.Width;
        float maximum = measuredItem.Height;

        // Maps a 0 to 100 progress linearly onto [Width, Height]. Example: Width 10, Height 30,
        // Progress 25 gives 10 + 20 * 25 / 100 = 15.
        settingsValuesCache[measuredItem.Ordinal] = minimum + (maximum - minimum) * e.Progress / 100;

        if (ValueChanged != null)
        {
            ValueChanged(this, measuredItem);
        }
    }

    void ListItemSelectionClick(object sender, EventArgs e)
    {
        KeyValueItem item;
        int value;

        View view = (View)sender;
        item = ((KeyValueItem)settings[(int)view.Tag]);

        value = GetIntValue(item);
        var items = ProcessListSelectionItems(item);

        // Opens a single-choice dialog with the current index checked. Picking an entry stores its
        // index, raises ValueChanged, updates this row's Text2 and dismisses. The negative button
        // has no handler and only closes the dialog.
        new AlertDialog.Builder(context)
            .SetSingleChoiceItems(items, value, new EventHandler<DialogClickEventArgs>((s, args) => {
                settingsValuesCache[item.Ordinal] = args.Which;
                if (ValueChanged != null)
                {
                    ValueChanged(this, item);
                }
                view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = items[args.Which];
                ((AlertDialog)s).Dismiss();
            }))
            .SetNegativeButton(StringTable.GetString(69515), (EventHandler<DialogClickEventArgs>)null)
            .Show();
    }

    void OnSelectionButtonClickRight(object sender, EventArgs e)
    {
        RangedItem item;
        int value;

        //The button is the view.
        Button button = (Button)sender;
        item = ((RangedItem)settings[(int)button.Tag]);

        value = GetIntValue(item);
        // DefaultValue is the step size. Example: value 4, step 2, Maximum 5 gives 6, which is
        // above Maximum, so nothing is stored or shown.
        value += item.DefaultValue;

        if (value > item.Maximum)
        {
            return;
        }

        settingsValuesCache[item.Ordinal] = value;

        if (ValueChanged != null)
        {
            ValueChanged(this, item);
        }

        // The value label is looked up in the button's parent, so it must share that parent with
        // the buttons.
        View view = (View)button.Parent;
        view.FindViewById<TextView>(Resource.Id.textView).Text = value.ToString();
    }

    void OnSelectionButtonClickLeft(object sender, EventArgs e)
    {
        RangedItem item;
        int value;

        //The button is the view.
        Button button = (Button)sender;
        item = ((RangedItem)settings[(int)button.Tag]);

        value = GetIntValue(item);
        // Mirror of the right button: steps down by DefaultValue and leaves everything unchanged
        // when the result would fall below Minimum.
        value -= item.DefaultValue;

        if (value < item.Minimum)
        {
            return;
        }

        settingsValuesCache[item.Ordinal] = value;

        if (ValueChanged != null)
        {
            ValueChanged(this, item);
        }

        View view = (View)button.Parent;
        view.FindViewById<TextView>(Resource.Id.textView).Text = value.ToString();
    }

    void OnRenderButtonTouched(object sender, View.TouchEventArgs e)
    {
        // The touch is left unhandled so the button still runs its normal press handling.
        e.Handled = false;

        View view = (View)sender;
        CaptionItem item = (CaptionItem)settings[(int)view.Tag];
        MotionEventActions action = e.Event.Action;

        // The cached value follows the press state: 1 from Down until Up or Cancel sets it to 0.
        // Other actions, such as Move, change nothing.
        if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
        {
            settingsValuesCache[item.Ordinal] = 0;
            if (ValueChanged != null)
            {
                ValueChanged(this, item);
            }
            return;
        }
        if (action == MotionEventActions.Down)
        {
            settingsValuesCache[item.Ordinal] = 1;
            if (ValueChanged != null)
            {
                ValueChanged(this, item);
            }
            return;
        }
    }
}
