/*
 * Runs a timed screen that counts down from Seconds while a background thread checks every 500 ms
 * whether the vehicle is still reachable. If the countdown reaches zero first, Cancelled is
 * raised. If the vehicle stops answering while the countdown is still running, the countdown stops
 * and a poll timer checks for the interface, raising Failed once it is missing. The button or back
 * key raises Completed instead. The shared finished flag lets at most one of the three events
 * fire, and DeInit stops all timers and joins the worker.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class CountdownScreen : HudViewControllerBase {
	private DelayedTask countdownTimer;
	private DelayedTask pollTimer;
	private int remainingSeconds;
	private bool stopRequested;
	private Thread workerThread = null;
	private bool acknowledged = false;
	/// <summary>
	/// Set by whichever outcome fires first and never cleared, so later outcomes return early and
	/// the button stays disabled.
	/// </summary>
	private bool finished = false;
	protected override int LayoutId { get { return Resource.Layout.npbkiefvetdi; } }
	[Bind(Resource.Id.npbkiefvetdk)]
	private View RootView { get; set; }
	[Bind(Resource.Id.npbkiefvetdg)]
	private Button ActionButton { get; set; }
	[Bind(Resource.Id.npbkiefvetdl)]
	private TextView CountdownLabel { get; set; }
	public int Seconds { get; set; }
		
	public event EventHandler Completed;
	public event EventHandler Cancelled;
	public event EventHandler Failed;
		
	public override void Init() {
		base.Init();
		this.Title = StringTable.GetString(99911);
		Trace.TraceInformation(string.Format(
			StringTable.GetString(99954),
			(object)Seconds));
	}
		
	public override void DeInit() {
		StopCountdown();
		StopWorker();
		StopInterfacePolling();
		base.DeInit();
	}
		
	public override void ViewDidLoad() {
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(RootView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
		CountdownLabel.Text = "";
		ActionButton.Click += OnActionButtonClick;
		UpdateButton();
	}
		
	public override void ViewDidAppear(bool animated){
		base.ViewDidAppear(animated);
			
		// Starts the worker and countdown only when the screen is being pushed, not when it
		// reappears after being covered.
		if (IsMovingToParentViewController) {
			StartWorker();
			StartCountdown();
		}
	}
		
	public override bool BackPressed() {
		// Returns true so the back key always ends the screen through Finish, which raises
		// Completed unless an outcome already fired.
		Finish();
		return true;
	}
		
	private void WaitForVehicleWorker() {
		// Wait until the vehicle stops responding or a stop is requested.
		while (SettingsManager.Instance.IsVehicleReachable() && !stopRequested) {
			Thread.Sleep(500);
		}
			
		// A null countdownTimer means the countdown already ended or Finish ran, so no switch to
		// interface polling happens then.
		if (!stopRequested && (countdownTimer != null)) {
			// Posts to the main thread because OnVehicleGone changes the label and the timers.
			AppHost.RunOnMainThread(OnVehicleGone);
		}
	}

	private void OnVehicleGone()
	{
		StopCountdown();
		StartInterfacePolling();
	}

	private void StartCountdown() {
		this.remainingSeconds = Seconds;
		CountdownLabel.Text = this.remainingSeconds.ToString();
		this.countdownTimer = DelayedTask.CreateOnce(TimeSpan.FromSeconds(1.0), OnCountdownTick);
	}
		
	private void StopCountdown() {
		if (this.countdownTimer != null) {
			this.countdownTimer.Cancel();
			this.countdownTimer = null;
		}
	}
		
	private void StartInterfacePolling() {
		CountdownLabel.Text = StringTable.GetString(100042);
		pollTimer = DelayedTask.CreateOnce(TimeSpan.FromSeconds(1.0), OnPollTick);
	}
		
	private void StopInterfacePolling() {
		if (pollTimer != null) {
			pollTimer.Cancel();
			pollTimer = null;
		}
	}
		
	private void StartWorker() {
		if (workerThread == null) {
			workerThread = new Thread(WaitForVehicleWorker);
			// Cleared before Start so a stop from an earlier run does not end the new loop at
			// once.
			stopRequested = false;
			workerThread.Start();
		}
	}
		
	private void StopWorker() {
		if (workerThread != null) {
			stopRequested = true;
			// Blocks the caller until the loop notices the flag, which can take up to one 500 ms
			// sleep.
			workerThread.Join();
			workerThread = null;
		}
	}
		
	private void OnCountdownTick(DelayedTask task) {
		remainingSeconds--;
		CountdownLabel.Text = remainingSeconds.ToString();
			
		// With Seconds of 1, the first tick shows 0, stops the worker and the countdown, and
		// raises Cancelled.
		if (0 == remainingSeconds) {
			StopWorker();
			StopCountdown();
			RaiseCancelled();
		}
	}
		
	private void OnPollTick(DelayedTask task) {
		if (!SettingsManager.Instance.HasInterface) {
			StopInterfacePolling();
			Trace.TraceInformation(StringTable.GetString(100092));
			RaiseFailed();
		}
	}
		
	private void OnActionButtonClick(object sender, EventArgs e) {
		Finish();
	}
		
	private void Finish() {
		if (acknowledged)
			return;
			
		if (finished)
			return;
					
		finished = true;
			
		StopInterfacePolling();
		Trace.TraceInformation(StringTable.GetString(99673));
		StopCountdown();
		StopWorker();
		acknowledged = true;
		UpdateButton();
			
		if (this.Completed != null)
			this.Completed(this, null);

	}
		
	private void RaiseCancelled() {
		if (finished)
			return;
			
		finished = true;
		UpdateButton();
			
		if (this.Cancelled != null)
			this.Cancelled(this, null);
	}

	private void RaiseFailed() {
		if (finished)
			return;
			
		finished = true;
		UpdateButton();
			
		if (this.Failed != null)
			this.Failed(this, null);
	}

	private void UpdateButton() {
		ActionButton.Enabled = !finished;
	}
}
