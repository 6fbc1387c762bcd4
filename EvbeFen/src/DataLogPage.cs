/*
 * Lets the user start and stop a data log held by the shared SettingsManager singleton, then
 * export it. The start/stop handler flips the logging state and refreshes the widgets. The save
 * handler compresses the log, writes it to a cache file and passes that file to the share helper.
 * UpdateWidgets reads IsLogging and HasLog on each call, so the screen reflects the singleton's
 * state, including a log started before the page opened.
 */
using System;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;
using Strings = DrareTo.Droid.Resource.String;

internal class DataLogPage : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.fuel_trim_analyser;
    protected override int ToolbarId => Resource.Id.toolbar;

    [Bind(Resource.Id.areaGraph)]
    View areaGraph { get; set; }
    [Bind(Resource.Id.StatusText)]
    TextView StatusText { get; set; }
    [Bind(Resource.Id.StartStopButton)]
    Button StartStopButton { get; set; }
    [Bind(Resource.Id.SaveDataButton)]
    Button SaveDataButton { get; set; }

    public override void Init()
    {
        base.Init();
        Title = GetString(Strings.FuelTrimFormTitle);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(areaGraph, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        // set up StartStopButton OnClick
        StartStopButton.Click += delegate
        {
            // The state is read from the singleton on every click, so a log started elsewhere is
            // ended here.
            if (SettingsManager.Instance.IsLogging)
            {
                SettingsManager.Instance.EndLog();
            }
            else
            {
                SettingsManager.Instance.StartLog();
            }

            // Refreshing after the toggle keeps the labels and the save button's enabled state in
            // step with the new logging state.
            UpdateWidgets();
        };

        // set up SaveDataButton OnClick, save the log to a file and share it
        SaveDataButton.Click += delegate
        {
            var data = SettingsManager.Instance.CompressLog();

            // The file name is fixed, so each save overwrites the previous export in the cache
            // directory.
            var dataFile = Path.Combine(AppHost.AssetCacheDirectory, "Stored_Datalog.log");

            File.WriteAllBytes(dataFile, data);

            ReportSharer.ShareFileAt(Activity, "EcuTekgauge Stored Datalog", "Stored Datalog downloaded to Documents folder", dataFile);
        };

        // update widgets from the current logging state
        UpdateWidgets();
    }

    // method to update widgets from the current logging state
    private void UpdateWidgets()
    {
        if (SettingsManager.Instance.IsLogging)
        {
            StatusText.Text = GetString(Strings.StopAnalysingText);
            StartStopButton.Text = GetString(Strings.StopAnalysingText);
        }
        else
        {
            StatusText.Text = GetString(Strings.StartAnalysingText);
            StartStopButton.Text = GetString(Strings.StartAnalysingText);
        }

        // enable save button if not logging and there's already data
        SaveDataButton.Enabled = !SettingsManager.Instance.IsLogging && SettingsManager.Instance.HasLog;
    }
}
