/*
 * Shows the settings screen as a list of rows and acts on taps. PopulateList builds the rows from
 * the shared logging preferences and keeps them in items, which the click handler indexes by
 * position and then dispatches on each row's string tag to dialogs, other activities or outside
 * apps. Dialogs and returning activities write the preferences, save them and rebuild the list. A
 * touch handler times each press, so holding a row for over five seconds turns on tester mode or
 * attaches the current log to a support email. A USB permission receiver is registered in OnStart
 * and removed in OnStop, and it opens a USB vehicle interface once access is granted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Hardware.Usb;

using AndroidX.Core.Content;

using Microsoft.AppCenter.Crashes;

using EvbeFen.Android;
using DrareTo;

[Activity(
	Label = "Settings")]
internal class SettingsActivity : PresenterActivity
{
    const string AUTHORITY = @"com.evbefen.fileprovider";

    /// <summary>
    /// Request codes passed to StartActivityOnce; OnActivityResult rebuilds the list when any of
    /// these three returns, whatever the result code.
    /// </summary>
    const int REQUEST_TESTER_MODE = 0;
    const int REQUEST_ACCOUNT = 1;
    const int REQUEST_SECONDARY_SCREEN = 2;

    /// <summary>
    /// 1024 * 1024 = 1,048,576 bytes; every log size option is a multiple of five of this.
    /// </summary>
    const long BYTES_IN_AN_MB = 1024 * 1024;

    /// <summary>
    /// Rows currently shown, in adapter order, so a click position indexes straight into this
    /// array; each PopulateList call replaces it.
    /// </summary>
    QuickListItem[] items;
    ListView clickLog;


	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

        // A redirected launch returns before any view is set up.
        if (IsLaunchRedirected)
            return;

		SetContentView(Resource.Layout.list_activity);

		var toolbar = FindViewById<Toolbar>(Resource.Id.ActionBarToolbar);
        SetActionBar(toolbar);

        clickLog = FindViewById<ListView>(Resource.Id.ListItems);
		clickLog.ItemClick += ClicklogOnItemClick;
        // The touch handler runs alongside ItemClick and times each press for the long-press
        // checks in ClicklogOnItemClick.
        clickLog.Touch += new EventHandler<View.TouchEventArgs>(SettingsActivity_Touch);

        PopulateList();
    }

    /// <summary>
    /// Start of the current press, or MinValue when no press is in progress.
    /// </summary>
    private DateTime downTime = DateTime.MinValue;
    /// <summary>
    /// Length of the last completed press. The touch listener runs before the ListView handles the
    /// lift that raises ItemClick, so the click handler sees the duration of the tap it is
    /// handling. Cancel leaves this value unchanged.
    /// </summary>
    private TimeSpan downDuration;
    private UsbPermissionReceiver usbPermissionReceiver;
   

    void SettingsActivity_Touch(object sender, View.TouchEventArgs e)
    {
        var action = e.Event.ActionMasked;
        switch (action)
        {
            case MotionEventActions.Down:
                downTime = DateTime.Now;
                break;

            case MotionEventActions.Up:
                downDuration = DateTime.Now - downTime;
                downTime = DateTime.MinValue;
                break;

            case MotionEventActions.Cancel:
                downTime = DateTime.MinValue;
                break;
        }

        // Leaving the event unhandled lets the ListView still process it, so scrolling keeps
        // working and ItemClick still fires.
        e.Handled = false;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // A fresh receiver is created on each start. OnStop detaches and unregisters it, so the
        // two calls must stay paired.
        usbPermissionReceiver = new UsbPermissionReceiver();
        RegisterReceiver(usbPermissionReceiver, new IntentFilter(ResourceText.GetString(845608)));
        usbPermissionReceiver.PermissionResponse += OnUsbPermissionResponse;
    }

    protected override void OnStop()
    {
        // The null check stops a second unregister when no receiver is currently held.
        if (usbPermissionReceiver != null)
        {
            usbPermissionReceiver.PermissionResponse -= OnUsbPermissionResponse;
            UnregisterReceiver(usbPermissionReceiver);
            usbPermissionReceiver = null;
        }

        base.OnStop();
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        // Refreshes the rows after the account, tuner or tester mode screens return, so any
        // settings they changed are shown; other codes are ignored.
        switch (requestCode)
        {
            case REQUEST_TESTER_MODE:
            case REQUEST_ACCOUNT:
            case REQUEST_SECONDARY_SCREEN:
                PopulateList();
                break;
        }
    }

    void PopulateList()
    {
        var list = new List<QuickListItem>();

        var settings = LoggingPreferencesManager.Instance.Settings;
        // A size of 0 means no limit, which matches option 0 in MaxLogSizeDialog.
        var maxLogFileSize = settings.MaxLogFileSize == 0
            ? "Infinite"
            : SizeFormatter.Format((ulong)settings.MaxLogFileSize);

		var testerModeOn = LoggingPreferencesManager.Instance.Settings.TesterMode;

        // A null email or tuner name falls back to placeholder text.
        var accountEmail = LoggingPreferencesManager.Instance.Settings.Account.Email ?? "(no Account)";
        var tunerName = LoggingPreferencesManager.Instance.Settings.Tuner.Name ?? "None selected";

        // The third argument is the tag that ClicklogOnItemClick matches to decide what a tap
        // does.
        list.Add(new QuickListNameValue("Account", accountEmail, ResourceText.GetString(845046)));
        list.Add(new QuickListNameValue("Tuner", tunerName, ResourceText.GetString(845028)));

        list.Add(new QuickListSpacer());

        list.Add(new QuickListNameValue(
			         "Virtual Vehicle",
			         GetVehicleName(settings.DemoVehicle),
			         ResourceText.GetString(844998)));

		list.Add(new QuickListText("Logs", ResourceText.GetString(844964)));
		// Switch rows save their new value at once through their callback, not through a click
		// tag.
		list.Add(new QuickListSwitch("Save logs to the Archive", 
								  settings.SaveDtcsToArchive, delegate (object s, bool e) 
		{
			LoggingPreferencesManager.Instance.Settings.SaveDtcsToArchive = e;
			LoggingPreferencesManager.Instance.Settings.Save();
		}, null));

		// The GPS row only appears on devices that report a GPS feature, so row positions differ
		// between devices; clicks are routed by tag, not by position.
		if (this.PackageManager.HasSystemFeature(PackageManager.FeatureLocationGps))
		{
			list.Add(new QuickListSwitch("Store GPS Position in log files", 
				settings.GpsCoordinatesInLogFiles, delegate (object s, bool e)
				{
					LoggingPreferencesManager.Instance.Settings.GpsCoordinatesInLogFiles = e;
					LoggingPreferencesManager.Instance.Settings.Save();
				}, null));
		}

		list.Add(new QuickListNameValue("Log Archive Size Limit", maxLogFileSize, ResourceText.GetString(844840)));

        list.Add(new QuickListText(ResourceText.GetString(844825), ResourceText.GetString(844825)));
        list.Add(new QuickListSpacer());
        list.Add(new QuickListText(ResourceText.GetString(844831), ResourceText.GetString(844815)));
        list.Add(new QuickListSpacer());

        // Shows different text and a red colour while tester mode is on, but the tag is the same
        // in both states, so the click routing does not change.
        list.Add(new QuickListText(
            LoggingPreferencesManager.Instance.Settings.TesterMode ? ResourceText.GetString(845298) : ResourceText.GetString(845311),
            ResourceText.GetString(845311)) { Color = testerModeOn ? Color.Red : Color.Transparent });

        list.Add(new QuickListText(ResourceText.GetString(845273), ResourceText.GetString(845257)));
        list.Add(new QuickListText(ResourceText.GetString(845254), ResourceText.GetString(845239)));
                
        list.Add(new QuickListSpacer());

		// A null tag makes a click on the version row do nothing.
		list.Add(new QuickListNameValue("Version", Dispatcher.Version, null));

		items = list.ToArray();
		
        ((ListView)clickLog).Adapter = new QuickListAdapter(this, items);
    }

	private void ClicklogOnItemClick(object o, AdapterView.ItemClickEventArgs e)
	{
		// Rows without a string tag, such as the version row, ignore clicks.
		var tag = items[e.Position].Tag as string;

        if (tag == null)
            return;

        // Tags are compared by value against resource strings in order, and the first match wins.
        if (tag == ResourceText.GetString(845046))
        {
            StartActivityOnce(typeof(CloudAccountActivity), REQUEST_ACCOUNT);
        }
        else if (tag == ResourceText.GetString(845028))
        {
            StartActivityOnce(typeof(SecondaryScreenActivity), REQUEST_SECONDARY_SCREEN);
        }
        else if (tag == ResourceText.GetString(845189))
        {
            ChooseVehicleInterface();
        }
        else if (tag == ResourceText.GetString(844998))
        {
            ChooseDemoVehicle();
        }
        else if (tag == ResourceText.GetString(844840))
        {
            MaxLogSizeDialog();
        }
        else if (tag == ResourceText.GetString(845137))
        {
            StartActivityOnce(typeof(UnitsActivity));
        }
        else if (tag == ResourceText.GetString(845143))
        {
            StartActivityOnce(typeof(EcuDefinitionsActivity));
        }
        else if (tag == ResourceText.GetString(845311))
        {
            // A press held for over five seconds turns on tester mode. Otherwise, when tester mode
            // is on its screen opens; failing both, an outside app is launched by URI.
            if (downDuration.TotalSeconds > 5)
                EnableTesterMode();
            else if (LoggingPreferencesManager.Instance.Settings.TesterMode)
                StartActivityOnce(typeof(TesterModeActivity), REQUEST_TESTER_MODE);
            else
                LaunchApp(ResourceText.GetString(845081));
        }
        else if (tag == ResourceText.GetString(845114))
        {
            // A press held for over five seconds attaches the current log file.
            EmailSupport(downDuration.TotalSeconds > 5);
        }
        else if (tag == ResourceText.GetString(845099))
        {
            LaunchApp(ResourceText.GetString(846590));
        }
	}

    private void ChooseDemoVehicle()
    {
        // Display names keep the same order as DemoVehicles, so the chosen index maps back to its
        // code.
        var vehicles = LoggingPreferencesManager.DemoVehicles.Select((t) => { return GetVehicleName(t); }).ToArray();
        // IndexOf gives -1 when the saved vehicle is not in the list, and then no choice is
        // checked.
        var selectedItem = Array.IndexOf(LoggingPreferencesManager.DemoVehicles, LoggingPreferencesManager.Instance.Settings.DemoVehicle);

        new AlertDialog.Builder(this)
            .SetTitle("Select a virtual vehicle")
            .SetSingleChoiceItems(vehicles, selectedItem, (s, e) =>
            {
                LoggingPreferencesManager.Instance.Settings.DemoVehicle = LoggingPreferencesManager.DemoVehicles[e.Which];
                LoggingPreferencesManager.Instance.Settings.Save();
                // Rebuilds the list so the Virtual Vehicle row shows the new name.
                PopulateList();
                ((AlertDialog)s).Dismiss();
            })
            .SetNegativeButton("Cancel", (s, e) => { })
            .Create().Show();
    }

	private void LaunchApp(string uri)
	{
		var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
		// If no installed app handles the URI, a message is shown instead.
		if (intent.ResolveActivity(PackageManager) == null)
		{
			new AlertDialog.Builder(this)
						   .SetMessage("Unable to launch App, please ensure it is installed")
						   .SetNeutralButton("Close", (s, e) => { })
						   .Show();
		}
		else
			StartActivityOnce(intent);
	}

	private void MaxLogSizeDialog()
	{
		// Option order matters because option i is saved as i * 5 MB. For example, index 0 saves 0
		// (no limit) and index 3 saves 15,728,640 bytes.
		var options = new string[]
		{
			ResourceText.GetString(846531),
			ResourceText.GetString(846534),
			ResourceText.GetString(846525),
            ResourceText.GetString(846515),
			ResourceText.GetString(846505),
			ResourceText.GetString(846511)
		};

		var current = LoggingPreferencesManager.Instance.Settings.MaxLogFileSize;

		// Stays -1 when the saved size is not one of the six values, and then no option is
		// checked.
		var which = -1;
		switch (current)
		{
			case 0:
				which = 0;
				break;

			case 5 * BYTES_IN_AN_MB:
				which = 1;
				break;

			case 10 * BYTES_IN_AN_MB:
				which = 2;
				break;

            case 15 * BYTES_IN_AN_MB:
                which = 3;
                break;

            case 20 * BYTES_IN_AN_MB:
				which = 4;
				break;

            case 25 * BYTES_IN_AN_MB: 
				which = 5;
				break;
		}

		new AlertDialog.Builder(this)
			           .SetTitle(ResourceText.GetString(846501))
			           .SetSingleChoiceItems(options, which, (s, e) =>
		{
			// Example: picking index 2 stores 5,242,880 * 2 = 10,485,760 bytes, which the 10 MB
			// case above maps back to index 2 next time.
			LoggingPreferencesManager.Instance.Settings.MaxLogFileSize = (BYTES_IN_AN_MB * 5) * e.Which;
			LoggingPreferencesManager.Instance.Settings.Save();
			PopulateList();
			((AlertDialog)s).Dismiss();
		})
			           .SetNegativeButton(ResourceText.GetString(846482), (s, e) => { })
			           .Create().Show();
	}

	private string GetVehicleName(string code)
	{
        // A null code means no demo vehicle is set.
        if (code == null)
            return "None";

        return EcuProfile.Create(code).ProfileCode;
    }

    private void EnableTesterMode()
    {
        // This path only turns tester mode on.
        LoggingPreferencesManager.Instance.Settings.TesterMode = true;
        LoggingPreferencesManager.Instance.Settings.Save();
        PopulateList();
    }

    private void EmailSupport(bool attachLog)
    {
        // The body is built from the device maker and model, the OS release, and the app name and
        // version, joined by resource strings.
        var device = Build.Manufacturer + ResourceText.GetString(846387) + Build.Model;
        var os = ResourceText.GetString(846826) + Build.VERSION.Release;
        var app = Dispatcher.AppName + ResourceText.GetString(846387) + Dispatcher.Version;
        var body = ResourceText.GetString(846389) + device
            + ResourceText.GetString(846358) + os
            + ResourceText.GetString(846348) + app
            + ResourceText.GetString(846341);

        Android.Net.Uri attachment = null;

        // The log is attached only if the current log file exists; otherwise the message is sent
        // without an attachment.
        if (attachLog)
        {
            var logPath = LogFile.GetCurrentLogPath();
            if (File.Exists(logPath))
                attachment = FileProvider.GetUriForFile(this, ResourceText.GetString(846821), new Java.IO.File(logPath));
        }

        Intent intent;
        // With an attachment, the intent carries a type, the file as a parcelable extra and a
        // read-permission grant. Without one, those are left out and a different action is used.
        if (attachment != null)
        {
            intent = new Intent(ResourceText.GetString(846797), Android.Net.Uri.FromParts(ResourceText.GetString(846774), "", null));
            intent.SetType(ResourceText.GetString(846767));
            intent.PutExtra(ResourceText.GetString(846722), new string[] { ResourceText.GetString(846703) });
            intent.PutExtra(ResourceText.GetString(846639), ResourceText.GetString(846602));
            intent.PutExtra(ResourceText.GetString(846744), body);
            intent.PutExtra(ResourceText.GetString(846659), (IParcelable)attachment);
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);
        }
        else
        {
            intent = new Intent(ResourceText.GetString(846078), Android.Net.Uri.FromParts(ResourceText.GetString(846774), "", null));
            intent.PutExtra(ResourceText.GetString(846722), new string[] { ResourceText.GetString(846703) });
            intent.PutExtra(ResourceText.GetString(846639), ResourceText.GetString(846602));
            intent.PutExtra(ResourceText.GetString(846744), body);
        }

        // Shows a message and stops if no installed app can handle the intent.
        if (intent.ResolveActivity(PackageManager) == null)
        {
            new AlertDialog.Builder(this)
                           .SetMessage(ResourceText.GetString(846045))
                           .SetNeutralButton(ResourceText.GetString(845999), (s, e) => { })
                           .Show();
            return;
        }

        StartActivityOnce(intent);
    }

    private void ChooseVehicleInterface()
    {
        var names = LoggingPreferencesManager.Instance.ReadNames();

        // With no stored names the interface screen opens with a null name; with exactly one name
        // there is no picker.
        if (names.Length == 0)
        {
            OpenVehicleInterface(null);
            return;
        }

        if (names.Length == 1)
        {
            RequestVehicleInterface(names[0]);
            return;
        }

        // The display labels must match names in order and count, because the picked index is
        // applied to names.
        var displayNames = VehicleSessionBase<DrareTo.Settings>.CountAndSelect(names);

        new AlertDialog.Builder(this)
            .SetTitle(ResourceText.GetString(845984))
            .SetItems(displayNames, (s, e) => { RequestVehicleInterface(names[e.Which]); })
            .Show();
    }

    private void RequestVehicleInterface(string name)
    {
        // Names without the resource prefix open directly; the others are treated as USB devices
        // that need permission first.
        if (!name.StartsWith(ResourceText.GetString(845963), StringComparison.Ordinal))
        {
            OpenVehicleInterface(name);
            return;
        }

        // Drops the first four characters to get the device name that FindDevice looks up.
        var deviceName = name.Substring(4);

        var permissionIntent = PendingIntent.GetBroadcast(this, 0, new Intent(ResourceText.GetString(845966)), 0);
        var usbManager = (UsbManager)GetSystemService(ResourceText.GetString(845928));
        var device = UsbDeviceSession.FindDevice(this, deviceName);

        // If permission is already held, the interface opens now. Otherwise permission is
        // requested, and OnUsbPermissionResponse opens it if the receiver reports access granted.
        if (usbManager.HasPermission(device))
            OpenVehicleInterface(name);
        else
            usbManager.RequestPermission(device, permissionIntent);
    }

    private void OpenVehicleInterface(string vehicleInterface)
    {
        var intent = new Intent(this, typeof(VehicleInterfaceActivity));
        // Passes the chosen interface name, which is null when no names are stored.
        intent.PutExtra(ResourceText.GetString(845932), vehicleInterface);
        StartActivityOnce(intent);
    }

    private void OnUsbPermissionResponse(object sender, UsbPermissionEventArgs e)
    {
        // A denied response does nothing. A grant rebuilds a prefixed name from the device name
        // and opens that interface.
        if (e.Granted)
            OpenVehicleInterface(ResourceText.GetString(845914) + e.Device.DeviceName);
    }
}
