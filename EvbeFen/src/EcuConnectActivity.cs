/*
 * Launcher screen where the user picks a vehicle connection and hands the chosen device string to
 * MainActivity. OnCreate applies launch guards (task root, first run, single instance), then wires
 * the buttons. OnStart resets any device or session held by the shared LoggingPreferencesManager
 * singleton and registers the USB permission receiver. The connect path runs ToButtonClick, then
 * FillThemeList, then SetBluetooth; SetBluetooth either calls SetDeviceString directly or waits
 * for a USB permission broadcast, which reaches OnUsbConnected. While loading, a repeating
 * countdown toggles the main content's visibility.
 */
#pragma warning disable 1591
using System;
using System.Diagnostics.CodeAnalysis;

[Android.App.Activity ( Label = "ECU Connect", MainLauncher = true, Icon = "@mipmap/ic_launcher")]
class EcuConnectActivity: PresenterActivity
{
	/// <summary>
	/// Request code sent with the enable intent in ToButtonClick and matched in OnActivityResult.
	/// </summary>
	const int REQUEST_ENABLE_BT = 0;
	/// <summary>
	/// Static, so all instances in the process share it. It goes up on each fresh create and down
	/// in OnDestroy only when finishing, so a value above one means another instance is still
	/// alive.
	/// </summary>
	static int ActivityCount=0;
	/// <summary>
	/// Exists only between OnStart and OnStop; it is null otherwise.
	/// </summary>
	UsbPermissionReceiver usbReceiver;
	Android.Views.View layoutMainContent;
	Android.Widget.TextView labelFirstStart;
	private Android.Views.View LayoutMainContent
	{
		get
		{
			return layoutMainContent;
		}

		set
		{
			layoutMainContent = value;
		}
	}
	private Android.Widget.TextView LabelFirstStart
	{
		get
		{
			return labelFirstStart;
		}

		set
		{
			labelFirstStart = value;
		}
	}

	protected override void OnCreate(Android.OS.Bundle savedInstanceState)
	{

		base.OnCreate(savedInstanceState);

		if (IsFreshStart)
		{
			ActivityCount+=1;
			System.Diagnostics.Trace.TraceInformation(string.Format( ResourceText.GetString(849035),this.Intent));
			System.Diagnostics.Trace.TraceInformation(string.Format( ResourceText.GetString(849071),this.PackageManager.GetLaunchIntentForPackage(this.PackageName)));
			// Referrer is only read on API 22 (LollipopMr1) and above, where Activity exposes it.
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.LollipopMr1)
				{
					System.Diagnostics.Trace.TraceInformation(string.Format( ResourceText.GetString(849031),this.Referrer));
				}
			System.Diagnostics.Trace.TraceInformation(string.Format( ResourceText.GetString(849013),this.TaskId));
			// A non-root instance finishes and returns before any layout or handler is set up.
			if(!IsTaskRoot)
			{
				System.Diagnostics.Trace.TraceWarning(ResourceText.GetString(848992));
				Finish();
				return;
			}
			// The flag is cleared and saved before leaving, so the next launch skips this branch;
			// this instance finishes and tuner selection opens instead.
			if(LoggingPreferencesManager.Instance.Settings.IsFirstRun)
			{
				LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
				LoggingPreferencesManager.Instance.Settings.Save();
				Finish();
				StartTunerSelection();
				return;
			}
			// The count was already incremented above, so a value over 1 means another unfinished
			// instance exists.
			if(ActivityCount>1)
			{
				System.Diagnostics.Trace.TraceError(ResourceText.GetString(848967));
				throw new Exception (ResourceText.GetString(848943));
			}
		}

		// Set our view from the "main" layout resource
		SetContentView (Resource.Layout.ecuconnectactivity);
		
		// Toolbar will now take on default actionbar characteristics
		SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
		LayoutMainContent= FindViewById<Android.Views.View>(Resource.Id.LayoutMainContent);
		LabelFirstStart = FindViewById<Android.Widget.TextView>(Resource.Id.LabelFirstStart);
		FindViewById<Android.Widget.Button>(Resource.Id.ButtonConnect).Click += ToButtonClick;
		FindViewById<Android.Widget.Button>(Resource.Id.ButtonFiles).Click += OnFilesClick;
		FindViewById<Android.Widget.Button>(Resource.Id.ButtonDealerLocator).Click += OnDealerLocatorClick;
		// Must follow SetContentView because it looks up the dealer locator button.
		CheckGooglePlayServices ();
		// Removed in OnDestroy, so the handler stays attached while the activity is stopped too.
		LoggingPreferencesManager.Instance.Changed += OnSessionChanged;
	}
	protected override void OnStart ()
	{
		base.OnStart ();
		FindViewById(Resource.Id.LabelDemoMode).Visibility = LoggingPreferencesManager.Instance.IsDemoVehicle ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
		// Each time the screen becomes visible, any loaded device is unloaded and any open session
		// is disconnected.
		if(LoggingPreferencesManager.Instance.HasDevice) 
		{
			LoggingPreferencesManager.Instance.Unload ();
		}
		if(LoggingPreferencesManager.Instance.HasSession) 
		{
			LoggingPreferencesManager.Instance.Disconnect ();
		}
		// listen on the usb receiver:
		usbReceiver = new UsbPermissionReceiver ();
		usbReceiver.PermissionResponse += OnUsbConnected; 
		// Paired with UnregisterReceiver in OnStop, so USB permission answers are only handled
		// while started.
		RegisterReceiver (usbReceiver, new Android.Content.IntentFilter (ResourceText.GetString(849405)));
		UpdateViews ();
	}
	protected override void OnStop ()
	{
		if (usbReceiver != null) 
		{
			UnregisterReceiver (usbReceiver);
			usbReceiver.PermissionResponse -= OnUsbConnected; 
			usbReceiver = null;
		}
		// The next OnStart calls UpdateViews, which restarts the countdown if loading is still
		// true.
		StopCountdown ();

		base.OnStop ();
	}
	protected override void OnDestroy ()
	{		
		// when the user exits, we reset the start count
		if (IsFinishing)
			ActivityCount-=1;
		LoggingPreferencesManager.Instance.Changed -= OnSessionChanged;
		base.OnDestroy ();
	} 
	public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
	{
		MenuInflater.Inflate (Resource.Menu.ecuconnectactivity, menu);
		return base.OnCreateOptionsMenu (menu);
	}

	public override bool OnOptionsItemSelected (Android.Views.IMenuItem item)
	{
		if (item.ItemId == Resource.Id.MenuSettings) 
		{
			StartActivityOnce (typeof(SettingsActivity));
			return true;
		}
		return base.OnOptionsItemSelected (item);
	}

	protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
	{
		switch (requestCode) 
		{
		case REQUEST_ENABLE_BT:
			// Any result other than Ok leaves the screen unchanged.
			if (resultCode == Android.App.Result.Ok) 
			{
				FillThemeList ();
			}
			break;
		}
	}
	#region ConnectBt
	void ToButtonClick(object sender, EventArgs e)
	{
		var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
		// Demo mode skips the Bluetooth check, and a null adapter also counts as enabled, so the
		// list is still shown.
		var enabled = LoggingPreferencesManager.Instance.IsDemoVehicle || (adapter?.IsEnabled ?? true);
		if (!enabled) 
		{
			StartActivityOnce (new Android.Content.Intent(ResourceText.GetString(849383)), REQUEST_ENABLE_BT);
		} else
		{
			FillThemeList ();
		}
	}
	#endregion ConnectBt
	#region BtSync bluetooth sync
	private void FillThemeList()		
	{
		var posmenu = new Android.App.AlertDialog.Builder (this);
		posmenu.SetTitle (ResourceText.GetString(849335));
		string[] posarray = LoggingPreferencesManager.Instance.GetAvailableNames ();
		// With no names, a dialog offers to open the settings screen; with exactly one, it is used
		// with no picker.
		if (posarray.Length==0)
		{
			new Android.App.AlertDialog.Builder (this)
				.SetMessage (ResourceText.GetString(849310))
				.SetPositiveButton (ResourceText.GetString(849258), ((x,y) => {
					OnAndroidBeamClick();
				}))
				.SetNegativeButton (ResourceText.GetString(849247), ((x,y) => {//cancel
				}))
				.Create ().Show ();
			return;
		}
		if (posarray.Length==1)
		{
			SetBluetooth (posarray [0]);
			return;
		}
		// The click handler indexes the original posarray by position, so CountAndSelect's result
		// must keep the same order and length.
		posmenu.SetItems (VehicleSessionBase<DrareTo.Settings>.CountAndSelect (posarray), ((o, n) => SetBluetooth (posarray[n.Which])));
		posmenu.Show ();
	}
	void OnFilesClick(object sender, EventArgs e)
	{
		StartActivityOnce (typeof(FileListActivity));
	}
	void OnDealerLocatorClick(object sender, EventArgs e)
	{
		StartActivityOnce (typeof(DealerLocatorActivity));
	}
	void SetBluetooth (string devicestring)
	{
		// Strings with this prefix take the USB permission path; all others go straight to
		// SetDeviceString.
		if (devicestring.StartsWith (ResourceText.GetString(849236), StringComparison.Ordinal)) 
		{
			Android.App.PendingIntent pi = null;
			// The first four characters are dropped to get the name passed to FindDevice.
			var usbString = devicestring.Substring (4);
			Android.Hardware.Usb.UsbManager usbMan = null;
			Android.Hardware.Usb.UsbDevice usbDevice = null;
			pi = Android.App.PendingIntent.GetBroadcast (this, 0, new Android.Content.Intent (ResourceText.GetString(849227)), 0);
			usbMan= (Android.Hardware.Usb.UsbManager)GetSystemService (ResourceText.GetString(849205));
			usbDevice = UsbDeviceSession.FindDevice (this, usbString);
			// Without permission, the request goes out with pi, and the answer arrives through
			// usbReceiver at OnUsbConnected.
			if (!usbMan.HasPermission (usbDevice))
			{
				usbMan.RequestPermission (usbDevice, pi);
			} else
			{
				SetDeviceString (devicestring);
			}
		}
		else		
		{
			SetDeviceString (devicestring);
		}
	}
	/// <summary>
	/// Shows the main screen and tells it which device should be used
	/// </summary>
	void SetDeviceString (string s)
	{
		var settingsActivity = new Android.Content.Intent (this, typeof(MainActivity));
		// MainActivity receives the device string as an intent extra.
		settingsActivity.PutExtra (ResourceText.GetString(849193), s);
		StartActivityOnce (settingsActivity);
	}
	void OnAndroidBeamClick(object o=null, EventArgs e=null)
	{
		var tosettings = new Android.Content.Intent (ResourceText.GetString(849191));
		// A null result means no activity handles the action, so nothing is started.
		if (tosettings.ResolveActivity (PackageManager) == null)
			return;
		StartActivityOnce (tosettings);
	}
	void CheckGooglePlayServices ()
	{
		if (Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (this)!=Android.Gms.Common.ConnectionResult.Success) 
		{
			FindViewById (Resource.Id.ButtonDealerLocator).Visibility = Android.Views.ViewStates.Gone;
		}
	}
	void UpdateViews()
	{
		// Demo mode never shows the loading state, even while IsLoading is true.
		var loading = LoggingPreferencesManager.Instance.IsLoading && !LoggingPreferencesManager.Instance.IsDemoVehicle;
		// The label and the main content share one visibility while loading; the countdown then
		// toggles only the content.
		LabelFirstStart.Visibility = loading ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
		LayoutMainContent.Visibility = loading ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
		if (loading) 
		{
			EnsureCountdown();
		} else
		{
			StopCountdown();
		}
		ExitWatcher.StartExitWatch();
	}
	/// <summary>
	/// Starts the countdown, unless it is already running
	/// </summary>
	void EnsureCountdown()
	{
		if (!IsTimerRunning) 
		{
			// OnCountdownFinished calls this again, so the toggling repeats until StopCountdown
			// runs.
			StartCountdown (1000, 1000);
		} 
	}
	void StopCountdown()
	{
		if (IsTimerRunning) 
		{
			CancelCountdown ();
		}
	}
	protected override void OnCountdownFinished()
	{
		// Visible becomes Invisible; any other state (Invisible or Gone) becomes Visible.
		LayoutMainContent.Visibility = LayoutMainContent.Visibility == Android.Views.ViewStates.Visible ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;
		EnsureCountdown();
	}
	void OnSessionChanged(object o, EventArgs e)
	{
		// Acts only when MainActivity is in the foreground and PasscodeActivity is not unlocked.
		if (!MainActivity.IsForeground || PasscodeActivity.IsUnlocked)
			return;
		var intent = new Android.Content.Intent (this, typeof(EcuConnectActivity));
		// ClearTop with SingleTop removes activities above an existing instance of this screen and
		// reuses it rather than creating another.
		intent.SetFlags (Android.Content.ActivityFlags.SingleTop | Android.Content.ActivityFlags.ClearTop);
		StartActivity (intent);
	}
	void OnUsbConnected (object o, UsbPermissionEventArgs e)
	{
		// A denied request does nothing, and the screen stays as it is.
		if (e.Granted) 
		{
			SetDeviceString (ResourceText.GetString(850683) + e.Device.DeviceName);
		}
	}
	void StartTunerSelection()
	{
		var intent = new Android.Content.Intent (this, typeof(TunerSelectionActivity));
		// Zero animation resource ids give a transition with no custom animation.
		var options = Android.App.ActivityOptions.MakeCustomAnimation (this, 0, 0).ToBundle ();
		StartActivityOnce (intent, options);
	}
	#endregion BtSync
}
#pragma warning restore 1591
