/*
 * Drives the navigation flows for entering or setting up an interface passcode, plus dialogs that
 * route to tuner, sign-up, login and account screens. The entry and setup flows share three static
 * pending fields holding the interface name, the originating controller and the callback. These
 * are filled when a flow starts and cleared by Finish, which pops back to the controller and
 * reports success or failure. The entry screen either saves a passcode directly or, on Completed,
 * swaps itself for a setup screen whose value changes the passcode on the interface before saving.
 * The dialog helpers keep no shared state: each pushes screens and, on a success event, pops back
 * and invokes the optional callback with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using EvbeFen.Android.Viewtiful;

static class PasscodeFlow
{
    /// <summary>
    /// Pending state for the flow in progress, set by the two Push...Flow methods and reset to null
    /// by Finish.
    /// </summary>
    static string pendingInterfaceName;
    static ViewController pendingController;
    static Action<bool> pendingCallback;

    /// <summary>
    /// Both flow starters throw while this is true, so a second flow is not started over the
    /// pending fields of a running one.
    /// </summary>
    public static bool RequiresPasscode =>
        PasscodeEntryScreen.IsActive || PasscodeSetupScreen.IsInitialized;

    public static void PushPasscodeEntryFlow(ViewController controller, string interfaceName, Action<bool> callback)
    {
        if (controller is null)
        {
            throw new ArgumentNullException(StringTable.GetString(69547));
        }

        if (interfaceName is null)
        {
            throw new ArgumentNullException(StringTable.GetString(69628));
        }

        if (callback is null)
        {
            throw new ArgumentNullException(StringTable.GetString(69161));
        }

        if (RequiresPasscode)
        {
            throw new InvalidOperationException(StringTable.GetString(69203));
        }

        pendingInterfaceName = interfaceName;

        var screen = new PasscodeEntryScreen
        {
            VehicleName = interfaceName
        };
        pendingController = controller;
        pendingCallback = callback;
        // Completed hands off to the setup screen; StatusChanged carries a passcode to store
        // directly.
        screen.Completed += OnEntryCompleted;
        screen.StatusChanged += OnEntryStatusChanged;
        controller.NavigationController.PushViewController(screen, true);
    }

    public static void PushPasscodeSetupFlow(ViewController controller, string interfaceName, Action<bool> callback)
    {
        if (controller is null)
        {
            throw new ArgumentNullException(StringTable.GetString(69309));
        }

        if (interfaceName is null)
        {
            throw new ArgumentNullException(StringTable.GetString(69294));
        }

        if (callback is null)
        {
            throw new ArgumentNullException(StringTable.GetString(69280));
        }

        if (RequiresPasscode)
        {
            throw new InvalidOperationException(StringTable.GetString(69333));
        }

        // Unlike the entry flow, the setup screen gets no interface name; the handler reads it
        // from pendingInterfaceName.
        pendingInterfaceName = interfaceName;

        var screen = new PasscodeSetupScreen();
        screen.ValueChanged += OnSetupValueChanged;
        controller.NavigationController.PushViewController(screen, true);

        pendingCallback = callback;
        pendingController = controller;
    }

    /// <summary>
    /// Replaces the entry screen, and anything above it, with a fresh setup screen in one animated
    /// stack change. For a stack [Home, Entry, Help] the loop drops Help and the next RemoveAt
    /// drops Entry, giving [Home, Setup]. It relies on an entry screen being in the stack, and
    /// leaves the pending fields for the setup handler.
    /// </summary>
    static void OnEntryCompleted(object sender, EventArgs args)
    {
        var current = (ViewController)sender;
        var navigation = current.NavigationController;
        var controllers = new List<ViewController>(navigation.ViewControllers);

        var screen = new PasscodeSetupScreen();
        screen.ValueChanged += OnSetupValueChanged;

        while (!(controllers[controllers.Count - 1] is PasscodeEntryScreen))
        {
            controllers.RemoveAt(controllers.Count - 1);
        }

        controllers.RemoveAt(controllers.Count - 1);

        controllers.Add(screen);
        navigation.SetViewControllers(controllers.ToArray(), true);
    }

    /// <summary>
    /// Stores the passcode for the pending interface and persists settings; any exception from
    /// either step ends the flow with false instead of propagating.
    /// </summary>
    static void OnEntryStatusChanged(object sender, string passcode)
    {
        try
        {
            SettingsManager.Instance.Settings.SetInterfacePasscode(pendingInterfaceName, passcode);
            SettingsManager.Instance.Settings.Save();
            Finish(true);
        }
        catch (Exception)
        {
            Finish(false);
        }
    }

    /// <summary>
    /// The try covers the await, so a failed connection also ends the flow with false rather than
    /// escaping this async void handler. It connects only when no interface is present, then
    /// changes the passcode on the interface before recording it in settings.
    /// </summary>
    static async void OnSetupValueChanged(object sender, string passcode)
    {
        try
        {
            if (!SettingsManager.Instance.HasInterface)
            {
                await SettingsManager.Instance.ConnectAsync(pendingInterfaceName);
            }
            SettingsManager.Instance.ChangePasscode(passcode);
            SettingsManager.Instance.Settings.SetInterfacePasscode(pendingInterfaceName, passcode);
            SettingsManager.Instance.Settings.Save();
            Finish(true);
        }
        catch (Exception)
        {
            Finish(false);
        }
    }

    static void Finish(bool success)
    {
        // The fields are copied to locals because they are cleared right after, while the
        // completion lambda runs only once the pop finishes. The callback is invoked without a
        // null check since both flow starters reject a null callback.
        var controller = pendingController;
        var callback = pendingCallback;
        PopToController(controller, () => callback(success));
        pendingInterfaceName = null;
        pendingController = null;
        pendingCallback = null;
    }

    public static void ShowPasscodeAlert(ViewController controller)
    {
        ShowPasscodeAlertWithCallback(controller, null);
    }

    /// <summary>
    /// callback may be null here; the push helpers invoke it with ?. and only ever pass true.
    /// </summary>
    public static void ShowPasscodeAlertWithCallback(ViewController controller, Action<bool> callback)
    {
        var title = StringTable.GetString(69004);
        var message = StringTable.GetString(68754);

        new AlertDialog.Builder(controller.Activity)
            .SetTitle(title)
            .SetMessage(message)
            .SetPositiveButton(StringTable.GetString(68780), delegate
            {
                PushTunerList(controller, callback);
            })
            .SetNegativeButton(StringTable.GetString(68831), delegate { })
            .Create()
            .Show();
    }

    public static void ShowPasscodeChoices(ViewController controller)
    {
        ShowPasscodeChoiceDialog(controller, null);
    }

    public static void ShowPasscodeChoiceDialog(ViewController controller, Action<bool> callback)
    {
        var items = new[]
        {
            StringTable.GetString(68824),
            StringTable.GetString(68803)
        };
        var title = StringTable.GetString(68852);

        new AlertDialog.Builder(controller.Activity)
            .SetTitle(title)
            .SetItems(items, delegate (object sender, DialogClickEventArgs args)
            {
                // Index 0, the first item, leads to sign-up; any other index, such as 1, opens
                // login with its hint shown.
                if (args.Which == 0)
                {
                    PushSignUp(controller, callback);
                }
                else
                {
                    PushLogin(controller, callback, false);
                }
            })
            .SetNegativeButton(StringTable.GetString(94993), delegate { })
            .Create()
            .Show();
    }

    public static void PushPasscodeScreen(ViewController controller, Action<bool> callback)
    {
        // Same login screen as the choice dialog's second item, but with the hint hidden.
        PushLogin(controller, callback, true);
    }

    static void PushTunerList(ViewController controller, Action<bool> callback)
    {
        var screen = new TunerListController();
        // Only TunerSelected invokes the callback in this helper.
        screen.TunerSelected += delegate
        {
            PopToController(controller, () => callback?.Invoke(true));
        };

        controller.NavigationController.PushViewController(screen, true);
    }

    static void PushSignUp(ViewController controller, Action<bool> callback)
    {
        var screen = new SignUpScreen();
        screen.SubmitCompleted += delegate
        {
            PopToController(controller, () => callback?.Invoke(true));
        };

        controller.NavigationController.PushViewController(screen, true);
    }

    static void PushLogin(ViewController controller, Action<bool> callback, bool hideHint)
    {
        var screen = new LoginScreen();
        screen.Authenticated += delegate
        {
            PopToController(controller, () => callback?.Invoke(true));
        };

        // Cancelling login does not pop; it pushes the account screen on top, and that screen's
        // AccountChanged pops both back to controller.
        screen.Cancelled += delegate
        {
            PushAccount(controller, callback);
        };

        screen.HideHint = hideHint;
        controller.NavigationController.PushViewController(screen, true);
    }

    static void PushAccount(ViewController controller, Action<bool> callback)
    {
        var screen = new AccountActivity();
        screen.AccountChanged += delegate
        {
            PopToController(controller, () => callback?.Invoke(true));
        };

        controller.NavigationController.PushViewController(screen, true);
    }

    static void PopToController(ViewController controller, Action completion)
    {
        // Every flow returns this way, so controller must still be in its navigation stack;
        // completion runs after the animated pop.
        controller.NavigationController.PopToViewController(controller, true, completion);
    }
}
