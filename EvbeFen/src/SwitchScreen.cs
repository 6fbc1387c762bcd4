/*
 * Drives a screen that switches the current session between resumed and suspended and shows that
 * state in a status text and a button label. Init subscribes to the session's events and DeInit
 * removes them, and ViewDidLoad reads Session, so it depends on Init having run first. _state
 * holds the last known flags; session pushes replace it, and a successful toggle updates it
 * locally.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class SwitchScreen : HudViewControllerBase
{
    /// <summary>
    /// The toggle click reads this to choose between suspend and resume, so it must follow every
    /// session change and every successful toggle.
    /// </summary>
    private FlagPair _state;
    private View _mainView;
    private TextView _description;
    private Button _btnToggle;
    private TextView _serverStatus;
    private SessionHost _session;
    protected override int LayoutId => Resource.Layout.switch_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    private View MainView
    {
        get => _mainView;
        set => _mainView = value;
    }

    [Bind(Resource.Id.status_text)]
    private TextView Description
    {
        get => _description;
        set => _description = value;
    }

    [Bind(Resource.Id.btn_toggle)]
    private Button BtnToggle
    {
        get => _btnToggle;
        set => _btnToggle = value;
    }

    [Bind(Resource.Id.empty_label)]
    private TextView ServerStatus
    {
        get => _serverStatus;
        set => _serverStatus = value;
    }

    private SessionHost Session
    {
        get => _session;
        set => _session = value;
    }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(84091);
        SetKeepScreenOn(true);
        // The explicit cast lets null through but throws if the current session is of another
        // type; a null session leaves the screen with its toggle disabled.
        Session = (SessionHost)SettingsManager.Instance.CurrentSession;
        if (Session != null)
        {
            Session.Changed += OnSessionChanged;
            Session.StateChanged += OnVmOnServerReachStatusChanged;
            Session.MessageReceived += OnVmOnError;
        }
    }

    public override void DeInit()
    {
        if (Session != null)
        {
            // Detaches the same three handlers Init attached, so the session no longer holds
            // references into this screen.
            Session.Changed -= OnSessionChanged;
            Session.StateChanged -= OnVmOnServerReachStatusChanged;
            Session.MessageReceived -= OnVmOnError;
        }

        SetKeepScreenOn(false);
        base.DeInit();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(MainView, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);

        if (Session != null)
        {
            EnableServerCommitElements();
            // Initial flags are pulled once here; later ones arrive through OnSessionChanged.
            var state = Session.GetCurrentArgs();
            UpdateView(state);
            _state = state;
        }
        else
        {
            // Without a session the toggle stays disabled, because the toggle's handlers call into
            // Session.
            BtnToggle.Enabled = false;
            DisableServerCommitElements();
        }

        BtnToggle.Click += OnBtnToggleClick;
    }

    private void OnSessionChanged(object sender, FlagPair state)
    {
        UpdateView(state);
        _state = state;
    }

    private void OnVmOnServerReachStatusChanged(object sender, bool value)
    {
        // true clears the status label; false fills it with a string-table message.
        if (value)
        {
            EnableServerCommitElements();
        }
        else
        {
            DisableServerCommitElements();
        }
    }

    private void OnVmOnError(object sender, string message)
    {
        ShowError(message);
    }

    private void ResumeSession()
    {
        try
        {
            // If Resume throws, IsVisible is not set and the view keeps its old text, so the next
            // click tries to resume again.
            Session.Resume();
            _state.IsVisible = true;
            UpdateView(_state);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    private void SuspendSession()
    {
        try
        {
            // If Suspend throws, the flag stays true, so the next click tries to suspend again.
            Session.Suspend();
            _state.IsVisible = false;
            UpdateView(_state);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    private void UpdateView(FlagPair state)
    {
        if (state.IsVisible)
        {
            Description.Text = StringTable.GetString(84143);
            BtnToggle.Text = StringTable.GetString(84104);
        }
        else
        {
            Description.Text = StringTable.GetString(84185);
            BtnToggle.Text = StringTable.GetString(85786);
        }
    }

    private void EnableServerCommitElements()
    {
        ServerStatus.Text = "";
    }

    private void DisableServerCommitElements()
    {
        ServerStatus.Text = StringTable.GetString(85760);
    }

    private void OnBtnToggleClick(object sender, EventArgs e)
    {
        // Decides from the cached flag instead of querying the session.
        if (_state.IsVisible)
        {
            SuspendSession();
        }
        else
        {
            ResumeSession();
        }
    }
}
