/*
 * Drives an Android passcode screen as a state machine of fragments. PasscodeActivity only
 * forwards UI callbacks to its nested PasscodeFlow presenter. The presenter picks the first
 * fragment from the intent's mode and pushes pin-entry or countdown fragments onto the back stack.
 * It routes each entered passcode by the tag of the topmost fragment. Passcode checks and storage
 * go through LoggingPreferencesManager.Instance, whose session is opened on demand. Countdown
 * ticks from the activity advance a confirm-and-lockout sequence that ends by returning to pin
 * entry or exiting.
 */
using Android.App;
using Android.OS;
using System;
using System.Threading;
using System.Threading.Tasks;
using Trace = System.Diagnostics.Trace;

[Activity(Label = "Passcode")]
internal class PasscodeActivity : PresenterActivity
{
	/// <summary>
	/// Static, so every activity sees one flag; it is set true in OnFirstCreate and false again in
	/// OnFinalDestroy.
	/// </summary>
	private static bool _isUnlocked;

	public static bool IsUnlocked
	{
		get
		{
			return _isUnlocked;
		}
		private set
		{
			_isUnlocked = value;
		}
	}

	/// <summary>
	/// Each forwarding method below casts Presenter to PasscodeFlow, so that cast relies on this
	/// value.
	/// </summary>
	protected override Type PresenterType
	{
		get
		{
			return typeof(PasscodeFlow);
		}
	}

	/// <summary>
	/// Each public method here hands its sender straight to the presenter; the Start methods there
	/// begin async work without awaiting it.
	/// </summary>
	public void VerifyPasscode(object sender)
	{
		((PasscodeFlow)Presenter).StartVerify(sender);
	}

	public void ShowUnlock(object sender)
	{
		((PasscodeFlow)Presenter).StartShowUnlock(sender);
	}

	public void ProcessCommand(object sender, string passcode)
	{
		((PasscodeFlow)Presenter).HandleCommand(sender, passcode);
	}

	public void ConfirmPasscode(object sender)
	{
		((PasscodeFlow)Presenter).StartConfirm(sender);
	}

	public void ExitPasscode(object sender)
	{
		((PasscodeFlow)Presenter).StartExit(sender);
	}

	public void ResetPasscode(object sender)
	{
		((PasscodeFlow)Presenter).StartReset(sender);
	}

	/// <summary>
	/// The active step is kept as a fragment tag string rather than a field, so HandleCommand,
	/// OnCountdownTick and OnCountdownFinished all branch on CurrentFragmentTag.
	/// </summary>
	private class PasscodeFlow : ActivityHostBase<PasscodeActivity>
	{
		private const int MaxInputLength = 10;

		private string _interfaceName;
		/// <summary>
		/// Fixed in OnFirstCreate. It chooses the first fragment and, after the second lockout,
		/// whether the stored passcode is discarded.
		/// </summary>
		private PasscodeStage _stage;
		private string _tag;
		/// <summary>
		/// Set by ConfirmAsync and cleared by ExitAsync or by the last lockout step; while it is
		/// true, Back is swallowed.
		/// </summary>
		private bool _isBusy;
		/// <summary>
		/// Holds the first of the two matching entries in HandleCreateEntry; null means the next
		/// entry counts as the first.
		/// </summary>
		private string _firstEntry;
		/// <summary>
		/// _delayTask, _delayCancellation and _delayCompleted belong to the background reopen
		/// started by StartLockoutDelay. _delayCompleted turns true only after OpenAsync succeeds.
		/// </summary>
		private Task _delayTask;
		private CancellationTokenSource _delayCancellation;
		private bool _delayCompleted;
		/// <summary>
		/// True while the reset flow still expects the current passcode to be checked;
		/// HandleChangeEntry clears it once GetVehicleInfo returns NotFound.
		/// </summary>
		private bool _verifyExisting;

		/// <summary>
		/// Returns the top back-stack entry name, or, with an empty back stack, the tag last passed
		/// to ShowFragment. It is null if ShowFragment has not run.
		/// </summary>
		string CurrentFragmentTag
		{
			get
			{
				var fm = Activity.SupportFragmentManager;
				int count = fm.BackStackEntryCount;
				if (count > 0)
					return fm.GetBackStackEntryAt(count - 1).Name;

				return _tag;
			}
		}

		protected override void OnFirstCreate()
		{
			base.OnFirstCreate();

			// A missing or unknown mode throws below, so the intent must carry one of the three
			// expected modes.
			_interfaceName = Activity.Intent.Extras.GetString(ResourceText.GetString(856774));
			string mode = Activity.Intent.Extras.GetString(ResourceText.GetString(856756));

			if (mode == ResourceText.GetString(856751))
				_stage = PasscodeStage.Create;
			else if (mode == ResourceText.GetString(856731))
				_stage = PasscodeStage.Unlock;
			else if (mode == ResourceText.GetString(856713))
				_stage = PasscodeStage.Reset;
			else
				throw new Exception(ResourceText.GetString(856710));

			PasscodeActivity.IsUnlocked = true;
		}

		protected override void OnCreateWithState(Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);

			Activity.SetContentView(Resource.Layout.passcode);

			// The content view is set on every creation, but the initial fragment is added only
			// when IsFreshStart is true.
			if (!Activity.IsFreshStart)
				return;

			switch (_stage)
			{
				case PasscodeStage.Unlock:
					ShowFragment(new SecondPageFragment(), ResourceText.GetString(856677));
					break;
				case PasscodeStage.Create:
					ShowFragment(new FirstPageFragment(), ResourceText.GetString(856677));
					break;
				case PasscodeStage.Reset:
					ShowFragment(CreatePinEntryFragment(), ResourceText.GetString(856643));
					break;
			}
		}

		protected override void OnFinalDestroy()
		{
			PasscodeActivity.IsUnlocked = false;
			base.OnFinalDestroy();
		}

		/// <summary>
		/// Returning true consumes Back. Nothing happens while busy or while progress shows;
		/// otherwise the top pushed fragment is popped. False is returned only when the back stack
		/// is empty.
		/// </summary>
		public override bool HandleBackPressed()
		{
			if (_isBusy)
				return true;

			if (Activity.IsProgressShown)
				return true;

			var fm = Activity.SupportFragmentManager;
			if (fm.BackStackEntryCount > 0)
			{
				fm.PopBackStack();
				return true;
			}

			return false;
		}

		#region Template Methods

		public void StartVerify(object sender)
		{
			TaskExtensions.Forget(VerifyAsync());
		}

		public void StartShowUnlock(object sender)
		{
			TaskExtensions.Forget(ShowUnlockAsync());
		}

		/// <summary>
		/// The unlock pin screen goes to HandleVerifyEntry, the screen pushed by VerifyAsync goes
		/// to HandleCreateEntry, and the reset screen goes to HandleChangeEntry. Any other tag
		/// drops the input.
		/// </summary>
		public void HandleCommand(object sender, string passcode)
		{
			string tag = CurrentFragmentTag;
			if (tag == null)
				return;

			if (tag == ResourceText.GetString(857666))
				HandleVerifyEntry(sender, passcode);
			else if (tag == ResourceText.GetString(857768))
				HandleCreateEntry(sender, passcode);
			else if (tag == ResourceText.GetString(856643))
				HandleChangeEntry(sender, passcode);
		}

		public void StartConfirm(object sender)
		{
			TaskExtensions.Forget(ConfirmAsync());
		}

		public void StartExit(object sender)
		{
			TaskExtensions.Forget(ExitAsync(false));
		}

		public void StartReset(object sender)
		{
			TaskExtensions.Forget(ExitAsync(false));
		}

		#endregion

		#region Passcode Entry

		/// <summary>
		/// Used at Reset start and at the end of the lockout. When CheckWritable is true, the user
		/// must first enter the current passcode with the action button hidden; otherwise entries
		/// go straight to creating a new one.
		/// </summary>
		private AndroidX.Fragment.App.Fragment CreatePinEntryFragment()
		{
			var fragment = new PinEntryFragment();
			fragment.Title = ResourceText.GetString(857075);

			if (LoggingPreferencesManager.Instance.CheckWritable())
			{
				fragment.Subtitle = ResourceText.GetString(857059);
				fragment.ActionButtonHidden = true;
				_verifyExisting = true;
			}
			else
			{
				fragment.Subtitle = ResourceText.GetString(857044);
				_verifyExisting = false;
			}

			return fragment;
		}

		/// <summary>
		/// NotFound stores the entered passcode for the interface, saves it and finishes with
		/// Result.Ok. Found rejects the entry with a vibration and a cleared pin. Any exception
		/// pops to the root fragment, is reported, and its message is shown.
		/// </summary>
		private void HandleVerifyEntry(object sender, string passcode)
		{
			var fragment = (PinEntryFragment)sender;
			try
			{
				if (!LoggingPreferencesManager.Instance.HasSession)
					LoggingPreferencesManager.Instance.Open(_interfaceName);

				switch (LoggingPreferencesManager.Instance.GetVehicleInfo(passcode))
				{
					case LookupResult.NotFound:
						LoggingPreferencesManager.Instance.Settings.SetInterfacePasscode(_interfaceName, passcode);
						LoggingPreferencesManager.Instance.Settings.Save();
						Activity.SetResult(Result.Ok);
						Activity.Finish();
						break;
					case LookupResult.Found:
						VibrateDevice();
						fragment.Subtitle = ResourceText.GetString(857017);
						fragment.ResetPin();
						break;
					// Digit input stays off for a 10 s countdown ticking each 1 s; OnCountdownFinished
					// turns input back on when it ends.
					case LookupResult.Ambiguous:
						VibrateDevice();
						fragment.Subtitle = ResourceText.GetString(856987);
						fragment.ResetPin();
						fragment.DigitInputEnabled = false;
						Activity.StartCountdown(10000, 1000);
						break;
				}
			}
			catch (Exception ex)
			{
				PopToRoot();
				Diagnostics2.ReportException(ex, null);
				Activity.ShowErrorMessage(ex.Message);
			}
		}

		private async Task VerifyAsync()
		{
			if (!await CheckAvailabilityAsync())
			{
				ShowUnavailable();
				return;
			}

			// Clearing this makes the pushed screen start a fresh two-entry creation.
			_firstEntry = null;

			var fragment = new PinEntryFragment()
			{
				Title = ResourceText.GetString(857754),
				Subtitle = ResourceText.GetString(857737)
			};
			PushFragment(fragment, ResourceText.GetString(857768));
		}

		private async Task ShowUnlockAsync()
		{
			if (!await CheckAvailabilityAsync())
			{
				ShowUnavailable();
				return;
			}

			var fragment = new PinEntryFragment()
			{
				Title = ResourceText.GetString(857707),
				Subtitle = ResourceText.GetString(857688),
				ActionButtonHidden = true
			};
			PushFragment(fragment, ResourceText.GetString(857666));
		}

		private async Task ConfirmAsync()
		{
			if (!await CheckAvailabilityAsync())
			{
				ShowUnavailable();
				return;
			}

			Trace.TraceInformation(ResourceText.GetString(857654));

			// From here Back stays blocked until the flag is cleared.
			_isBusy = true;
			var fragment = new TextStateFragment()
			{
				DisplayText = ResourceText.GetString(858091)
			};
			PushFragment(fragment, ResourceText.GetString(857604));
			// This is a 30 s confirmation window in 1 s ticks, and OnCountdownTick updates the text
			// on each tick.
			Activity.StartCountdown(30000, 1000);
		}

		/// <summary>
		/// For example, entering 1234 and then 1243 vibrates and asks again, with 1234 still kept.
		/// A following 1234 then selects it, stores it as the interface passcode and finishes with
		/// Result.Ok.
		/// </summary>
		private void HandleCreateEntry(object sender, string passcode)
		{
			var fragment = (PinEntryFragment)sender;
			try
			{
				if (_firstEntry == null)
				{
					_firstEntry = passcode;
					fragment.Subtitle = ResourceText.GetString(856933);
					fragment.ResetPin();
				}
				else if (passcode == _firstEntry)
				{
					if (!LoggingPreferencesManager.Instance.HasSession)
						LoggingPreferencesManager.Instance.Open(_interfaceName);

					LoggingPreferencesManager.Instance.SelectVehicle(passcode);
					LoggingPreferencesManager.Instance.Settings.SetInterfacePasscode(_interfaceName, passcode);
					LoggingPreferencesManager.Instance.Settings.Save();
					Activity.SetResult(Result.Ok);
					Activity.Finish();
				}
				else
				{
					VibrateDevice();
					fragment.Subtitle = ResourceText.GetString(856884);
					fragment.ResetPin();
				}
			}
			catch (Exception ex)
			{
				PopToRoot();
				Diagnostics2.ReportException(ex, null);
				Activity.ShowErrorMessage(ex.Message);
			}
		}

		/// <summary>
		/// Without a pending check this is plain creation. With one, NotFound accepts the check,
		/// shows the action button and sends later entries to HandleCreateEntry. Found and
		/// Ambiguous act as in HandleVerifyEntry but with their own messages.
		/// </summary>
		private void HandleChangeEntry(object sender, string passcode)
		{
			var fragment = (PinEntryFragment)sender;

			if (!_verifyExisting)
			{
				HandleCreateEntry(sender, passcode);
				return;
			}

			switch (LoggingPreferencesManager.Instance.GetVehicleInfo(passcode))
			{
				case LookupResult.NotFound:
					_verifyExisting = false;
					fragment.ActionButtonHidden = false;
					fragment.Subtitle = ResourceText.GetString(856274);
					fragment.ResetPin();
					break;
				case LookupResult.Found:
					VibrateDevice();
					fragment.Subtitle = ResourceText.GetString(856240);
					fragment.ResetPin();
					break;
				case LookupResult.Ambiguous:
					VibrateDevice();
					fragment.Subtitle = ResourceText.GetString(856210);
					fragment.ResetPin();
					fragment.DigitInputEnabled = false;
					Activity.StartCountdown(10000, 1000);
					break;
			}
		}

		#endregion

		#region UI

		/// <summary>
		/// Makes the fragment the root. The whole back stack is popped synchronously, including its
		/// bottom entry, before the replace. The tag goes into _tag because a root fragment has no
		/// back-stack name.
		/// </summary>
		private void ShowFragment(AndroidX.Fragment.App.Fragment fragment, string tag)
		{
			if (Activity.SupportFragmentManager.BackStackEntryCount != 0)
			{
				string name = Activity.SupportFragmentManager.GetBackStackEntryAt(0).Name;
				Activity.SupportFragmentManager.PopBackStackImmediate(name, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);
			}

			Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.FragmentContainer, fragment, tag).Commit();
			_tag = tag;
		}

		/// <summary>
		/// The back-stack entry is named by the tag, which is what CurrentFragmentTag reads and
		/// what Back pops.
		/// </summary>
		private void PushFragment(AndroidX.Fragment.App.Fragment fragment, string tag)
		{
			Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.FragmentContainer, fragment, tag).AddToBackStack(tag).Commit();
		}

		/// <summary>
		/// Pops asynchronously down to and including the bottom entry, so the root fragment from
		/// ShowFragment shows again.
		/// </summary>
		private void PopToRoot()
		{
			if (Activity.SupportFragmentManager.BackStackEntryCount == 0)
				return;

			string name = Activity.SupportFragmentManager.GetBackStackEntryAt(0).Name;
			Activity.SupportFragmentManager.PopBackStack(name, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);
		}

		private void ShowUnavailable()
		{
			Activity.ShowErrorMessage(ResourceText.GetString(856156));
		}

		/// <summary>
		/// Vibrates for 200 ms. API 26 and up use a VibrationEffect one-shot at default amplitude;
		/// older versions use the plain duration overload.
		/// </summary>
		private void VibrateDevice()
		{
			var vibrator = (Vibrator)Activity.GetSystemService(ResourceText.GetString(856117));
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				vibrator.Vibrate(VibrationEffect.CreateOneShot(200L, VibrationEffect.DefaultAmplitude));
			else
				vibrator.Vibrate(200L);
		}

		#endregion

		#region Session

		/// <summary>
		/// Returns true at once when a session exists. EndBatch sits in finally, so it runs even
		/// when OpenAsync throws. A failure is reported and returns false, and callers then show
		/// the unavailable message.
		/// </summary>
		private async Task<bool> CheckAvailabilityAsync()
		{
			if (LoggingPreferencesManager.Instance.HasSession)
				return true;

			try
			{
				Activity.ShowProgress(ResourceText.GetString(858092), -1);
				LoggingPreferencesManager.Instance.BeginBatch();
				try
				{
					await LoggingPreferencesManager.Instance.OpenAsync(_interfaceName);
				}
				finally
				{
					LoggingPreferencesManager.Instance.EndBatch();
				}

				Activity.HideProgress();
				return true;
			}
			catch (Exception ex)
			{
				Activity.HideProgress();
				Diagnostics2.ReportException(ex, null);
				return false;
			}
		}

		private void StartLockoutDelay()
		{
			// Reset before the new task starts, so OnCountdownTick never acts on an earlier
			// delay's result.
			_delayCompleted = false;
			_delayCancellation = new CancellationTokenSource();
			_delayTask = RunLockoutDelayAsync();
		}

		/// <summary>
		/// Retries every 5 s until OpenAsync succeeds, swallowing other exceptions. Cancelling the
		/// delay ends the loop without setting _delayCompleted. The batch stays open for the whole
		/// loop.
		/// </summary>
		private async Task RunLockoutDelayAsync()
		{
			LoggingPreferencesManager.Instance.BeginBatch();

			while (true)
			{
				try
				{
					await Task.Delay(5000, _delayCancellation.Token);
					await LoggingPreferencesManager.Instance.OpenAsync(_interfaceName);
					_delayCompleted = true;
					break;
				}
				catch (TaskCanceledException)
				{
					break;
				}
				catch (Exception)
				{
				}
			}

			LoggingPreferencesManager.Instance.EndBatch();
		}

		private async Task CancelLockoutDelayAsync()
		{
			_delayCancellation.Cancel();
			// Awaiting after cancelling makes sure EndBatch has run before the caller goes on.
			await _delayTask;
		}

		/// <summary>
		/// Once started, _delayTask stays set, so every later exit cancels and awaits it; awaiting
		/// a finished task returns at once. force adds an error message and comes only from
		/// countdown endings.
		/// </summary>
		private async Task ExitAsync(bool force)
		{
			Activity.CancelCountdown();

			if (_delayTask != null)
			{
				Activity.ShowProgress(null, -1);
				await CancelLockoutDelayAsync();
				Activity.HideProgress();
			}

			PopToRoot();
			_isBusy = false;

			if (force)
				Activity.ShowErrorMessage(ResourceText.GetString(858074));
		}

		#endregion

		#region Countdown

		protected override void OnCountdownFinished()
		{
			string tag = CurrentFragmentTag;
			if (tag == null)
				return;

			// On the pin screens, the end of the 10 s block re-enables digits.
			if (tag == ResourceText.GetString(857666) || tag == ResourceText.GetString(856643))
			{
				((PinEntryFragment)Activity.SupportFragmentManager.FindFragmentByTag(tag)).DigitInputEnabled = true;
				return;
			}

			// On the confirm, lockout or second countdown screens, reaching the end means the step
			// did not advance in time, so the flow is forced to exit.
			if (tag == ResourceText.GetString(857604)
				|| tag == ResourceText.GetString(856478)
				|| tag == ResourceText.GetString(856453)
				|| tag == ResourceText.GetString(856424))
			{
				TaskExtensions.Forget(ExitAsync(true));
			}
		}

		/// <summary>
		/// Advances the sequence confirm, lockout, second countdown, second lockout. Countdown
		/// screens stop early only when IsValid turns false. Lockout screens tick every 10 s for up
		/// to 60 s and move on once the background reopen has completed.
		/// </summary>
		protected override void OnCountdownTick(int millisecondsRemaining)
		{
			string tag = CurrentFragmentTag;
			if (tag == null)
				return;

			if (tag == ResourceText.GetString(857604))
			{
				// Integer division truncates, so 29500 ms shows as 29.
				int seconds = millisecondsRemaining / 1000;
				((TextStateFragment)Activity.SupportFragmentManager.FindFragmentByTag(tag)).DisplayText = seconds.ToString();

				if (LoggingPreferencesManager.Instance.IsValid())
					return;

				Activity.CancelCountdown();
				Trace.TraceInformation(ResourceText.GetString(856415));
				LoggingPreferencesManager.Instance.Disconnect();
				Trace.TraceInformation(ResourceText.GetString(856386));
				// The 60 s countdown below bounds how long the lockout screen waits for this
				// reopen.
				StartLockoutDelay();
				var fragment = new ThirdPageFragment();
				PushFragment(fragment, ResourceText.GetString(856478));
				Activity.StartCountdown(60000, 10000);
			}
			else if (tag == ResourceText.GetString(856478))
			{
				if (!_delayCompleted)
					return;

				Trace.TraceInformation(ResourceText.GetString(856353));
				Activity.CancelCountdown();
				LoggingPreferencesManager.Instance.ResetProfile();
				Trace.TraceInformation(ResourceText.GetString(856331));
				var fragment = new TextStateFragment()
				{
					DisplayText = ResourceText.GetString(856342)
				};
				PushFragment(fragment, ResourceText.GetString(856453));
				Activity.StartCountdown(10000, 1000);
			}
			else if (tag == ResourceText.GetString(856453))
			{
				int seconds = millisecondsRemaining / 1000;
				((TextStateFragment)Activity.SupportFragmentManager.FindFragmentByTag(tag)).DisplayText = seconds.ToString();

				if (LoggingPreferencesManager.Instance.IsValid())
					return;

				Activity.CancelCountdown();
				Trace.TraceInformation(ResourceText.GetString(856415));
				LoggingPreferencesManager.Instance.Disconnect();
				Trace.TraceInformation(ResourceText.GetString(856386));
				StartLockoutDelay();
				var fragment = new ThirdPageFragment();
				PushFragment(fragment, ResourceText.GetString(856424));
				Activity.StartCountdown(60000, 10000);
			}
			else if (tag == ResourceText.GetString(856424))
			{
				if (!_delayCompleted)
					return;

				Trace.TraceInformation(ResourceText.GetString(856353));
				Activity.CancelCountdown();

				// If CheckWritable is still true after the second lockout, the flow exits with the
				// error. Otherwise Reset discards the stored passcode and goes back to pin entry,
				// and other stages return to the first page.
				if (LoggingPreferencesManager.Instance.CheckWritable())
				{
					TaskExtensions.Forget(ExitAsync(true));
					return;
				}

				if (_stage == PasscodeStage.Reset)
				{
					LoggingPreferencesManager.Instance.Settings.DiscardInterfacePasscode(_interfaceName);
					LoggingPreferencesManager.Instance.Settings.Save();
					ShowFragment(CreatePinEntryFragment(), ResourceText.GetString(857817));
				}
				else
				{
					ShowFragment(new FirstPageFragment(), ResourceText.GetString(857804));
				}

				// Releases the Back block set in ConfirmAsync.
				_isBusy = false;
			}
		}

		#endregion

		private enum PasscodeStage
		{
			Create = 0,
			Unlock = 1,
			Reset = 2,
		}
	}
}
