/*
 * Binds an array of setting items to Android list rows. Each item's runtime type picks one of
 * eight row layouts, and the row is filled from a caller-owned dictionary of float values keyed by
 * the item's Number. Actions on the row widgets (switch, seekbar, up/down buttons, choice dialog,
 * press button) write back into that same dictionary and then raise ValueChanged with the affected
 * item. Every interactive widget keeps its list position in Tag, and handlers look up the item
 * through items[Tag]. Handlers are attached only when a row is freshly inflated, so a recycled row
 * keeps the handlers it already has.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;

class SettingsAdapter2 : BaseAdapter<MaskedItem>
{

    Context context;
    MaskedItem[] items;
    /// <summary>
    /// Shared value store, changed in place. Every Number of a shown item must be a key, or the
    /// indexer throws KeyNotFoundException. Switches store 0 or 1, choice lists store an index, and
    /// seekbars store a value inside the item's range.
    /// </summary>
    Dictionary<int, float> vclContext;

    /// <summary>
    /// Raised after the dictionary is updated. The argument is the item, so listeners read the new
    /// value from their own reference to the dictionary.
    /// </summary>
    public event EventHandler<MaskedItem> ValueChanged;

    public SettingsAdapter2(Context Context, MaskedItem[] Items, Dictionary<int, float> VCLContext)
    {
        context = Context;
        items = Items;
        vclContext = VCLContext;
    }
    public override MaskedItem this[int position]
    {
        get { return items[position]; }
    }
    public override int Count
    {
        get { return items.Length; }
    }
    public override long GetItemId(int position)
    {
        return position;
    }

    /// <summary>
    /// Must equal the number of distinct results of GetItemViewType (0 to 7), so the list only
    /// hands a recycled row to an item that uses the same layout.
    /// </summary>
    public override int ViewTypeCount => 8;

    public override int GetItemViewType(int position)
    {
        var vclItem = items[position];

        // The first matching case wins. If one of these types derives from another, the derived
        // type must come first. The order must also agree with the if-chain in GetView, or a
        // recycled row could have the wrong layout.
        switch (vclItem)
        {
            case TextItem _:
                return 0;
            case ScaledRangeItem _:
                return 1;
            case IntRangeItem _:
                return 2;
            case DualTextItem _:
                return 3;
            case LabelItem _:
                return 4;
            case NamedMaskedItem _:
                return 5;
            case FormattedNumberItem _:
                return 6;
            case NumberedDescribedItem _:
                return 7;
            default:
                throw new Exception(ResourceText.GetString(860670));
        }
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        View view;
        var vclView = items[position];
        if (vclView is TextItem VVSwitch)
        {
            // Reusing convertView without checking its layout relies on GetItemViewType, which
            // guarantees a row of the same type.
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.LVBooleanItem, null);
            var swt = view.FindViewById<Switch>(Resource.Id.SwcValue);
            swt.Text = VVSwitch.Text;
            // Tag is refreshed on every bind, before Checked is set, so a recycled switch points
            // at its current item if the state change raises CheckedChange.
            swt.Tag = position;
            swt.Checked = VCLContextBoolValue(VVSwitch);

            if (convertView == null)
            {
                swt.CheckedChange += Switch_OnCheckChange;
            }

        } else if (vclView is ScaledRangeItem VVSeekbar)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.LVSeekbarItem, null);
            var seekbar = view.FindViewById<SeekBar>(Resource.Id.Seekbar);
            view.FindViewById<TextView>(Resource.Id.txtLabel).Text = VVSeekbar.Label;
            view.FindViewById<TextView>(Resource.Id.txtUnit).Text = VVSeekbar.Unit;
            view.FindViewById<TextView>(Resource.Id.txtFormat).Text = VVSeekbar.Format;
            // Set before Progress for the same reason: any ProgressChanged raised while binding
            // resolves to this item.
            seekbar.Tag = position;
            seekbar.Progress = VCLContextSeekbarValue(VVSeekbar);

            if (convertView == null)
            {
                seekbar.ProgressChanged += Seekbar_ProgressChanged;
            }

        } else if (vclView is IntRangeItem VVButtonRepeat)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.LVButtonUpDownItem, null);

            var btnDown = view.FindViewById<Button>(Resource.Id.bttDown);
            var btnUp = view.FindViewById<Button>(Resource.Id.bttUp);

            view.FindViewById<TextView>(Resource.Id.txtLabel).Text = VVButtonRepeat.Caption;
            // Shows the stored float truncated to an int.
            view.FindViewById<TextView>(Resource.Id.txtValue).Text = VCLContextIntValue(VVButtonRepeat).ToString();

            btnDown.Tag = position;
            btnUp.Tag = position;

            if (convertView == null)
            {
                btnDown.Click += ButtonDown_OnClick;
                btnUp.Click += ButtonUp_OnClick;
            }

        } else if (vclView is DualTextItem VVItemsListButton)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Android.Resource.Layout.SimpleListItem2, null);

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = VVItemsListButton.First;
            int choiceIndex = VCLContextIntValue(VVItemsListButton);
            // Choices are the newline-separated lines of Second. An index outside them shows a
            // fallback resource string instead of throwing.
            view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = VCLItemsListButton_ItemValue(VVItemsListButton, choiceIndex);
            // Here the whole row carries the position and receives the click, unlike the other
            // types, which tag an inner widget.
            view.Tag = position;

            if (convertView == null)
            {
                view.Click += ItemsList_OnClick;
            }

        } else if (vclView is LabelItem VVLabelItem)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.LVButtonSelectItem, null);

            var btnSelect = view.FindViewById<Button>(Resource.Id.btnSelection);

            btnSelect.Text = VVLabelItem.Value;
            btnSelect.Tag = position;

            if (convertView == null)
            {
                // Touch is used instead of Click so both the press and the release reach the
                // dictionary.
                btnSelect.Touch += BtnSelect_Touch;
            }

        } else if (vclView is NamedMaskedItem VVNamedItem)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Android.Resource.Layout.SimpleListItem1, null);
            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = VVNamedItem.Tag;
            view.SetOnClickListener(null);
        } else if (vclView is FormattedNumberItem VVNumberItem)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.LVMessageItem, null);
            var txvValue = view.FindViewById<TextView>(Resource.Id.txtValue);
            var txvLabel = view.FindViewById<TextView>(Resource.Id.txtLabel);

            txvLabel.Text = VVNumberItem.Label;
            float vclContextValue = VCLContextValue(VVNumberItem);

            // The value text is built from the item's own formatting of the stored value, a
            // resource string, and Format.
            txvValue.Text = VVNumberItem.FormatValue(vclContextValue) + ResourceText.GetString(860635) + VVNumberItem.Format;

            view.SetOnClickListener(null);

        } else if (vclView is NumberedDescribedItem VVDescribedItem)
        {
            view = convertView ?? LayoutInflater.FromContext(context).Inflate(Resource.Layout.LVMessageItem, null);
            view.FindViewById<TextView>(Resource.Id.txtLabel).Text = VVDescribedItem.First;
            int descriptionIndex = VCLContextIntValue(VVDescribedItem);
            view.FindViewById<TextView>(Resource.Id.txtValue).Text = DescribedItem_ItemValue(VVDescribedItem, descriptionIndex);

            view.SetOnClickListener(null);
        } else
        {
            throw new Exception(ResourceText.GetString(860637));
        }
        return view;
    }

    private float VCLContextValue(NumberedItem VVItem)
    {
        return vclContext[VVItem.Number];
    }

    /// <summary>
    /// The cast truncates toward zero: 2.7 becomes 2 and -0.5 becomes 0.
    /// </summary>
    private int VCLContextIntValue(NumberedItem VVItem)
    {
        return (int)vclContext[VVItem.Number];
    }

    /// <summary>
    /// Goes through the int cast, so a stored 0.5 reads as false and 1.5 as true.
    /// </summary>
    private bool VCLContextBoolValue(NumberedItem VVItem)
    {
        return VCLContextIntValue(VVItem) != 0;
    }

    private string[] VCLItemsListButton_ItemsSplit(DualTextItem VVItemsListButton)
    {
        return VVItemsListButton.Second.Split('\n');
    }

    private string VCLItemsListButton_ItemValue(DualTextItem VVItemsListButton, int pos)
    {
        string[] choices = VCLItemsListButton_ItemsSplit(VVItemsListButton);
        // Guards against stored indices that are negative or beyond the last line.
        if (pos >= 0 && pos < choices.Length)
            return choices[pos];
        else
            return ResourceText.GetString(860614);
    }

    private string DescribedItem_ItemValue(NumberedDescribedItem VVDescribedItem, int pos)
    {
        string[] descriptions = VVDescribedItem.Second.Split('\n');
        if (pos >= 0 && pos < descriptions.Length)
            return descriptions[pos];
        else
            return ResourceText.GetString(860602);
    }

    /// <summary>
    /// Converts the stored value to a 0 to 100 progress. The value is first clamped into MinValue
    /// to MaxValue. Example: Min 10, Max 30, stored 25 gives 100 * 15 / 20 = 75. A stored 40 is
    /// clamped to 30 and gives 100.
    /// </summary>
    private int VCLContextSeekbarValue(ScaledRangeItem VVSeekBar)
    {
        float minValue = VVSeekBar.MinValue;
        float maxValue = VVSeekBar.MaxValue;
        float currentValue = VCLContextValue(VVSeekBar);

        if (currentValue < minValue)
            currentValue = minValue;
        if (currentValue > maxValue)
            currentValue = maxValue;

        return (int)(100f * (currentValue - minValue) / (maxValue - minValue));
    }

    private void Switch_OnCheckChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
    {
        var switchButton = (Switch)sender;
        var VVSwitch = (TextItem)items[(int)switchButton.Tag];

        // Booleans are kept as 1 or 0 to fit the float dictionary.
        vclContext[VVSwitch.Number] = e.IsChecked ? 1 : 0;
        if (ValueChanged == null)
            return;
        ValueChanged(this, VVSwitch);
    }

    private void Seekbar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
    {

        var seekbar = (SeekBar)sender;
        var VVSeekbar = (ScaledRangeItem)items[(int)seekbar.Tag];

        float vvMinValue = VVSeekbar.MinValue;
        float vvMaxValue = VVSeekbar.MaxValue;

        // Inverse of VCLContextSeekbarValue. With Min 10 and Max 30, progress 75 stores 10 + 20 *
        // 75 / 100 = 25. Values written from the bar therefore lie on a grid of one hundredth of
        // the range.
        vclContext[VVSeekbar.Number] = vvMinValue + (vvMaxValue - vvMinValue) * e.Progress / 100f;

        if (ValueChanged == null)
            return;
        ValueChanged(this, VVSeekbar);
    }

    private void ItemsList_OnClick(object sender, EventArgs e)
    {
        var itemView = (View)sender;
        var VVItemsListButton = (DualTextItem)items[(int)itemView.Tag];

        string[] choices = VCLItemsListButton_ItemsSplit(VVItemsListButton);
        // The current stored index becomes the preselected entry in the dialog.
        int initialChoiceIndex = VCLContextIntValue(VVItemsListButton);

        AlertDialog.Builder builder = new AlertDialog.Builder(context);

        // Picking an entry stores its index, notifies listeners, updates the row's second line
        // through the captured itemView, and closes the dialog in one step.
        builder.SetSingleChoiceItems(choices, initialChoiceIndex, (dialogSender, choice) =>
        {
            vclContext[VVItemsListButton.Number] = choice.Which;
            if (ValueChanged != null)
                ValueChanged(this, VVItemsListButton);
            itemView.FindViewById<TextView>(Android.Resource.Id.Text2).Text = choices[choice.Which];
            ((AlertDialog)dialogSender).Dismiss();
        });
        // The negative button only closes the dialog and leaves the stored value unchanged.
        builder.SetNegativeButton(ResourceText.GetString(860606), (sender2, e2) => { });
        builder.Show();
    }

    private void BtnSelect_Touch(object sender, View.TouchEventArgs e)
    {
        // Leaving Handled false lets the button's own touch handling, such as its pressed state,
        // still run.
        e.Handled = false;
        var btnSelect = (Button)sender;
        var VVLabelItem = (LabelItem)items[(int)btnSelect.Tag];
        var action = e.Event.Action;

        // The value is 1 only while the finger is down, so the owner sees a press and a release.
        // Moves are ignored; a cancelled touch counts as a release.
        if (action == MotionEventActions.Down)
        {
            vclContext[VVLabelItem.Number] = 1f;
        } else if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
        {
            vclContext[VVLabelItem.Number] = 0f;
        } else
        {
            return;
        }

        if (ValueChanged == null)
            return;
        ValueChanged(this, VVLabelItem);
    }

    private void ButtonUp_OnClick(object sender, EventArgs e)
    {
        var button = (Button)sender;
        var VVButtonRepeat = (IntRangeItem)items[(int)button.Tag];

        // The step is applied to the truncated stored value. A step that would pass End is dropped
        // whole, not clamped. Example: End 10, Step 3, value 9 gives 12, so the press is ignored
        // and the value stays 9.
        int currentValue = (int)vclContext[VVButtonRepeat.Number];
        int maxValue = VVButtonRepeat.End;
        int step = VVButtonRepeat.Step;

        currentValue += step;
        if (currentValue > maxValue)
            return;

        vclContext[VVButtonRepeat.Number] = currentValue;
        // The label is found through the button's parent, so the up and down buttons must sit
        // directly in the row that holds txtValue.
        if (ValueChanged != null)
            ValueChanged(this, VVButtonRepeat);

        ((View)button.Parent).FindViewById<TextView>(Resource.Id.txtValue).Text = currentValue.ToString();
    }

    private void ButtonDown_OnClick(object sender, EventArgs e)
    {
        var button = (Button)sender;
        var VVButtonRepeat = (IntRangeItem)items[(int)button.Tag];

        int currentValue = (int)vclContext[VVButtonRepeat.Number];
        int minValue = VVButtonRepeat.Start;
        int step = VVButtonRepeat.Step;

        // Mirrors ButtonUp_OnClick. A step that would go below Start is ignored, so with Start 0
        // and Step 3 a value of 2 cannot decrease.
        currentValue -= step;
        if (currentValue < minValue)
            return;

        vclContext[VVButtonRepeat.Number] = currentValue;
        if (ValueChanged != null)
            ValueChanged(this, VVButtonRepeat);

        ((View)button.Parent).FindViewById<TextView>(Resource.Id.txtValue).Text = currentValue.ToString();
    }

}
