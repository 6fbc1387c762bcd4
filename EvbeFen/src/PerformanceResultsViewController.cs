/*
 * Shows the results of an acceleration measurement and lets the user start or cancel a run, then
 * save or share its results. Init binds to the current session as an AccelerationTestRunner and
 * subscribes to its state changes, which update the status text and can play a sound. The compare
 * button starts StartCompare, which awaits the runner, or cancels it if a run is in progress.
 * SetStatus is the single place that redraws the text columns, buttons and status from the fields,
 * so every state change ends by calling it. Save writes a log of the current results. Share
 * renders them as a PNG and hands the image to a chooser.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Content;

using EvbeFen.Android.Viewtiful;
using EvbeFen.Tools;
using AndroidX.Core.Content;

internal class PerformanceResultsViewController : HudViewControllerBase
{
	/// <summary>
	/// Measurements to run and display; index i gives row i in both text columns. Read from
	/// settings in Init and again in ReloadSelection.
	/// </summary>
	PerfMeas[] selected_measurements;
	/// <summary>
	/// Latest results. It is null before any run, and it is cleared when a run starts or the
	/// selection changes, which hides save and share.
	/// </summary>
	PerfResults r;

	/// <summary>
	/// True while StartCompare is in progress. It flips the button to its cancel label, shows the
	/// status views and hides save and share.
	/// </summary>
	bool compare_lock;
	/// <summary>
	/// Last state seen from the runner, kept so a transition into Waiting can be detected.
	/// </summary>
	AccelerationTestRunner.RunState run_state;
	CancellationTokenSource cts;

	/// <summary>
	/// Reset after each completed run and set after a successful save, so the save button is
	/// disabled until new results exist.
	/// </summary>
	bool saved;
	MediaPlayer about_sound, finish_sound;

	/// <summary>
	/// Set when the pushed detail screen reports a changed selection. ViewWillAppear consumes it.
	/// </summary>
	bool options_menu_active;

	protected override int LayoutId
		=> Resource.Layout.perf_results;

	protected override int ToolbarId
		=> Resource.Id.screen_toolbar;

	protected override int OptionsMenuId
		=> Resource.Menu.perf_results_menu;

	[Bind(Resource.Id.content_view)]
	View compare_view { get; set; }

	[Bind(Resource.Id.AccelSave)]
	Button save_button { get; set; }

	[Bind(Resource.Id.AccelShare)]
	Button share_button { get; set; }

	[Bind(Resource.Id.retry_button)]
	Button compare_button { get; set; }

	[Bind(Resource.Id.AccelStatusDetails)]
	TextView status_details_textview { get; set; }

	[Bind(Resource.Id.status_text)]
	TextView status_textview { get; set; }

	[Bind(Resource.Id.AccelSelected)]
	TextView selected_graphs_tv { get; set; }

	[Bind(Resource.Id.AccelValues)]
	TextView calc_graphs_tv { get; set; }

	AccelerationTestRunner Runner { get; set; }

	public override void Init()
	{
		base.Init ();

		Title = "Performance Analysis";

		// The cast goes through object, so a session of any other type fails only at run time with
		// an InvalidCastException.
		Runner = (AccelerationTestRunner)(object)SettingsManager.Instance.CurrentSession;
		Runner.StateChanged += Runner_StateChanged;
		// MediaPlayer.Create can return null, which is why the players are later used with ?. They
		// are released in DeInit.
		about_sound = MediaPlayer.Create (Activity, 2131755008);
		finish_sound = MediaPlayer.Create (Activity, 2131755009);
		SetKeepScreenOn (true);

		selected_measurements = SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;
	}

	public override void DeInit()
	{
		// Unsubscribing first ensures no state callback tries to play a player that is released
		// next.
		Runner.StateChanged -= Runner_StateChanged;
		SetKeepScreenOn (false);
		about_sound?.Release ();
		about_sound = null;
		finish_sound?.Release ();
		finish_sound = null;

		base.DeInit ();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad ();

		InsetsExtensions.SetInsetsPadding (compare_view, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		save_button.Click += Save_button_Click;
		share_button.Click += Share_button_Click;
		compare_button.Click += Compare_button_Click;

		SetStatus ();
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear (animated);

		// Results are only discarded when the selection actually changed on the pushed screen.
		// Returning without a change keeps them.
		if (options_menu_active)
		{
			options_menu_active = false;
			ReloadSelection ();
		}
	}

	public override bool CreateOptionsMenu(IMenu menu)
	{
		if (IsBackBlocked)
		{
			return false;
		}

		return base.CreateOptionsMenu (menu);
	}

	public override bool OptionsItemSelected(IMenuItem item)
	{
		if (item.ItemId == Resource.Id.action_settings)
		{
			MeasurementDetailController pvc = new MeasurementDetailController ();

			NavigationController.PushViewController (pvc, true);

			// The handler only sets a flag, so the reload waits until this screen is visible
			// again.
			pvc.SelectionChanged += Pvc_PerfSelectorPushed;

			return true;
		}

		return base.OptionsItemSelected (item);
	}

	private void Pvc_PerfSelectorPushed (object sender, EventArgs args)
	{
		options_menu_active = true;
	}

	void Runner_StateChanged(object sender, AccelerationTestRunner.RunState e)
	{
		// The sound plays only on a move from Accelerating or Reached into Waiting. For example,
		// Accelerating→Waiting plays it, but Starting→Waiting does not.
		if (e == AccelerationTestRunner.RunState.Waiting)
		{
			if (run_state == AccelerationTestRunner.RunState.Accelerating ||
				run_state == AccelerationTestRunner.RunState.Reached)
			{
				PlayAboutSound ();
			}
		}

		run_state = e;
		SetStatus ();
	}

	void SetMeasurementTexts()
	{
		int count = selected_measurements.Length;

		string [] strs = new string[count];
		for (int i = 0; i < count; i++)
			strs[i] = AccelerationTestRunner.MeasureLabels [selected_measurements[i]];
		selected_graphs_tv.Text = String.Join ("\n", strs);

		string[] str2s = new string[count];
		for (int i = 0; i < count; i++)
		{
			PerfMeas m = selected_measurements[i];
			str2s[i] = AccelerationTestRunner.FormatResult (m, r);
		}
		calc_graphs_tv.Text = String.Join ("\n", str2s);
	}

	void SetStatus()
	{
		SetMeasurementTexts ();

		// When a finished run has results, save and share are visible. During a run they are
		// Invisible, which keeps their layout space.
		bool no_results = r == null || r.IsEmpty;

		save_button.Visibility = !no_results && !compare_lock ? ViewStates.Visible : ViewStates.Invisible;
		save_button.Enabled = !saved;
		share_button.Visibility = !no_results && !compare_lock ? ViewStates.Visible : ViewStates.Invisible;

		status_details_textview.Visibility = compare_lock ? ViewStates.Visible : ViewStates.Invisible;
		status_textview.Visibility = compare_lock ? ViewStates.Visible : ViewStates.Invisible;

		// A state without a case leaves the previous text and colour unchanged.
		switch (run_state)
		{
			case AccelerationTestRunner.RunState.Starting:
				status_textview.Text = "";
				status_textview.SetTextColor (SecondaryColor);
				break;
			case AccelerationTestRunner.RunState.Accelerating:
				status_textview.Text = StringTable.GetString (111686);
				status_textview.SetTextColor (SecondaryColor);
				break;
			case AccelerationTestRunner.RunState.Reached:
				status_textview.Text = StringTable.GetString (111788);
				status_textview.SetTextColor (SecondaryColor);
				break;
			case AccelerationTestRunner.RunState.Waiting:
				status_textview.Text = StringTable.GetString (111778);
				status_textview.SetTextColor (SecondaryColor);
				break;
			case AccelerationTestRunner.RunState.Aborted:
				status_textview.Text = StringTable.GetString (111825);
				status_textview.SetTextColor (Android.Graphics.Color.Red);
				break;
		}

		compare_button.Text = compare_lock ? StringTable.GetString (113493) : StringTable.GetString (113501);

		// Rebuilds the menu so CreateOptionsMenu re-checks IsBackBlocked.
		InvalidateOptionsMenu ();
	}

	async Task StartCompare()
	{
		// Clearing and locking before the first redraw hides save and share and switches the
		// button label before anything is awaited.
		r = null;
		compare_lock = true;
		SetStatus ();
		cts = new CancellationTokenSource ();

		try
		{
			// This is set without a redraw; the runner's StateChanged events drive the display
			// from here.
			run_state = AccelerationTestRunner.RunState.Starting;

			Runner.LogParams = SettingsManager.Instance.GetLogParams (SettingsManager.Instance.CurrentVehicle.EcmEntry);

			r = await Runner.MeasureAsync (selected_measurements, cts.Token);

			saved = false;

			// The sound is skipped when the run was cancelled. If MeasureAsync throws, r stays
			// null and the message is shown.
			if (!cts.IsCancellationRequested)
			{
				PlayCompleteSound ();
			}
		}
		catch (Exception e)
		{
			ShowError (e.Message);
		}

		// This is reached after both success and failure, so the button always returns to its
		// start label.
		compare_lock = false;

		SetStatus ();
	}

	void CancelCompare()
	{
		// Called only while compare_lock is true, and StartCompare creates cts in the same
		// synchronous step that sets the lock.
		cts.Cancel ();
	}

	void PlayAboutSound()
	{
		about_sound?.Start ();
	}

	void PlayCompleteSound()
	{
		finish_sound?.Start ();
	}

	private void Save_button_Click(object sender, EventArgs e)
	{
		try
		{
			SettingsManager c = SettingsManager.Instance;
			Dictionary<string, string> v = LogFiles.BuildSettingsMap (c.CurrentVehicle, c.ItemStates, c.ReadValue, c.ItemNames, c.HasDemoVehicle);
			string model = SettingsManager.Instance.DisplayVehicleModel;

			LogFiles.WritePerfLog (model, v, r);

			// Disables save until the next run produces new results.
			saved = true;
			SetStatus ();

			ShowSuccess (StringTable.GetString (113526));
		}
		catch (Exception ex)
		{
			ShowError (ex.Message);
		}
	}

	private void Share_button_Click(object sender, EventArgs e)
	{
		// The results become name/value pairs, drawn as a PNG table titled with the vehicle's
		// display name.
		NameValueCollection values = AccelerationTestRunner.ToNameValues (r);
		string title = SettingsManager.Instance.CurrentVehicle.DisplayName;

		TableImageRenderer renderer = new TableImageRenderer ();
		byte[] pngBytes = renderer.RenderTableImage (values, title);

		// The name is a prefix, then the current time formatted with the invariant culture, then a
		// suffix, so each share gets its own cache file.
		string file_name = StringTable.GetString (113620)
			+ DateTime.Now.ToString (StringTable.GetString (113640), CultureInfo.InvariantCulture)
			+ StringTable.GetString (113216);
		string path = Path.Combine (AppHost.AssetCacheDirectory, file_name);

		File.WriteAllBytes (path, pngBytes);

		// A content URI from the FileProvider lets the receiving app read the cached file without
		// a direct file path.
		var uri = FileProvider.GetUriForFile (Activity, "com.evbefen.drareto.fileProvider", new Java.IO.File (path));
		Intent i = new Intent (Intent.ActionSend);
		i.PutExtra (Intent.ExtraStream, uri);
		i.SetType ("image/*");
		var chooserIntent = Intent.CreateChooser (i, "Share");
		StartActivity (chooserIntent);
	}

	private void Compare_button_Click(object sender, EventArgs e)
	{
		if (!compare_lock)
		{
			// The task is not awaited; StartCompare catches its own exceptions and releases the
			// lock itself.
			TaskExtensions.Forget (StartCompare ());
		}
		else
		{
			CancelCompare ();
		}
	}

	void ReloadSelection()
	{
		selected_measurements = SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements;
		// The old results belong to the previous selection, so they are dropped rather than shown
		// against new labels.
		r = null;
		SetStatus ();
	}
}
