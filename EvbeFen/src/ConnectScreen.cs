/*
 * Lets the user pick a device, then connect a socket client through that device's transport to a
 * typed address and port, showing bytes sent and received. A click on the connect button checks
 * the port and starts device selection. The resulting token is passed to ConnectAsync, which
 * fetches and opens the transport and then connects the client. Disconnect and
 * OnClientDisconnected tear that pair down in reverse order. The IsBusy and IsConnected setters
 * re-run UpdateControls, so every state change refreshes the inputs, the button label,
 * keep-screen-on and back blocking.
 */
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;

internal class ConnectScreen : BluetoothDeviceActivity
{
    private const string DefaultAddress = "192.168.80.3";
    private const int DefaultPort = 5002;

    /// <summary>
    /// Created when the screen appears and cancelled when it disappears; its tick refreshes the
    /// byte counters.
    /// </summary>
    private DelayedTask _refreshTimer;
    /// <summary>
    /// Set in ConnectAsync and cleared in the same paths as _client, so a non-null transport means
    /// a connect attempt or a live session.
    /// </summary>
    private Transport2 _transport;
    private SocketClient _client;

    private View _connectViewHolder;
    private EditText _addressBox;
    private EditText _portBox;
    private Button _connectButton;
    private TextView _sentText;
    private TextView _receivedText;

    private bool _isBusy;
    private bool _isConnected;

    protected override int LayoutId => Resource.Layout.remote_bridge_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private View ConnectViewHolder { get => _connectViewHolder; set => _connectViewHolder = value; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.bridge_address)]
    private EditText AddressBox { get => _addressBox; set => _addressBox = value; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.bridge_port)]
    private EditText PortBox { get => _portBox; set => _portBox = value; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.primary_button)]
    private Button ConnectButton { get => _connectButton; set => _connectButton = value; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.bridge_sent)]
    private TextView SentText { get => _sentText; set => _sentText = value; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.bridge_received)]
    private TextView ReceivedText { get => _receivedText; set => _receivedText = value; }

    /// <summary>
    /// Each assignment re-runs UpdateControls, so setting the flag is all a state change needs.
    /// </summary>
    private bool IsBusy { get => _isBusy; set { _isBusy = value; UpdateControls(); } }
    private bool IsConnected { get => _isConnected; set { _isConnected = value; UpdateControls(); } }

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(83240);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        ConnectButton.Click += OnConnectButtonClick;

        InsetsExtensions.SetInsetsPadding(ConnectViewHolder, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
        UpdateControls();
        UpdateCounters();
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Defaults are filled in only when the screen is first pushed, not when returning from
        // another screen, so the user's edits survive.
        if (IsMovingToParentViewController)
        {
            AddressBox.Text = StringTable.GetString(83286);
            PortBox.Text = DefaultPort.ToString();
        }
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // Schedules OnRefreshTick after 0.2 seconds.
        _refreshTimer = DelayedTask.CreateOnce(TimeSpan.FromSeconds(0.2), OnRefreshTick);
    }

    public override void ViewDidDisappear(bool animated)
    {
        _refreshTimer.Cancel();
        _refreshTimer = null;
        base.ViewDidDisappear(animated);
    }

    private void OnConnectButtonClick(object sender, EventArgs e)
    {
        // If the port text does not parse, for example "50a2", a message is shown and device
        // selection never starts.
        if (HasCallback) return;
        if (IsConnected) { Disconnect(); return; }

        // The address and port are read now, so the selection callback uses the values as they
        // were at the click.
        string address = AddressBox.Text;
        if (!int.TryParse(PortBox.Text, out int port))
        {
            ShowMessage(StringTable.GetString(82954));
            return;
        }

        BeginDeviceSelection(token =>
        {
            if (token != null)
                TaskExtensions.Forget(ConnectAsync(token, address, port));
            else
                ShowMessage(StringTable.GetString(84977));
        });
    }

    private async Task ConnectAsync(string token, string address, int port)
    {
        // While busy, UpdateControls disables the inputs and the button, so a second connect
        // cannot start.
        this.IsBusy = true;
        try
        {
            this._transport = await SettingsManager.Instance.Transport.FetchAsync(token);

            // Open is run through Task.Run so that any blocking work happens off the calling
            // thread.
            await Task.Run(() => OpenTransport());

            this._client = new SocketClient(this._transport, address, port);
            this._client.Disconnected += OnClientDisconnected;

            this._client.Connect();
            this.IsConnected = true;
        }
        catch (Exception ex)
        {
            // On any failure, whatever was built so far is undone: the transport is closed if open
            // and flushed, and the handler is detached from the client. IsConnected stays false.
            if (this._transport != null)
            {
                if (this._transport.IsConnected)
                    this._transport.Close();
                this._transport = null;
                SettingsManager.Instance.Transport.Flush();
            }
            if (this._client != null)
            {
                this._client.Disconnected -= OnClientDisconnected;
                this._client = null;
            }
            ShowMessage(ex.Message);
        }
        // Reached on success and after a caught failure alike, so the controls are always
        // re-enabled.
        this.IsBusy = false;
    }

    private void Disconnect()
    {
        try
        {
            // The client is shut down before the transport it runs over.
            _client.Disconnect();
            _client = null;
            _transport.Close();
            _transport = null;
            SettingsManager.Instance.Transport.Flush();
            IsConnected = false;
        }
        catch (Exception ex)
        {
            // A step above threw, so any field still set belongs to a half-finished teardown and
            // is released here. For example, if _client.Disconnect throws, both fields are still
            // set.
            if (_client != null)
            {
                _client.Disconnected -= OnClientDisconnected;
                _client = null;
            }
            if (_transport != null)
            {
                if (_transport.IsConnected)
                    _transport.Close();
                _transport = null;
                SettingsManager.Instance.Transport.Flush();
            }
            IsConnected = false;
            ShowMessage(ex.Message);
        }
    }

    private void OnClientDisconnected(object sender, EventArgs e)
    {
        Disconnect();
        ShowMessage(StringTable.GetString(83019));
    }

    private void OnRefreshTick(DelayedTask timer)
    {
        UpdateCounters();
    }

    private void UpdateControls()
    {
        AddressBox.Enabled = !IsConnected && !IsBusy;
        PortBox.Enabled = !IsConnected && !IsBusy;
        // The button stays enabled while connected because it then acts as the disconnect button.
        ConnectButton.Enabled = !IsBusy;
        ConnectButton.Text = IsConnected ? StringTable.GetString(84867) : StringTable.GetString(84796);
        SetKeepScreenOn(IsConnected || IsBusy);
        IsBackBlocked = IsConnected || IsBusy;
    }

    private void UpdateCounters()
    {
        // A local copy is checked, so clearing _client between the check and the reads cannot
        // cause a null dereference. Before a connection the counter texts are left untouched.
        SocketClient client = _client;
        if (client == null) return;
        ReceivedText.Text = String.Format(StringTable.GetString(84948), client.BytesReceived);
        SentText.Text = String.Format(StringTable.GetString(84934), client.BytesSent);
    }

    private void OpenTransport()
    {
        _transport.Open();
    }
}
