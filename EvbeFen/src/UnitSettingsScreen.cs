/*
 * Lists the current speed, pressure and temperature units and lets the user pick a new one from a
 * single-choice dialog. LoadItems builds one name/value row per unit from the saved settings and
 * binds the rows to the list. listItems keeps the same array, so OnItemClick can map a clicked
 * position back to its row. A click is dispatched by comparing the row's string tag with
 * string-table titles. The chosen unit is then written to settings and saved, and LoadItems runs
 * again to rebuild the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Units;

internal class UnitSettingsScreen : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.list_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)]
    private ListView UnitListView { get; set; }

    /// <summary>
    /// Rows in adapter order, indexed by click position, so this array and the adapter must always
    /// be replaced together.
    /// </summary>
    private QuickListItem[] listItems;

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(97396);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(UnitListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        LoadItems();

        UnitListView.ItemClick += OnItemClick;
    }

    private void LoadItems()
    {
        UnitSettings units = SettingsManager.Instance.Settings.Units;

        // Each row's third argument repeats its label string, and OnItemClick reads item.Tag back
        // as a string to choose a dialog.
        List<QuickListItem> items = new List<QuickListItem>
            {
                new QuickListNameValue(StringTable.GetString(97379), UnitConverter.GetUnitName(units.SpeedUnit), StringTable.GetString(97379)),
                new QuickListNameValue(StringTable.GetString(97427), UnitConverter.GetUnitName(units.PressureUnit), StringTable.GetString(97427)),
                new QuickListNameValue(StringTable.GetString(97450), UnitConverter.GetUnitName(units.TemperatureUnit), StringTable.GetString(97450))
            };

        listItems = items.ToArray();
        UnitListView.Adapter = new QuickListAdapter(Activity, listItems);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
    {
        QuickListItem item = listItems[itemClickEventArgs.Position];
        // The as cast yields null when the tag is not a string.
        string title = item.Tag as string;

        if (title == StringTable.GetString(97502))
        {
            Unit[] speedUnits = new[] { Unit.Kph, Unit.Mph };
            string[] unitNames = speedUnits.Select(u => UnitConverter.GetUnitName(u)).ToArray();
            // Array.IndexOf returns -1 when the saved unit is not in this array, and a checked
            // index of -1 opens the dialog with no option selected.
            int index = Array.IndexOf(speedUnits, SettingsManager.Instance.Settings.Units.SpeedUnit);

            ShowChoiceDialog(StringTable.GetString(97502), unitNames, index, (which) =>
            {
                // which is a position in unitNames, which has the same order as speedUnits, so it
                // indexes straight back into the array; for example, tapping the second name
                // stores Unit.Mph.
                SettingsManager.Instance.Settings.Units.SpeedUnit = speedUnits[which];
                SettingsManager.Instance.Settings.Save();
                // Reloading rebuilds listItems and the adapter, so the row shows the new unit
                // name.
                LoadItems();
            });
        }
        else if (title == StringTable.GetString(90923))
        {
            Unit[] pressureUnits = new[] { Unit.Bar, Unit.Psi, Unit.HPa };
            string[] unitNames = pressureUnits.Select(u => UnitConverter.GetUnitName(u)).ToArray();
            int index = Array.IndexOf(pressureUnits, SettingsManager.Instance.Settings.Units.PressureUnit);

            ShowChoiceDialog(StringTable.GetString(90923), unitNames, index, (which) =>
            {
                SettingsManager.Instance.Settings.Units.PressureUnit = pressureUnits[which];
                SettingsManager.Instance.Settings.Save();
                LoadItems();
            });
        }
        else if (title == StringTable.GetString(90914))
        {
            Unit[] temperatureUnits = new[] { Unit.Celsius, Unit.Farenheit };
            string[] unitNames = temperatureUnits.Select(u => UnitConverter.GetUnitName(u)).ToArray();
            int index = Array.IndexOf(temperatureUnits, SettingsManager.Instance.Settings.Units.TemperatureUnit);

            ShowChoiceDialog(StringTable.GetString(90914), unitNames, index, (which) =>
            {
                SettingsManager.Instance.Settings.Units.TemperatureUnit = temperatureUnits[which];
                SettingsManager.Instance.Settings.Save();
                LoadItems();
            });
        }
    }

    /// <summary>
    /// index is the preselected option, and onSelected receives the position of the tapped option.
    /// </summary>
    private void ShowChoiceDialog(string title, string[] options, int index, Action<int> onSelected)
    {
        var builder = new AlertDialog.Builder(Activity)
            .SetTitle(title)
            .SetSingleChoiceItems(options, index, (sender, args) =>
            {
                ((AlertDialog)sender).Dismiss();
                onSelected(args.Which);
            })
            .SetNegativeButton(StringTable.GetString(91071), (sender, args) => { });

        builder.Create().Show();
    }
}
