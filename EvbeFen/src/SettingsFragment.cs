/*
 * Shows and edits a single Threshold as a short settings list. ViewDidLoad builds rows from the
 * Threshold's value and type, adds a flash-screen switch for alarms, and hooks row taps. A tap
 * opens an alert dialog, and a small state object passes the dialog's result back to OnValueChosen
 * or OnTypeChosen. Those write to the Threshold and rebuild the list. Setting must be assigned
 * before the view loads, because BuildList dereferences it.
 */
using System;
using System.Text;
using System.Collections.Generic;

internal class SettingsFragment : HudViewControllerBase {
    /// <summary>
    /// Rows currently shown, in adapter order. OnItemClick indexes this by tapped position, so
    /// BuildList replaces it together with the adapter.
    /// </summary>
    private EvbeFen.Android.QuickListItem[] items;
    private Android.Widget.ListView itemListView;
    private Threshold setting;
    private Android.Graphics.Color accentColor;
    private Android.Graphics.Color secondaryColor2;
    protected override int LayoutId {
        get {
            return Resource.Layout.list_screen;
        }
    }
    protected override int ToolbarId {
        get {
            return Resource.Id.screen_toolbar;
        }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
    private Android.Widget.ListView ItemListView {
        get {
            return itemListView;
        }
        set {
            itemListView = value;
        }
    }
    public Threshold Setting {
        get {
            return setting;
        }
        set {
            setting = value;
        }
    }
    public Android.Graphics.Color AccentColor {
        get {
            return accentColor;
        }
        set {
            accentColor = value;
        }
    }
    public Android.Graphics.Color SecondaryColor2 {
        get {
            return secondaryColor2;
        }
        set {
            secondaryColor2 = value;
        }
    }
    public override void Init() {
        base.Init();
        Title = StringTable.GetString(126082);
    }
    public override void ViewDidLoad() {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(ItemListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        BuildList();
        // Subscribed once, after the first BuildList. Later rebuilds only swap the adapter, so the
        // handler stays attached to the same list view.
        ItemListView.ItemClick += OnItemClick;
    }
    private void BuildList() {
        string valueText;
        {
            // A null Value is shown as a fixed string-table text instead of a number.
            valueText = Setting.Value == null ? StringTable.GetString(126194) : Setting.Value.ToString();
        }
        string typeText;
        Android.Graphics.Color typeColor;
        // Only Alarm and WarmingUp are handled, and any other type throws, so no list is built for
        // it. Each type also picks the colour shown beside its label.
        switch (Setting.Type) {
            case ThresholdType.Alarm: {
                typeText = StringTable.GetString(119772);
                typeColor = AccentColor;
                break;
            }
            case ThresholdType.WarmingUp: {
                typeText = StringTable.GetString(119330);
                typeColor = SecondaryColor2;
                break;
            }
            default: {
                throw new System.Exception(StringTable.GetString(119383));
            }
        }
        // Row order is value first, type second and the optional switch third; OnItemClick reads
        // rows back from items at these positions.
        System.Collections.Generic.List<EvbeFen.Android.QuickListItem> list = new System.Collections.Generic.List<EvbeFen.Android.QuickListItem>();
        list.Add(new EvbeFen.Android.QuickListNameValue(StringTable.GetString(119415), valueText, StringTable.GetString(119415)));
        list.Add(new EvbeFen.Android.QuickListNameValueColor(StringTable.GetString(119468), typeText, typeColor, StringTable.GetString(119468)));
        // The flash-screen switch exists only for alarms. Changing the type to WarmingUp drops the
        // row on the next rebuild but leaves FlashScreen as it was.
        if (Setting.Type == ThresholdType.Alarm) {
            list.Add(new EvbeFen.Android.QuickListSwitch(StringTable.GetString(119540), Setting.FlashScreen, OnFlashScreenChanged));
        }
        items = list.ToArray();
        ItemListView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, items);
    }
    private void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e) {
        // Dispatch is by the row's Tag string, not by position. A row whose tag matches neither
        // entry, such as the switch, does nothing.
        string tag = (string)items[e.Position].Tag;
        if (tag == StringTable.GetString(119105)) {
            ShowNumberDialog(StringTable.GetString(119152), Setting.Value, OnValueChosen);
        } else if (tag == StringTable.GetString(119157)) {
            ShowTypeDialog(StringTable.GetString(119136), Setting.Type, OnTypeChosen);
        }
    }
    private void ShowNumberDialog(string title, System.Nullable<float> currentValue, System.Action<System.Nullable<float>> onValueChosen) {
        NumberInputState state = new NumberInputState();
        state.inputField = new Android.Widget.EditText(Activity);
        // A null value leaves the field empty, and OnConfirm maps empty text back to null.
        if (currentValue != null) {
            state.inputField.Text = currentValue.Value.ToString();
        }
        {
            state.onValueChosen = onValueChosen;
            // Signed decimal input lets the keyboard accept values such as -2.5.
            state.inputField.InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber;
        }
        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
        // The dialog cannot be cancelled, so only a button closes it. The negative button's empty
        // delegate just dismisses it without any callback.
        builder.SetTitle(title).SetCancelable(false).SetView(state.inputField).SetPositiveButton(StringTable.GetString(119185), state.OnConfirm).SetNegativeButton(StringTable.GetString(119182), delegate { }).Show();
    }
    private void ShowTypeDialog(string title, ThresholdType currentType, System.Action<ThresholdType> onChoiceSelected) {
        ChoiceState state = new ChoiceState();
        state.onChoiceSelected = onChoiceSelected;
        string[] choices = {StringTable.GetString(119175), StringTable.GetString(119169)};
        // The preselected index is the enum's integer value, so the two choice strings must stay
        // in the same order as the ThresholdType values they stand for.
        int selected = (int) Setting.Type;
        Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
        builder.SetTitle(title).SetCancelable(false).SetSingleChoiceItems(choices, selected, state.OnChoiceClick).SetNegativeButton(StringTable.GetString(118817), delegate { }).Show();
    }
    public SettingsFragment() {
    }
    private void OnFlashScreenChanged(object sender, bool isChecked) {
        // No rebuild here, since the switch already shows its new state.
        Setting.FlashScreen = isChecked;
    }
    private void OnValueChosen(System.Nullable<float> value) {
        Setting.Value = value;
        // Rebuilding is what makes the new value visible, because the list does not observe the
        // Threshold.
        BuildList();
    }
    private void OnTypeChosen(ThresholdType type) {
        Setting.Type = type;
        BuildList();
    }
    private sealed class NumberInputState {
        public Android.Widget.EditText inputField;
        public System.Action<System.Nullable<float>> onValueChosen;
        public NumberInputState() {
        }
        internal void OnConfirm(object sender, Android.Content.DialogClickEventArgs e) {
            // Empty text clears the value by reporting null. Text that float.TryParse rejects,
            // such as "abc", reports nothing and leaves the Threshold unchanged. Parsing follows
            // the current culture.
            if (inputField.Text == "") {
                onValueChosen(null);
            } else {
                float value;
                if (float.TryParse(inputField.Text, out value)) {
                    onValueChosen(value);
                }
            }
        }
    }
    private sealed class ChoiceState {
        public System.Action<ThresholdType> onChoiceSelected;
        public ChoiceState() {
        }
        internal void OnChoiceClick(object sender, Android.Content.DialogClickEventArgs e) {
            ((Android.App.AlertDialog) sender).Dismiss();
            onChoiceSelected((ThresholdType) e.Which);
        }
    }
}
