/*
 * Shows the details of one vehicle interface, whose name comes in as an intent extra. The nested
 * presenter opens a session through LoggingPreferencesManager if none exists, checks the passcode,
 * and copies the vehicle state into fields that ShowDetails turns into list rows; failures go to
 * ShowMessage instead. Tapping a row starts a rename, firmware update or passcode child screen,
 * and OnActivityResult uses the request code to reload, rename or close. Only a fresh start loads
 * data; a later creation redraws from the stored error or fields.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using DrareTo.Droid;

[Activity(Label = "Vehicle Interface")]
class VehicleInterfaceActivity : PresenterActivity
{
	protected override Type PresenterType => typeof(InterfaceView);

	class InterfaceView : ActivityHostBase<VehicleInterfaceActivity>
	{
		/// <summary>
		/// Request codes tell OnActivityResult which child screen returned.
		/// </summary>
		const int PasscodeRequest = 0;
		const int FirmwareUpdateRequest = 1;
		const int BluetoothNameRequest = 2;

		ListView listView = null;
		TextView messageView = null;
		QuickListItem[] items;
		string interfaceName = null;
		string errorMessage = null;
		bool isEnabled = false;
		string address;
		string token;
		string secret;
		string realm;
		string alias;
		string description;
		bool canRenameInterface;

		protected override void OnFirstCreate()
		{
			base.OnFirstCreate();
			// Read once on first creation and may be null, which OnCreateWithState turns into an
			// error message instead of a load.
			interfaceName = Activity.Intent.GetStringExtra(ResourceText.GetString(845932));
		}

		protected override void OnCreateWithState(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);

			Activity.SetContentView(Resource.Layout.activity_vehicle_submenu);
			var toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar);
			Activity.SetActionBar(toolbar);

			listView = Activity.FindViewById<ListView>(Resource.Id.listView);
			messageView = Activity.FindViewById<TextView>(Resource.Id.textView);
			// Both views stay hidden until a load or a message decides which one to show.
			messageView.Visibility = ViewStates.Invisible;
			listView.Visibility = ViewStates.Invisible;

			if (Activity.IsFreshStart)
			{
				if (interfaceName != null)
				{
					TaskExtensions.Forget(LoadDataAsync());
				}
				else
				{
					errorMessage = ResourceText.GetString(857863);
					ShowMessage(errorMessage);
				}
			}
			else if (errorMessage != null)
			{
				ShowMessage(errorMessage);
			}
			else
			{
				ShowDetails();
			}

			// Attached on every creation because the views are created anew with the content view.
			listView.ItemClick += OnItemClick;
		}

		protected override void OnFinalDestroy()
		{
			// Without an active session any leftover connection is dropped when the screen
			// finishes.
			if (!LoggingPreferencesManager.Instance.HasSession)
			{
				LoggingPreferencesManager.Instance.Disconnect();
			}

			base.OnFinalDestroy();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			switch (requestCode)
			{
				case PasscodeRequest:
					if (resultCode == Result.Ok)
					{
						TaskExtensions.Forget(LoadDataAsync());
					}
					else
					{
						// Storing the error lets a recreated screen show it again without retrying
						// the load.
						errorMessage = ResourceText.GetString(857316);
						ShowMessage(errorMessage);
					}
					break;

				case FirmwareUpdateRequest:
					// SelectInterface may replace or clear the stored name; if it ends up null the
					// screen closes, and a non-Ok result otherwise leaves the current display as
					// it is.
					SelectInterface();
					if (interfaceName == null)
					{
						Activity.Finish();
					}
					else if (resultCode == Result.Ok)
					{
						TaskExtensions.Forget(LoadDataAsync());
					}
					break;

				case BluetoothNameRequest:
					if (resultCode == Result.Ok)
					{
						// The new name is a fixed prefix followed by the value the rename screen
						// returned.
						var newName = ResourceText.GetString(857286) + data.GetStringExtra(ResourceText.GetString(857267));

						// The settings are renamed before the field is overwritten, because
						// ChangeInterfaceName needs the old name to find the entry.
						LoggingPreferencesManager.Instance.Settings.ChangeInterfaceName(interfaceName, newName);
						LoggingPreferencesManager.Instance.Settings.Save();
						interfaceName = newName;

						// Redraws at once with the new name and the old values, then reloads to
						// refresh them.
						ShowDetails();
						TaskExtensions.Forget(LoadDataAsync());
					}
					break;
			}
		}

		void ShowMessage(string message)
		{
			messageView.Text = message;
			messageView.Visibility = ViewStates.Visible;
			listView.Visibility = ViewStates.Invisible;
		}

		void ShowDetails()
		{
			var name = GetInterfaceName(interfaceName);

			var lines = new List<QuickListItem>
			{
				new QuickListNameValue(ResourceText.GetString(857255), address),
				new QuickListNameValue(ResourceText.GetString(857234), token),
				new QuickListNameValue(ResourceText.GetString(857217), secret),
				new QuickListNameValue(ResourceText.GetString(857203), realm),
				new QuickListNameValue(ResourceText.GetString(857185), alias),
				new QuickListNameValue(ResourceText.GetString(857176), name ?? ResourceText.GetString(857183), ResourceText.GetString(857171)),
				new QuickListNameValue(ResourceText.GetString(857159), description ?? ResourceText.GetString(857183)),
				new QuickListSpacer(),
				new QuickListText(ResourceText.GetString(857149), ResourceText.GetString(857133))
			};

			// The extra row is added only for names with this prefix, and only while the interface
			// is not enabled.
			if (interfaceName.StartsWith(ResourceText.GetString(857114), StringComparison.Ordinal))
			{
				bool iselm = isEnabled;
				if (!iselm)
				{
					lines.Add(new QuickListText(ResourceText.GetString(857111), ResourceText.GetString(857095)));
				}
			}

			// Kept so OnItemClick can map a tapped position back to its row's tag.
			items = lines.ToArray();

			listView.Adapter = new QuickListAdapter(Activity, items);
			listView.Visibility = ViewStates.Visible;
			messageView.Visibility = ViewStates.Invisible;
		}

		async Task LoadDataAsync()
		{
			// Busy state, progress and the batch opened here are undone after the try block; the
			// catch swallows exceptions, so that undo also runs when the load fails.
			IsBusy = true;
			Activity.ShowProgress(null, -1);
			LoggingPreferencesManager.Instance.BeginBatch();

			try
			{
				if (!LoggingPreferencesManager.Instance.HasSession)
				{
					await LoggingPreferencesManager.Instance.OpenAsync(interfaceName);
				}

				// On a failed check the passcode screen is started with PasscodeRequest, and its
				// Ok result reloads this screen through OnActivityResult.
				if (await LoggingPreferencesManager.Instance.CheckPasscodeAsync())
				{
					var isMicrosquirt = interfaceName.StartsWith(ResourceText.GetString(857503), StringComparison.Ordinal);
					var elm = await LoggingPreferencesManager.Instance.GetVehicleStateAsync();
					isEnabled = elm.IsEnabled;
					address = elm.Address;
					token = elm.Token;
					secret = elm.Secret ?? ResourceText.GetString(857480);
					realm = elm.Realm;
					alias = elm.Alias;
					description = elm.Description;
					// Renaming is allowed only when the name lacks this prefix and the state
					// reports IsVerbose.
					canRenameInterface = !isMicrosquirt && elm.IsVerbose;
					ShowDetails();
				}
				else
				{
					var intent = new Intent(Activity, typeof(PasscodeActivity));
					intent.PutExtra(ResourceText.GetString(856774), interfaceName);
					intent.PutExtra(ResourceText.GetString(856756), ResourceText.GetString(856731));
					Activity.StartActivityOnce(intent, PasscodeRequest);
				}
			}
			catch (Exception ex)
			{
				// Any failure becomes the stored error, shown now and again after recreation.
				errorMessage = ex.Message;
				ShowMessage(errorMessage);
			}

			LoggingPreferencesManager.Instance.EndBatch();
			Activity.HideProgress();
			IsBusy = false;
		}

		static string GetInterfaceName(string fileName)
		{
			if (!fileName.StartsWith(ResourceText.GetString(857519), StringComparison.Ordinal))
			{
				return null;
			}

			// Keeps everything after the first ten characters; names without the prefix return
			// null, which ShowDetails replaces with placeholder text.
			return fileName.Substring(10);
		}

		private void SelectInterface()
		{
			if (interfaceName.StartsWith(ResourceText.GetString(857496), StringComparison.Ordinal))
			{
				string[] files = LoggingPreferencesManager.Instance.ReadNames();
				// SingleOrDefault yields null when no name matches and throws
				// InvalidOperationException when more than one does.
				this.interfaceName = files.SingleOrDefault(_ => _.StartsWith(ResourceText.GetString(857443), StringComparison.Ordinal));
			}
		}

		void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Rows without a tag are ignored.
			var tag = (string)items[e.Position].Tag;
			if (tag == null)
			{
				return;
			}

			if (tag == ResourceText.GetString(857588))
			{
				// Set by the last successful load, so before one completes the tap does nothing.
				if (canRenameInterface)
				{
					var modIntent = new Intent(Activity, typeof(BluetoothNameActivity));
					modIntent.PutExtra(ResourceText.GetString(857588), GetInterfaceName(interfaceName));
					Activity.StartActivityOnce(modIntent, BluetoothNameRequest);
				}
			}
			else if (tag == ResourceText.GetString(857560))
			{
				TaskExtensions.Forget(StartFirmwareUpdateAsync());
			}
			else if (tag == ResourceText.GetString(857545))
			{
				var intent = new Intent(Activity, typeof(PasscodeActivity));
				intent.PutExtra(ResourceText.GetString(856774), interfaceName);
				intent.PutExtra(ResourceText.GetString(856756), ResourceText.GetString(856713));
				// Started without a request code, so its result never reaches OnActivityResult.
				Activity.StartActivityOnce(intent);
			}
		}

		async Task StartFirmwareUpdateAsync()
		{
			try
			{
				// Opens a session first if needed; failures show an alert and are not stored as
				// the screen's error.
				if (!LoggingPreferencesManager.Instance.HasSession)
				{
					await LoggingPreferencesManager.Instance.OpenAsync(interfaceName);
				}

				Activity.StartActivityOnce(typeof(FirmwareUpdateActivity), FirmwareUpdateRequest);
			}
			catch (Exception ex)
			{
				Activity.ShowAlert(ex.Message);
			}
		}
	}
}
