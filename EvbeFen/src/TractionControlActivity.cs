/*
 * Android screen that shows and switches a traction control setting held by the shared logging
 * preferences device. OnCreate casts that device to a PageViewModel, draws its current state and
 * subscribes to its state, active and error events, which OnDestroy removes again. If no device is
 * present, both buttons are disabled and an extra info message is shown instead. The buttons call
 * SetBusy on the view model and mark the chosen button as selected.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;

[Activity(Label = "Traction Control")]
internal class TractionControlActivity : PresenterActivity
{
    Button buttonEnabled;
    Button buttonDisabled;

    PageViewModel ViewModel { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Returning here skips the layout, so the button fields stay null and no events are
        // subscribed.
        if (IsLaunchRedirected)
        {
            return;
        }

        SetContentView(Resource.Layout.activity_tractioncontrol);

        buttonDisabled = FindViewById<Button>(Resource.Id.btn_disable);
        buttonEnabled = FindViewById<Button>(Resource.Id.btn_enable);
        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));

        buttonEnabled.Click += (s, e) =>
        {
            ToggleSetting(true);
        };

        buttonDisabled.Click += (s, e) =>
        {
            ToggleSetting(false);
        };

        // Casting through object means a null device stays null, while a device of another type
        // throws InvalidCastException.
        ViewModel = (PageViewModel)(object)LoggingPreferencesManager.Instance.Device;

        if (ViewModel is not null)
        {
            UpdateView(ViewModel.GetState());

            // StateChanged and ActiveChanged share the name UpdateView; overload resolution picks
            // the BlockRecord or bool overload from each event's delegate type.
            ViewModel.StateChanged += UpdateView;
            ViewModel.ActiveChanged += UpdateView;
            ViewModel.ErrorRaised += DisplayError;

            ClearExtraInfoMsg();
        }
        else
        {
            buttonEnabled.Enabled = false;
            buttonDisabled.Enabled = false;
            FindViewById<Android.Views.View>(Resource.Id.text_updated).Visibility = Android.Views.ViewStates.Invisible;
            DisplayExtraInfoMsg();
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        // The screen is kept on only while the activity is visible, since OnStop clears the flag.
        Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
    }

    protected override void OnStop()
    {
        Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        base.OnStop();
    }

    protected override void OnDestroy()
    {
        // Unsubscribing stops the view model from calling back into this destroyed activity and
        // from keeping it referenced.
        if (ViewModel is not null)
        {
            ViewModel.StateChanged -= UpdateView;
            ViewModel.ActiveChanged -= UpdateView;
            ViewModel.ErrorRaised -= DisplayError;
        }

        base.OnDestroy();
    }

    void UpdateView(object sender, BlockRecord viewModel)
    {
        UpdateView(viewModel);
    }

    void UpdateView(object sender, bool evt)
    {
        if (evt)
        {
            ClearExtraInfoMsg();
        }
        else
        {
            DisplayExtraInfoMsg();
        }
    }

    void DisplayError(object sender, string errorMsg)
    {
        ShowErrorMessage(errorMsg);
    }

    void UpdateView(BlockRecord viewModel)
    {
        bool isSet = EndianConverter.TestBit(viewModel.Level, viewModel.Code);

        // When the tested bit is set, text_updated is hidden and the state layout shown; otherwise
        // the reverse.
        FindViewById<Android.Views.View>(Resource.Id.text_updated).Visibility = isSet ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;
        FindViewById<Android.Views.View>(Resource.Id.layout_tc_states).Visibility = isSet ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;

        UpdateDisplayState(viewModel.Active);
    }

    void DisplayExtraInfoMsg()
    {
        FindViewById<TextView>(Resource.Id.txt_extra_info).Text = ResourceText.GetString(867322);
    }

    void ClearExtraInfoMsg()
    {
        FindViewById<TextView>(Resource.Id.txt_extra_info).Text = "";
    }

    void ToggleSetting(bool enabled)
    {
        try
        {
            // If SetBusy throws, the selection change below is skipped, so the buttons keep
            // showing the previous state.
            ViewModel.SetBusy(enabled);
            UpdateDisplayState(enabled);
        }
        catch (Exception ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    void UpdateDisplayState(bool enabled)
    {
        // Exactly one of the two buttons is selected at a time.
        buttonEnabled.Selected = enabled;
        buttonDisabled.Selected = !enabled;
    }
}

internal static class LabelProvider
{
    public static string Title => ResourceText.GetString(867297);

    // The app's notification channel (made at start-up); its id is not among the app's strings.
    public static string ChannelId => "general";
}
