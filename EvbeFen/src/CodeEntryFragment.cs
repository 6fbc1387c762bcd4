/*
 * A code-entry screen that saves a typed code as the vehicle, then either finds a Bluetooth device
 * by name or renames a known device. The receiver raises DeviceFound and OnDeviceFound sets
 * deviceFound, which DiscoverDeviceAsync polls while ConnectAsync awaits it. On success the screen
 * raises DeviceSelected and pops itself. If no device is found it sets waitingForPairing, and
 * CompatActivityOnRestart then pops the screen once the connector lists the device. PageKey must
 * be set before the screen appears, because ViewWillAppear and ConnectAsync both parse it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using AndroidX.AppCompat.App;
using Android.Content.Res;

class CodeEntryFragment : HudViewControllerBase {
	/// <summary>
	/// Created once per screen; its handler is hooked in Init, and it is registered and
	/// unregistered as the view attaches and detaches.
	/// </summary>
	readonly BluetoothDeviceReceiver deviceReceiver = new BluetoothDeviceReceiver();
	/// <summary>
	/// pendingDeviceName is the full name checked on restart, while searchedDeviceName is the
	/// shorter module name compared with discovered names.
	/// </summary>
	string pendingDeviceName = null, searchedDeviceName, pageKey;
	/// <summary>
	/// deviceFound is written by OnDeviceFound and read by the polling loop. waitingForPairing
	/// keeps back navigation blocked and turns on the restart check.
	/// </summary>
	bool deviceFound = false, waitingForPairing = false;
	string savedStatusText;
	bool savedStatusVisible, savedInputEnabled, savedSettingsVisible;
	const string DevicePrefix = "LANSAVEX-";

	protected override int LayoutId { get { return Resource.Layout.code_entry_screen; } }
	protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }

	[Bind (Resource.Id.content_view)] Android.Views.View ContentRoot { get; set; }
	[Bind (Resource.Id.code_input)] EditText CodeInput { get; set; }
	[Bind (Resource.Id.connect_code_button)] Button ConnectButton { get; set; }
	[Bind (Resource.Id.empty_text_view_2)] TextView StatusText { get; set; }
	[Bind (Resource.Id.action_button)] Button SettingsButton { get; set; }

	/// <summary>
	/// The cast throws InvalidCastException if the transport is not a DeviceConnector.
	/// </summary>
	DeviceConnector Connector { get { return (DeviceConnector) SettingsManager.Instance.Transport; } }
	public string PageKey { get { return pageKey; } set { pageKey = value; } }
	public event EventHandler<string> DeviceSelected;

    public override void Init () {
		base.Init ();
		Title = StringTable.GetString (84575);
		deviceReceiver.DeviceFound += OnDeviceFound;
	}

    public override void ViewDidAttachToActivity () {
		var intentFilter = new IntentFilter (StringTable.GetString (84592));
		// This must stay paired with UnregisterReceiver on detach, since Android throws when
		// unregistering a receiver that is not registered.
		Activity.RegisterReceiver (deviceReceiver, intentFilter);
		base.ViewDidAttachToActivity ();
	}

    public override void ViewWillDetachFromActivity () {
		Activity.UnregisterReceiver (deviceReceiver);
		base.ViewWillDetachFromActivity ();
	}

    public override void ViewDidLoad () {
		base.ViewDidLoad ();

		UpdateConnectButton ();
		CodeInput.TextChanged += OnCodeTextChanged;
		ConnectButton.Click += OnConnectClick;
		SettingsButton.Click += OnSettingsClick;
		// The filters reject any non-ASCII input and cap the code at 16 characters.
		CodeInput.SetFilters (new Android.Text.IInputFilter [] { new AsciiFilter(), new Android.Text.InputFilterLengthFilter (16) });
		InsetsExtensions.SetInsetsPadding (ContentRoot, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
	}

    public override void ViewWillAppear (bool animated) {
		base.ViewWillAppear (animated);

		// The code is prefilled only when the screen is first pushed, so coming back to it does
		// not overwrite the user's edits.
		if (IsMovingToParentViewController) {
			var value = MessageParser.StripPrefix (PageKey);

			// This drops as many leading characters as the looked-up string has. It throws if the
			// stripped key is shorter than that string.
			CodeInput.Text = value.Substring (StringTable.GetString (84667).Length);
			SettingsButton.Visibility = ViewStates.Gone;
			StatusText.Visibility = ViewStates.Gone;
			UpdateConnectButton ();
		}
	}

    public override void SaveViewState () {
		base.SaveViewState ();
		savedSettingsVisible = SettingsButton.Visibility == ViewStates.Visible;
		savedStatusVisible = StatusText.Visibility == ViewStates.Visible;
		savedInputEnabled = CodeInput.Enabled;
		savedStatusText = StatusText.Text;
	}

    public override void RestoreViewState () {
		base.RestoreViewState ();

		StatusText.Text = savedStatusText;
		StatusText.Visibility = savedStatusVisible ? ViewStates.Visible : ViewStates.Gone;
		CodeInput.Enabled = savedInputEnabled;
		SettingsButton.Visibility = savedSettingsVisible ? ViewStates.Visible : ViewStates.Gone;
	}

    public override void CompatActivityOnRestart () {
		base.CompatActivityOnRestart ();
		// Only after a failed discovery: if the connector now lists the full device name, the
		// screen closes itself.
		if (waitingForPairing) {
			if (Connector.ListNames ().Contains (pendingDeviceName)) {
				NavigationController.PopViewController (true);
			}
		}
	}

	void OnCodeTextChanged (object sender, Android.Text.TextChangedEventArgs e) {
		UpdateConnectButton ();
	}

	void OnConnectClick (object sender, EventArgs e) {
		string locationPermission = StringTable.GetString (84679);
		// Permission is asked only on SDK R or lower, and only for data messages, where Bluetooth
		// discovery will run.
		bool needsPermission = Build.VERSION.SdkInt <= BuildVersionCodes.R
			&& MessageParser.IsDataMessage (PageKey)
			&& (int) CheckSelfPermission (locationPermission) != (int) Android.Content.PM.Permission.Granted;
		if (needsPermission) {
			// The dialog only requests permission. The connect starts when the button is tapped
			// again with permission granted.
			var alertDialog = new Android.App.AlertDialog.Builder ((Android.Content.Context) Activity)
				.SetTitle (StringTable.GetString (84263))
				.SetMessage (StringTable.GetString (84306))
				.SetPositiveButton (StringTable.GetString (84425), (_, __) => RequestPermissions (new [] { locationPermission }, 0))
				.SetNegativeButton (StringTable.GetString (85767), (_, __) => { })
				.Create ();
			alertDialog.Show ();
			return;
		}
		// The connect is started without being awaited, so the click handler returns at once.
		TaskExtensions.Forget (ConnectAsync ());
	}

	void OnSettingsClick (object sender, EventArgs e) {
		var intent = new Intent (StringTable.GetString (85839));
		try {
			StartActivity (intent);
		} catch (ActivityNotFoundException) {
			ShowMessage (StringTable.GetString (85860));
		}
	}

	void UpdateConnectButton (){
		// Because this reads CodeInput.Enabled, the button stays disabled while a connect is
		// running.
		ConnectButton.Enabled = CodeInput.Enabled && CodeInput.Text != "";
	}

	async Task ConnectAsync () {
		// Paired with EndBatch in the finally block, so the batch ends on every return or throw.
		SettingsManager.Instance.BeginBatch ();
		IsBackBlocked = true;
		try {
			CodeInput.Enabled = false;
			var carCode = CodeInput.Text;
			UpdateConnectButton ();
			ShowLoadingWithMessage (StringTable.GetString (85434));

			try {
				await SettingsManager.Instance.SetVehicleAsync (carCode);
			} catch (Exception ex) {
				ShowError (ex.Message);
				CodeInput.Enabled = true;
				UpdateConnectButton ();
				return;
			}
			SettingsManager.Instance.Disconnect ();

			var strippedKey = MessageParser.StripPrefix (PageKey);
			var moduleName = StringTable.GetString (85082) + carCode;
			// The full name is the leading token of PageKey, a separator, then the module name,
			// which is a looked-up prefix followed by the code.
			var deviceName = MessageParser.GetLeadingToken (PageKey) + StringTable.GetString (111368) + moduleName;
			pendingDeviceName = deviceName;
			searchedDeviceName = moduleName;

			Trace.TraceInformation (StringTable.GetString (85417) + moduleName);

			var data = new Intent ();
			data.PutExtra (StringTable.GetString (111426), deviceName);
			((Android.App.Activity) Activity).SetResult (Result.Ok, data);

			if (MessageParser.IsDataMessage (PageKey)) {
				ShowLoadingWithMessage (StringTable.GetString (111476));

				bool discoveryResult = false;

				try {
					discoveryResult = await DiscoverDeviceAsync ();
					HideHud ();
				} catch (Exception ex) {
					ShowError (ex.Message);
				}

				// discoveryResult stays false when discovery throws, so both a failure and an
				// error lead to the pairing prompt.
				if (discoveryResult) {
					DeviceSelected?.Invoke (this, moduleName);
					NavigationController.PopViewController (true);
				} else {
					StatusText.Text = StringTable.GetString (111539);
					StatusText.Visibility = ViewStates.Visible;
					SettingsButton.Visibility = ViewStates.Visible;
					waitingForPairing = true;
				}
			} else if (MessageParser.IsErrorMessage (PageKey)) {
				Connector.RenameKnownDevice (strippedKey, moduleName);
				DeviceSelected?.Invoke (this, moduleName);
				NavigationController.PopViewController (true);
			} else {
				// Thrown for a PageKey that is neither a data nor an error message. The finally
				// block still runs first.
				throw new Exception (StringTable.GetString (111150));
			}
		}
		finally {
			// Back stays blocked while the screen waits for the user to pair.
			if (!waitingForPairing)
				IsBackBlocked = false;
			SettingsManager.Instance.EndBatch ();
		}
	}

	/// <summary>
	/// Makes up to 3 attempts. Each polls up to 20 times, one second apart, and waits 2 seconds
	/// after a miss, so the worst case is 3 × (20 + 2) = 66 seconds.
	/// </summary>
	async Task<bool> DiscoverDeviceAsync () {
		// Reset so that a match from an earlier search cannot count.
		deviceFound = false;

		for (int i = 1; i <= 3; i++) {
			Trace.TraceInformation (string.Format (StringTable.GetString (110987), i, 3));
			var btManager = ((BluetoothManager) ApplicationContext.GetSystemService (StringTable.GetString (110788)));
			var btAdapter = btManager.Adapter;

			try {
				// If discovery cannot start, the method gives up at once rather than retrying.
				if (btAdapter.StartDiscovery () == false)
					return false;
			} catch (Exception ex) {
				Trace.TraceError (StringTable.GetString (112388) + ex.Message);
				return false;
			}

			Trace.TraceInformation (StringTable.GetString (112461));

			// The flag is checked once a second, so the loop ends within about a second of a
			// match.
			for (int j = 20; j > 0 && !deviceFound;) {
				await Task.Delay (1000);
				j--;
				Trace.TraceInformation (string.Format (StringTable.GetString (112581), j));
			}

			// Discovery is cancelled before the next attempt restarts it.
			btAdapter.CancelDiscovery ();
			Trace.TraceInformation (StringTable.GetString (112625));

			if (deviceFound) {
				Trace.TraceInformation (StringTable.GetString (112253));
				return true;
			}

			await Task.Delay (2000);
		}

		return false;
	}

	void OnDeviceFound (object sender, BluetoothDevice device) {
		Trace.TraceInformation (StringTable.GetString (85955) + device.Name + StringTable.GetString (85593) + device.Address + StringTable.GetString (85663));
		// The match is exact and case-sensitive against the module name, not the full device name.
		if (device.Name == searchedDeviceName)
			deviceFound = true;
	}

	class BluetoothDeviceReceiver : BroadcastReceiver {
		public event EventHandler<BluetoothDevice> DeviceFound;

		public override void OnReceive (Context context, Intent intent) {
			// Broadcasts with any other action are ignored.
			if (intent.Action == StringTable.GetString (85758)) {
				var btDevice = (BluetoothDevice) intent.GetParcelableExtra (StringTable.GetString (85262));
				DeviceFound?.Invoke (this, btDevice);
			}
		}
	}

	class AsciiFilter : Java.Lang.Object, Android.Text.IInputFilter {
		/// <summary>
		/// Returning an empty string discards the whole inserted chunk if any character is above
		/// 127, so pasting "abé" inserts nothing. Returning null accepts the input unchanged.
		/// </summary>
		public Java.Lang.ICharSequence FilterFormatted (Java.Lang.ICharSequence source, int start, int end, Android.Text.ISpanned dest, int dstart, int dend) {
			for (int i = start; i < end; i++) {
				if (source.CharAt (i) > 127) {
					return new Java.Lang.String ();
				}
			}
			return null;
		}
	}
}
