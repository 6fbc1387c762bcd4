/*
 * Lets the user rename a paired Bluetooth device and then confirms the rename by scanning for the
 * new name. The screen reads the current name from the starting intent, and looks up the bonded
 * device's address in case the new name is left empty. On apply, it connects through
 * LoggingPreferencesManager with the new name and then disconnects. It then runs discovery until
 * DeviceFoundReceiver reports a device whose name equals the expected one. Success ends the
 * activity with an OK result; failure shows the message text.
 */
using System;
using System.Diagnostics;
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
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Toolbar = Android.Widget.Toolbar;
using Trace = System.Diagnostics.Trace;

[Activity(Label = "Change Bluetooth name")]
class BluetoothNameActivity : PresenterActivity
{
	protected override Type PresenterType => typeof(BluetoothNameScreen);

	class BluetoothNameScreen : ActivityHostBase<BluetoothNameActivity>
	{
		const string BleNamePrefix = "LANSAVEX-";

		/// <summary>
		/// Subscribed once in OnFirstCreate, but registered on every OnCreateWithState and
		/// unregistered in OnDestroyed, so each registration is paired with one unregistration.
		/// </summary>
		readonly DeviceFoundReceiver deviceReceiver = new DeviceFoundReceiver();
		string bleAddress;
		string expectedName;
		/// <summary>
		/// Written by OnDeviceFound from broadcasts and polled by PairAsync; it is reset at the
		/// start of each PairAsync call.
		/// </summary>
		bool deviceFound = false;
		/// <summary>
		/// Together with inputEnabled, this is captured in OnSaveState and reapplied on a non-fresh
		/// create; these fields, not the bundle, carry the values.
		/// </summary>
		bool messageVisible;
		bool inputEnabled = true;

		EditText nameEdit;
		Button applyButton;
		TextView messageText;

		protected override void OnFirstCreate()
		{
			base.OnFirstCreate();

			deviceReceiver.DeviceFound += OnDeviceFound;
		}

		protected override void OnCreateWithState(Bundle savedState)
		{
			base.OnCreateWithState(savedState);

			Activity.SetContentView(Resource.Layout.change_bluetooth_name);
			Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

			this.nameEdit = Activity.FindViewById<EditText>(Resource.Id.bleName);
			this.applyButton = Activity.FindViewById<Button>(Resource.Id.button1);
			this.messageText = Activity.FindViewById<TextView>(Resource.Id.message);

			// The ASCII filter runs first and the length filter caps the text at 16 characters.
			nameEdit.SetFilters(new IInputFilter[] { new AsciiInputFilter(), new InputFilterLengthFilter(16) });

			if (Activity.IsFreshStart)
			{
				var bleName = Activity.Intent.GetStringExtra(ResourceText.GetString(867873));

				messageText.Visibility = ViewStates.Gone;
				// Strips a leading part whose length is that of the resource string, so the field
				// shows only the editable part of the name.
				nameEdit.Text = bleName.Substring(ResourceText.GetString(867861).Length);
				// Throws if no bonded device has exactly this name.
				this.bleAddress = GetBondedAddress(bleName);
			}
			else
			{
				messageText.Visibility = messageVisible ? ViewStates.Visible : ViewStates.Gone;
				nameEdit.Enabled = inputEnabled;
				applyButton.Enabled = inputEnabled;
			}

			applyButton.Click += OnApplyClick;

			var filter = new IntentFilter(ResourceText.GetString(867848));

			Activity.RegisterReceiver(deviceReceiver, filter);
		}

		protected override void OnDestroyed()
		{
			Activity.UnregisterReceiver(deviceReceiver);

			base.OnDestroyed();
		}

		protected override void OnSaveState(Bundle outState)
		{
			base.OnSaveState(outState);

			messageVisible = messageText.Visibility == ViewStates.Visible;
			inputEnabled = nameEdit.Enabled;
		}

		void OnApplyClick(object sender, EventArgs e)
		{
			if (ContextCompat.CheckSelfPermission(Activity, ResourceText.GetString(868334)) == Permission.Granted)
			{
				// Without the permission, the dialog's OK only requests it; the user must press
				// apply again.
				TaskExtensions.Forget(ApplyNameAsync());
			}
			else
			{
				new AlertDialog.Builder(Activity)
					.SetTitle(ResourceText.GetString(868280))
					.SetMessage(ResourceText.GetString(868271))
					.SetPositiveButton(ResourceText.GetString(868134), OnPermissionDialogOk)
					.SetNegativeButton(ResourceText.GetString(868123), (dialogSender, args) => { })
					.Create()
					.Show();
			}
		}

		async Task ApplyNameAsync()
		{
			LoggingPreferencesManager.Instance.BeginBatch();

			this.IsBusy = true;
			nameEdit.Enabled = false;

			string newBleName = nameEdit.Text;

			applyButton.Enabled = false;
			Activity.ShowProgress(ResourceText.GetString(867418), -1);

			var isConnected = false;

			try
			{
				await LoggingPreferencesManager.Instance.ConnectAsync(newBleName);
				isConnected = true;
			}
			catch (Exception ex)
			{
				Activity.ShowErrorMessage(ex.Message);
				nameEdit.Enabled = true;
				applyButton.Enabled = true;
			}

			// Runs whether or not the connect succeeded, so the connection is never left open.
			LoggingPreferencesManager.Instance.Disconnect();

			if (isConnected)
			{
				if (newBleName != "")
				{
					expectedName = ResourceText.GetString(867405) + newBleName;
				}
				else
				{
					// With an empty name, the expected name is built from the address instead: its
					// last five characters (e.g. EE:FF from AA:BB:CC:DD:EE:FF), with the resource
					// string removed, in upper case.
					expectedName = ResourceText.GetString(867405) + bleAddress.Substring(bleAddress.Length - 5).Replace(ResourceText.GetString(867392), "").ToUpper();
				}

				System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(867394) + expectedName);

				var i = new Intent();
				i.PutExtra(ResourceText.GetString(867809), expectedName);

				// The result is set before pairing, so the caller gets the expected name even if
				// pairing fails.
				Activity.SetResult(Result.Ok, i);
				Activity.ShowProgress(ResourceText.GetString(867374), -1);

				var isPaired = false;

				try
				{
					isPaired = await PairAsync();
					Activity.HideProgress();
				}
				catch (Exception x)
				{
					Activity.ShowErrorMessage(x.Message);
				}

				if (isPaired == false)
				{
					// Input stays disabled here, and OnSaveState preserves that state.
					messageText.Visibility = ViewStates.Visible;
				}
				else
				{
					Activity.Finish();
				}
			}

			IsBusy = false;

			LoggingPreferencesManager.Instance.EndBatch();
		}

		async Task<bool> PairAsync()
		{
			deviceFound = false;

			// Each of three attempts scans for at most 20 seconds and waits 2 seconds afterwards,
			// so the worst case is about 66 seconds.
			for (int attempt = 1; attempt <= 3; ++attempt)
			{
				Trace.TraceInformation(string.Format(ResourceText.GetString(867797), attempt, 3));

				try
				{
					// A refused or failing discovery start ends the whole search at once, with no
					// retry.
					if (BluetoothAdapter.DefaultAdapter.StartDiscovery() == false) return false;
				}
				catch (Exception x)
				{
					Trace.TraceError(ResourceText.GetString(867759) + x.Message);
					return false;
				}

				Trace.TraceInformation(ResourceText.GetString(867717));

				// Polls once a second and stops early when OnDeviceFound sets the flag.
				for (int n = 20; n > 0 && !deviceFound; )
				{
					await Task.Delay(1000);

					--n;

					Trace.TraceInformation(string.Format(ResourceText.GetString(867681), n));
				}

				BluetoothAdapter.DefaultAdapter.CancelDiscovery();

				Trace.TraceInformation(ResourceText.GetString(867669));

				if (deviceFound == true)
				{
					Trace.TraceInformation(ResourceText.GetString(867634));
					return true;
				}

				await Task.Delay(2000);
			}

			return false;
		}

		void OnDeviceFound(object sender, BluetoothDevice device)
		{
			var text = ResourceText.GetString(868112) + device.Name + ResourceText.GetString(868096) + device.Address + ResourceText.GetString(868100);

			Trace.TraceInformation(text);

			// Only an exact match with expectedName counts.
			if (device.Name == expectedName)
			{
				deviceFound = true;
			}
		}

		static string GetBondedAddress(string deviceName)
		{
			var device = BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(bonded => bonded.Name == deviceName);

			if (device == null)
			{
				throw new Exception(ResourceText.GetString(868102));
			}

			return device.Address;
		}

		void OnPermissionDialogOk(object sender, DialogClickEventArgs e)
		{
			ActivityCompat.RequestPermissions(Activity, new string[] { ResourceText.GetString(867540) }, 0);
		}

		class AsciiInputFilter : Java.Lang.Object, IInputFilter
		{
			public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
			{
				// If any inserted character is outside 7-bit ASCII, the whole insertion is
				// replaced by an empty string. Returning null keeps the input unchanged.
				for (int i = start; i < end; ++i)
					if (source.CharAt(i) > 127)
						return new Java.Lang.String();

				return null;
			}
		}

		class DeviceFoundReceiver : BroadcastReceiver
		{
			public event EventHandler<BluetoothDevice> DeviceFound;

			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.Action != ResourceText.GetString(867502)) return;

				var device = (BluetoothDevice)intent.GetParcelableExtra(ResourceText.GetString(867460));

				// Copying the handler to a local keeps the null check and the call on the same
				// delegate, even if it is unsubscribed in between.
				var handler = DeviceFound;
				if (handler == null) return;

				handler(this, device);
			}
		}
	}
}
