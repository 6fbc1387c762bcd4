/*
 * Lets the user pick one of two modes and makes sure the runtime permissions that mode needs are
 * held before pushing a BluetoothStartController that carries the mode. A button click goes to
 * SelectMode. SelectMode records the mode in pendingMode, then, depending on the API level, opens
 * the mode at once, shows a message, shows a rationale dialog or requests permissions. The answers
 * come back through PermissionsResultReceived, which clears requestingPermissions and opens the
 * stored pendingMode if every permission was granted. While a request is outstanding, further mode
 * clicks are ignored.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;

using EvbeFen.Android.Viewtiful;

using static StringTable;

using Trace = System.Diagnostics.Trace;

class HomeScreen : NavigationActivity
{
    /// <summary>
    /// Two separate request codes let PermissionsResultReceived tell the main request apart from
    /// the one started by the rationale dialog.
    /// </summary>
    static int permissionsRequestCode = ViewController.AllocateRequestCode();
    static int extraPermissionRequestCode = ViewController.AllocateRequestCode();

    /// <summary>
    /// Holds the chosen mode between the request and its asynchronous result, since the result
    /// callback does not carry it.
    /// </summary>
    string pendingMode;
    /// <summary>
    /// Set just before each RequestPermissions call and cleared on any result, so repeated taps
    /// cannot stack permission requests.
    /// </summary>
    bool requestingPermissions;

    protected override int LayoutId => Resource.Layout.home_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View ContentView { get; set; }

    [Bind(Resource.Id.primary_mode_button)]
    Button PrimaryModeButton { get; set; }

    [Bind(Resource.Id.secondary_mode_button)]
    Button SecondaryModeButton { get; set; }

    [Bind(Resource.Id.cancel_button)]
    Button NavigationButton { get; set; }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        PrimaryModeButton.Click += OnPrimaryModeClicked;

        SecondaryModeButton.Click += OnSecondaryModeClicked;

        NavigationButton.Click += OnNavigationClicked;
    }

    protected override void PermissionsResultReceived(int requestCode, string[] permissions, Permission[] grantResults)
    {
        // Cleared before the request code is checked, so a result for any request code unblocks
        // mode selection.
        requestingPermissions = false;

        if (requestCode == permissionsRequestCode)
        {
            // Every entry must be Granted, so a single denial shows a message and leaves the
            // pending mode unopened.
            var allGranted = grantResults.All((Permission result) => result == Permission.Granted);
            
            Trace.TraceInformation(String.Format(StringTable.GetString(122270), allGranted));

            if (allGranted)
            {
                ContinueWithPendingMode();
            }
            else
            {
                ShowMessage(StringTable.GetString(122294));
            }
        }
        else if (requestCode == extraPermissionRequestCode)
        {

            var extraGranted = grantResults.All((Permission result) => result == Permission.Granted);

            Trace.TraceInformation(String.Format(StringTable.GetString(122351), extraGranted));

            if (extraGranted)
            {
                ContinueWithPendingMode();
            }
            else
            {
                ShowMessage(StringTable.GetString(121866));
            }
        }
    }

    void OnPrimaryModeClicked(object sender, EventArgs e)
    {
        SelectMode(StringTable.GetString(121931));
    }

    void OnSecondaryModeClicked(object sender, EventArgs e)
    {
        SelectMode(StringTable.GetString(121922));
    }

    void SelectMode(string mode)
    {
        if (requestingPermissions)
            return;

        Trace.TraceInformation(StringTable.GetString(122042) + mode);

        // Stored before any branch, so a later grant opens the mode chosen on this click.
        pendingMode = mode;

        // Below API level 31 the two-permission check is skipped. At levels 29 and 30, one mode
        // needs a single permission. Below 29 that mode is refused with a message, while the other
        // mode opens directly. For example, on level 30, choosing that mode without the permission
        // shows the rationale dialog first.
        if ((int)Build.VERSION.SdkInt < 31)
        {
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                if (mode == StringTable.GetString(115598))
                {
                    if (CheckSelfPermission(StringTable.GetString(115589)) == Permission.Granted)
                    {
                        Trace.TraceInformation(StringTable.GetString(115677));
                        OpenMode(mode);
                        return;
                    }

                    Trace.TraceInformation(StringTable.GetString(115700));

                    new Android.App.AlertDialog.Builder(Activity)
                        .SetMessage(StringTable.GetString(115216))
                        .SetPositiveButton(StringTable.GetString(115093), OnRationaleAccepted)
                        .SetNegativeButton(StringTable.GetString(115080), (sender, e) => { })
                        .Create()
                        .Show();
                    // Returns without opening the mode. A request starts only from
                    // OnRationaleAccepted, and declining the dialog leaves requestingPermissions
                    // false, so another mode can still be picked.
                    return;
                }

                OpenMode(mode);
                return;
            }

            if (mode == StringTable.GetString(115598))
            {
                ShowMessage(StringTable.GetString(115073));
                return;
            }

            OpenMode(mode);
            return;
        }

        // From API level 31 both permissions must be granted. Only the missing ones are requested,
        // so if one is already held the array has a single entry.
        var hasFirstPermission = CheckSelfPermission(StringTable.GetString(122025)) == Permission.Granted;
        var hasSecondPermission = CheckSelfPermission(StringTable.GetString(122049)) == Permission.Granted;

        if (hasFirstPermission && hasSecondPermission)
        {
            Trace.TraceInformation(StringTable.GetString(115484));
            OpenMode(mode);
        }
        else
        {
            Trace.TraceInformation(StringTable.GetString(115567));

            var missingPermissions = new List<string>();
            if (!hasFirstPermission)
                missingPermissions.Add(StringTable.GetString(122025));
            if (!hasSecondPermission)
                missingPermissions.Add(StringTable.GetString(122049));

            requestingPermissions = true;
            RequestPermissions(missingPermissions.ToArray(), permissionsRequestCode);
        }
    }

    void ContinueWithPendingMode()
    {
        OpenMode(pendingMode);
    }

    /// <summary>
    /// Each call builds a new controller with the mode as PermissionState and pushes it with
    /// animation.
    /// </summary>
    void OpenMode(string mode)
    {
        var modeScreen = new BluetoothStartController
        {
            PermissionState = mode
        };
        
        NavigationController.PushViewController(modeScreen, true);
    }

    void OnNavigationClicked(object sender, EventArgs e)
    {
        InitializeNavigation();
    }

    void OnRationaleAccepted(object sender, DialogClickEventArgs e)
    {
        // Set before requesting, so a click during the prompt is ignored. The answer arrives under
        // extraPermissionRequestCode.
        requestingPermissions = true;
        RequestPermissions(new string[] { StringTable.GetString(114707) }, extraPermissionRequestCode);
    }
}
