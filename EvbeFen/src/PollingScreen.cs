/*
 * Drives a screen that records frames through the current session's logger into a file and lets
 * the user share that file. Init subscribes to the logger's frame event, and each event raises a
 * counter that a timer started in ViewDidAppear shows on screen. The start/stop button validates
 * the buffer size and the two hex ids, then configures the logger and starts logging into a new
 * timestamped file. UpdateControls runs after each start or stop and locks the inputs and back
 * navigation while logging. DeInit unsubscribes and deletes the file.
 */
using Android.Views;
using Android.Widget;
using System;
using EvbeFen.Android.Viewtiful;

internal class PollingScreen : HudViewControllerBase
{
	private DelayedTask _refreshTimer;

	private bool _isLogging;

	/// <summary>
	/// Raised by the logger's event and reset to zero at each capture start. It feeds the label and
	/// decides whether sharing is allowed.
	/// </summary>
	private int _frameCount;

	/// <summary>
	/// Stays null until a capture starts. DeleteLogFile deletes the file and clears the path.
	/// </summary>
	private string _logFilePath;

	private View _rootView;

	private EditText _bufferSizeEdit;

	private EditText _txIdEdit;

	private EditText _rxIdEdit;

	private Button _startStopButton;

	private TextView _fileLabel;

	private TextView _frameCountLabel;

	private Button _shareButton;

	private FrameLogger _logger;

	[Bind(Resource.Id.content_view)]
	private View RootView
	{
		get
		{
			return _rootView;
		}
		set
		{
			_rootView = value;
		}
	}

	[Bind(Resource.Id.CanBufferSize)]
	private EditText BufferSizeEdit
	{
		get
		{
			return _bufferSizeEdit;
		}
		set
		{
			_bufferSizeEdit = value;
		}
	}

	[Bind(Resource.Id.CanTxId)]
	private EditText TxIdEdit
	{
		get
		{
			return _txIdEdit;
		}
		set
		{
			_txIdEdit = value;
		}
	}

	[Bind(Resource.Id.CanRxId)]
	private EditText RxIdEdit
	{
		get
		{
			return _rxIdEdit;
		}
		set
		{
			_rxIdEdit = value;
		}
	}

	[Bind(Resource.Id.CanStartStop)]
	private Button StartStopButton
	{
		get
		{
			return _startStopButton;
		}
		set
		{
			_startStopButton = value;
		}
	}

	[Bind(Resource.Id.CanFile)]
	private TextView FileLabel
	{
		get
		{
			return _fileLabel;
		}
		set
		{
			_fileLabel = value;
		}
	}

	[Bind(Resource.Id.CanFrameCount)]
	private TextView FrameCountLabel
	{
		get
		{
			return _frameCountLabel;
		}
		set
		{
			_frameCountLabel = value;
		}
	}

	[Bind(Resource.Id.CanShare)]
	private Button ShareButton
	{
		get
		{
			return _shareButton;
		}
		set
		{
			_shareButton = value;
		}
	}

	private FrameLogger Logger
	{
		get
		{
			return _logger;
		}
		set
		{
			_logger = value;
		}
	}

	protected override int LayoutId => Resource.Layout.can_capture;

	protected override int ToolbarId => Resource.Id.screen_toolbar;

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(87786);
		// The cast throws if the current session is not a FrameLogger. The subscription made here
		// is undone in DeInit.
		Logger = (FrameLogger)(object)SettingsManager.Instance.CurrentSession;
		Logger.FrameWritten += OnFrameWritten;
	}

	public override void DeInit()
	{
		Logger.FrameWritten -= OnFrameWritten;
		// The captured file is removed when the screen is torn down, so it only lives as long as
		// this screen.
		DeleteLogFile();
		base.DeInit();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(RootView, ViewFlags.Focusable | ViewFlags.Clickable | ViewFlags.Selectable);
		UpdateControls();
		UpdateFrameCount();
		StartStopButton.Click += OnStartStopClick;
		ShareButton.Click += OnShareClick;
	}

	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);
		// Fields are filled from the logger only while the screen is being added, so values the
		// user typed are kept when it reappears.
		if (IsMovingToParentViewController)
		{
			BufferSizeEdit.Text = Logger.BufferSize.ToString();
			string format = ((!Logger.AutoFlush) ? StringTable.GetString(87184) : StringTable.GetString(87295));
			TxIdEdit.Text = Logger.TxCanId.ToString(format);
			RxIdEdit.Text = Logger.RxCanId.ToString(format);
		}
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		// The callback refreshes the frame count label 0.2 seconds after the screen appears.
		_refreshTimer = DelayedTask.CreateOnce(TimeSpan.FromSeconds(0.2), OnRefreshTimer);
	}

	public override void ViewDidDisappear(bool animated)
	{
		// Cancelling stops the callback from writing to the label while the screen is hidden.
		_refreshTimer.Cancel();
		_refreshTimer = null;
		base.ViewDidDisappear(animated);
	}

	private void OnFrameWritten(object sender, EventArgs e)
	{
		_frameCount++;
	}

	private void OnStartStopClick(object sender, EventArgs e)
	{
		try
		{
			if (!_isLogging)
			{
				StartCapture();
			}
			else
			{
				StopCapture();
			}
		}
		catch (Exception ex)
		{
			// Validation and logger failures from StartCapture or StopCapture reach the user here
			// as a message instead of propagating.
			ShowMessage(ex.Message);
		}
	}

	private void OnShareClick(object sender, EventArgs e)
	{
		try
		{
			ReportSharer.ShareFileAt(Activity, StringTable.GetString(87292), StringTable.GetString(89065), _logFilePath);
		}
		catch (Exception ex)
		{
			ShowMessage(ex.Message);
		}
	}

	private void StartCapture()
	{
		if (!int.TryParse(BufferSizeEdit.Text, out var bufferSize))
		{
			throw new Exception(StringTable.GetString(88501));
		}
		if (TxIdEdit.Text.Length != RxIdEdit.Text.Length)
		{
			throw new Exception(StringTable.GetString(88484));
		}
		// Both ids must have the same length, either 3 or 8 characters. For example, "7E0" with
		// "7E8" passes, but "7E0" with "000007E8" fails the check above.
		if (TxIdEdit.Text.Length != 3 && TxIdEdit.Text.Length != 8)
		{
			throw new Exception(StringTable.GetString(89872));
		}
		if (RxIdEdit.Text.Length != 3 && RxIdEdit.Text.Length != 8)
		{
			throw new Exception(StringTable.GetString(89923));
		}
		bool extendedIds = TxIdEdit.Text.Length == 8;
		// Parsed as hex, so "7E0" gives 2016.
		if (!uint.TryParse(TxIdEdit.Text, System.Globalization.NumberStyles.HexNumber, null, out var txId))
		{
			throw new Exception(StringTable.GetString(90101));
		}
		if (!uint.TryParse(RxIdEdit.Text, System.Globalization.NumberStyles.HexNumber, null, out var rxId))
		{
			throw new Exception(StringTable.GetString(89635));
		}
		// Every bit set in rxId must also be set in txId. With tx 7FF and rx 7E8 this passes; with
		// tx 7E0 and rx 7E8 the result is 7E0, so it throws.
		if ((rxId & txId) != rxId)
		{
			throw new Exception(StringTable.GetString(89819));
		}
		ResetFrameCount();
		// Any earlier capture file is deleted before the new one is created.
		DeleteLogFile();
		Logger.BufferSize = bufferSize;
		Logger.AutoFlush = extendedIds;
		Logger.TxCanId = txId;
		Logger.RxCanId = rxId;
		string path = CreateLogFilePath();
		Logger.StartLogging(path);
		// The path is recorded only after StartLogging returns without throwing.
		_logFilePath = path;
		_isLogging = true;
		UpdateControls();
	}

	private void StopCapture()
	{
		try
		{
			Logger.StopLogging();
		}
		finally
		{
			_isLogging = false;
			UpdateControls();
		}
	}

	private void OnRefreshTimer(DelayedTask task)
	{
		UpdateFrameCount();
	}

	private string CreateLogFilePath()
	{
		// The file name is the local time formatted with invariant culture, followed by a fixed
		// suffix.
		string path = DateTime.Now.ToString(StringTable.GetString(89202), System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString(89238);
		return System.IO.Path.Combine(AppHost.AssetCacheDirectory, path);
	}

	private void DeleteLogFile()
	{
		if (_logFilePath != null)
		{
			System.IO.File.Delete(_logFilePath);
			_logFilePath = null;
		}
	}

	private void ResetFrameCount()
	{
		_frameCount = 0;
	}

	private void UpdateControls()
	{
		StartStopButton.Text = (_isLogging ? StringTable.GetString(82744) : StringTable.GetString(89301));
		BufferSizeEdit.Enabled = !_isLogging;
		TxIdEdit.Enabled = !_isLogging;
		RxIdEdit.Enabled = !_isLogging;
		FileLabel.Text = StringTable.GetString(82776) + ((_logFilePath != null) ? System.IO.Path.GetFileName(_logFilePath) : StringTable.GetString(82765));
		// Sharing is enabled only after a capture that recorded at least one frame has stopped.
		// The counter is checked only when the controls update.
		ShareButton.Enabled = !_isLogging && _logFilePath != null && _frameCount > 0;
		if (_isLogging)
		{
			SetKeepScreenOn(true);
		}
		else
		{
			SetKeepScreenOn(false);
		}
		// Back navigation is blocked while logging so the screen cannot be left mid-capture.
		IsBackBlocked = _isLogging;
	}

	private void UpdateFrameCount()
	{
		FrameCountLabel.Text = string.Format(StringTable.GetString(82855), _frameCount);
	}
}
