/*
 * Lists one row for each entry in PerfRunner.MeasurementNames as a multi-choice list, checks the
 * rows saved in logging preferences, and writes the checked set back when the user presses back. A
 * row's position is also its PerfMeas value, so rows and saved values match by index. The result
 * is Ok only when the selection changed and was saved, and Canceled otherwise.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using EvbeFen.Tools;
using DrareTo.Droid;

[Activity (Label = "Measurements")]
class MeasurementsActivity : PresenterActivity
{
	ListView measurementsListView;

	protected override void OnCreate (Bundle savedInstanceState)
	{
		base.OnCreate (savedInstanceState);

		// Returns before any view is set up when the launch is redirected.
		if (IsLaunchRedirected)
			return;

		SetContentView (Resource.Layout.layout_updateafr);

		SetActionBar (FindViewById<Toolbar> (Resource.Id.toolbar2));

		measurementsListView = FindViewById<ListView> (Resource.Id.listView1);

		PopulateMeasurements ();
	}

	void PopulateMeasurements ()
	{
		var selectedMeasurements = LoggingPreferencesManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;

		int count = PerfRunner.MeasurementNames.Count;

		var availableMeasArr = new string[count];

		for (int i = 0; i < count; i++) {

			// The row index is used as the PerfMeas value, so row 0 shows the name keyed by value
			// 0.
			var measurement = (PerfMeas)i;

			availableMeasArr [i] = PerfRunner.MeasurementNames [measurement];
		}

		ListView lv = measurementsListView;

		lv.ChoiceMode = ChoiceMode.Multiple;

		lv.Adapter = new ArrayAdapter (this,
			Android.Resource.Layout.SimpleListItemMultipleChoice, Android.Resource.Id.Text1, availableMeasArr);

		// Saved preferences set the checks only on a fresh start.
		if (!IsFreshStart)
			return;

		for (int j = 0; j < availableMeasArr.Length; j++)
		{
			var availableMeas = (PerfMeas)j;

			lv.SetItemChecked (j, selectedMeasurements.Contains(availableMeas));
		}
	}

	public override void OnBackPressed ()
	{
		var selected = LoggingPreferencesManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;

		// Checked positions come out in ascending order, so checked rows 0 and 2 give [0, 2].
		var newSelected = Enumerable.Range (0, measurementsListView.Adapter.Count).Where (this.IsMeasurementChecked).Select (eoj => (PerfMeas)eoj).ToArray ();

		// SequenceEqual compares order, so the same members saved in a different order count as a
		// change and are saved again.
		if (!newSelected.SequenceEqual(selected))
		{
			LoggingPreferencesManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements = newSelected;

			LoggingPreferencesManager.Instance.Settings.Save ();

			SetResult (Result.Ok);
		}
		else
		{
			SetResult (Result.Canceled);
		}

		base.OnBackPressed ();
	}

	bool IsMeasurementChecked (int position)
	{
		return measurementsListView.IsItemChecked (position);
	}
}
