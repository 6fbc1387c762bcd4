/*
 * Shows and sets an on/off state on the current session, viewed as an AbsStateSwitch, using two
 * buttons and a status label. Init takes the session and subscribes to its three events; DeInit
 * unsubscribes them and turns keep-screen-on back off. ViewDidLoad seeds the buttons from
 * GetCurrentState, or disables both buttons and shows the not-connected text when there is no
 * session. Button clicks go through SetState, and exceptions surface through ShowError.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using EvbeFen.Android.Viewtiful;

internal class ToggleScreen : HudViewControllerBase
{
	protected override int LayoutId
	{
		get
		{
			return Resource.Layout.toggle_screen;
		}
	}

	protected override int ToolbarId
	{
		get
		{
			return Resource.Id.screen_toolbar;
		}
	}

	[Bind(Resource.Id.content_view)]
	private View MainView { get; set; }

	[Bind(Resource.Id.disabled_button)]
	private Button OffButton { get; set; }

	[Bind(Resource.Id.enabled_button)]
	private Button OnButton { get; set; }

	[Bind(Resource.Id.empty_label)]
	private TextView StatusText { get; set; }

	private AbsStateSwitch StateSwitch { get; set; }

	public override void Init()
	{
		base.Init();

		// A direct cast, so a null session stays null, but a session of another type throws
		// InvalidCastException.
		StateSwitch = (AbsStateSwitch)SettingsManager.Instance.CurrentSession;
		SetKeepScreenOn(true);

		if (StateSwitch != null)
		{
			Title = StringTable.GetString(103327);
			StateSwitch.StateChanged3 += OnStateChanged;
			StateSwitch.StateChanged += OnConnectionChanged;
			StateSwitch.MessageReceived += OnMessageReceived;
		}
	}

	public override void DeInit()
	{
		if (null != StateSwitch)
		{
			StateSwitch.StateChanged -= OnConnectionChanged;
			StateSwitch.StateChanged3 -= OnStateChanged;
			StateSwitch.MessageReceived -= OnMessageReceived;
		}

		SetKeepScreenOn(false);
		base.DeInit();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(MainView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		// Depends on Init having run first, because StateSwitch is only assigned there.
		if (StateSwitch != null)
		{
			UpdateState(StateSwitch.GetCurrentState());
			ClearStatus();
		}
		else
		{
			OffButton.Enabled = false;
			OnButton.Enabled = false;

			ShowNotConnected();
		}

		OffButton.Click += OnOffClick;
		OnButton.Click += OnOnClick;
	}

	void OnStateChanged(object sender, bool isChecked)
	{
		UpdateState(isChecked);
	}

	void OnConnectionChanged(object sender, bool e)
	{
		// True clears the label and false shows the not-connected text.
		if (e)
		{
			ClearStatus();
		}
		else
		{
			ShowNotConnected();
		}
	}

	void OnMessageReceived(object sender, string echo)
	{
		ShowError(echo);
	}

	void UpdateState(bool isChecked)
	{
		UpdateButtons(isChecked);
	}

	void ClearStatus()
	{
		StatusText.Text = "";
	}

	void ShowNotConnected()
	{
		StatusText.Text = StringTable.GetString(103037);
	}

	void OnOffClick(object sender, System.EventArgs e)
	{
		SetState(false);
	}

	void OnOnClick(object sender, System.EventArgs e)
	{
		SetState(true);
	}

	void SetState(bool state)
	{
		// The buttons change only after RequestState returns; if it throws, the selection stays as
		// it was and the message is shown.
		try
		{
			StateSwitch.RequestState(state);
			UpdateButtons(state);
		}
		catch (System.Exception ex)
		{
			ShowError(ex.Message);
		}
	}

	void UpdateButtons(bool state)
	{
		// Exactly one button is selected: for example, true selects On and deselects Off.
		OffButton.Selected = !state;
		OnButton.Selected = state;
	}
}
