/*
 * Lets the user choose which performance measurements are selected, using a multiple-choice list
 * where row i stands for the PerfMeas value (PerfMeas)i. SetupList builds the row labels in
 * ViewDidLoad. ViewWillAppear checks rows from the saved settings. BackPressed reads the checks
 * back, then saves and raises SelectionChanged only when the selection differs.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Tools;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid.Resources;

internal class MeasurementDetailController : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.perf_measurements;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)]
    private ListView _perfMeasList { get; set; }
    private string[] _names;
    public override void Init()
    {
        base.Init();
        Title = Strings.SelectPerfMeasTitle;
    }
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        SetupList();
        _perfMeasList.SetInsetsPadding(ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
    }
    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // Checks are restored on the first push, and kept as they are when the view reappears; _names
        // is filled by SetupList in ViewDidLoad and must exist before this loop.
        if (IsMovingToParentViewController)
        {
            var selected = SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;
            for (int i = 0; i < _names.Length; i++)
            {
                var v = (PerfMeas)i;
                _perfMeasList.SetItemChecked(i, selected.Contains(v));
            }
        }
    }

    public override bool BackPressed()
    {
        var selected = SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;

        // Checked indices come out in ascending order; for example, rows 0 and 2 checked give
        // [(PerfMeas)0, (PerfMeas)2].
        var now = Enumerable.Range(0, _perfMeasList.Adapter.Count)
            .Where(i => _perfMeasList.IsItemChecked(i))
            .Select(i => (PerfMeas)i)
            .ToArray();

        // SequenceEqual compares by position, so a stored selection with the same members in
        // another order also counts as a change and is rewritten.
        if (!now.SequenceEqual(selected))
        {
            SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements = now;
            SettingsManager.Instance.Settings.Save();

            // Raised with null event args, after the save has finished.
            SelectionChanged?.Invoke(this, null);
        }

        return base.BackPressed();
    }


    public event EventHandler SelectionChanged;

    private void SetupList()
    {
        var measCount = AccelerationTestRunner.MeasureLabels.Count;
        _names = new string[measCount];
        // Row i gets the label for (PerfMeas)i, which keeps list positions matching the casts in
        // ViewWillAppear and BackPressed.
        foreach (var i in Enumerable.Range(0, measCount))
        {
            var v = (PerfMeas)i;
            _names[i] = AccelerationTestRunner.MeasureLabels[v];
        }

        // Multiple mode lets several rows stay checked at once, which SetItemChecked and
        // IsItemChecked depend on.
        _perfMeasList.ChoiceMode = ChoiceMode.Multiple;
        _perfMeasList.Adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItemMultipleChoice, Android.Resource.Id.Text1, _names);
    }
}
