/*
 * Shows an Android screen listing the current speed, pressure and temperature unit settings and
 * lets the user change each one through a single-choice dialog. OnCreate sets up the list, and
 * RefreshList rebuilds its rows and adapter from the shared LoggingPreferencesManager settings.
 * OnItemClick maps the clicked row's tag to a fixed set of units, and a chosen unit is written
 * into the settings, shown in the list, then saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Widget;

using DrareTo.Droid;
using EvbeFen.Android;
using EvbeFen.Units;

[Activity (Label = "Units")]
class UnitsActivity : PresenterActivity
{
    /// <summary>
    /// Kept so OnItemClick can map a clicked position back to its row; it is replaced on every
    /// RefreshList, so positions match the current adapter.
    /// </summary>
    QuickListItem[] items;
    ListView listView;

    protected override void OnCreate (Bundle savedInstanceState)
    {
        base.OnCreate (savedInstanceState);

        // When the base activity has redirected the launch, the method returns before any layout
        // is inflated, so listView stays null.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.Units);

        SetActionBar(FindViewById<Toolbar> (Resource.Id.toolbar));

        listView = FindViewById<ListView> (Resource.Id.quickSettingsFeatureList);
        listView.ItemClick += OnItemClick;
        RefreshList();
    }
    
    void RefreshList ()
    {
        var list = new List<QuickListItem>();
        var units = LoggingPreferencesManager.Instance.Settings.Units;

        // The third argument is the tag that OnItemClick compares against, so it must match those
        // strings exactly.
        list.Add(new QuickListNameValue("Speed Units", UnitSettingsConverter.GetUnitName(units.SpeedUnit), "Speed Units"));
        list.Add(new QuickListNameValue("Pressure Units", UnitSettingsConverter.GetUnitName(units.PressureUnit), "Pressure Units"));
        list.Add(new QuickListNameValue("Temperature Units", UnitSettingsConverter.GetUnitName(units.TemperatureUnit), "Temperature Units"));

        items = list.ToArray();

        // A new adapter is built on every refresh instead of updating the old one.
        listView    .Adapter    = new QuickListAdapter (this, items);
    }

    void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
    {
        var item = items [e.Position];
        var tag = item.Tag as string;
        
        if (tag == "Speed Units")
        {
            var speedUnits = new Unit[] { Unit.Kph, Unit.Mph };
            var speedNames = speedUnits.Select (i => UnitSettingsConverter.GetUnitName (i)).ToArray ();

            // If the saved unit is neither Kph nor Mph, IndexOf gives -1, and the dialog opens
            // with no item checked.
            var selected = Array.IndexOf(speedUnits, LoggingPreferencesManager.Instance.Settings.Units.SpeedUnit);

            ShowChoiceDialog ("Speed Units", speedNames, selected, (index) => {

                // The settings are updated first, the list is rebuilt to show the new name, and
                // only then is the change saved.
                LoggingPreferencesManager.Instance.Settings.Units.SpeedUnit = speedUnits [index];

                RefreshList ();

                LoggingPreferencesManager.Instance.Settings.Save ();
            });
        }

        if (tag == "Pressure Units")
        {
            var pressureUnits = new Unit[] { Unit.Bar, Unit.Psi, Unit.HPa };
            var pressureNames = pressureUnits.Select (i => UnitSettingsConverter.GetUnitName (i)).ToArray ();

            var selected = Array.IndexOf(pressureUnits, LoggingPreferencesManager.Instance.Settings.Units.PressureUnit);

            ShowChoiceDialog ("Pressure Units", pressureNames, selected, (index) => {

                LoggingPreferencesManager.Instance.Settings.Units.PressureUnit = pressureUnits [index];

                 RefreshList ();

                LoggingPreferencesManager.Instance.Settings.Save ();
            });
        }

        if (tag == "Temperature Units")
        {
            var temperatureUnits = new Unit[] { Unit.Celsius, Unit.Farenheit };
            var temperatureNames = temperatureUnits.Select (i => UnitSettingsConverter.GetUnitName (i)).ToArray ();

            var selected = Array.IndexOf(temperatureUnits, LoggingPreferencesManager.Instance.Settings.Units.TemperatureUnit);

            ShowChoiceDialog ("Temperature Units", temperatureNames, selected, (index) => {

                LoggingPreferencesManager.Instance.Settings.Units.TemperatureUnit = temperatureUnits [index];

                 RefreshList ();

                LoggingPreferencesManager.Instance.Settings.Save ();
            });
        }
    }

    /// <summary>
    /// Tapping a choice dismisses the dialog and passes its index to onSelected. Cancel closes the
    /// dialog and changes nothing.
    /// </summary>
    void ShowChoiceDialog (string title, string[] choices, int selected, Action<int> onSelected)
    {
        new AlertDialog.Builder(this)
            .SetTitle(title)
            .SetSingleChoiceItems(choices, selected, (s, e) => {

                ((AlertDialog)s).Dismiss();

                onSelected (e.Which);
            })
            .SetNegativeButton("Cancel", (s, e) => {})
            .Create ().Show ();
    }
}
