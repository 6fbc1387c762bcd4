/*
 * Lets the user switch between automatic and manual mode through the session object held by the
 * settings manager. Init subscribes to three session events and DeInit removes them, so the
 * handlers run only between those calls. ViewDidLoad then draws the current state once and wires
 * the two buttons. A status bit picks which of the two views is visible, while a flag or a click
 * picks the selected button.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class ModeSwitchPage : HudViewControllerBase
{
	protected override int LayoutId => Resource.Layout.mode_switch_page;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.content_view)]
	private View beginAndResume { get; set; }

	[Bind(Resource.Id.disabled_button)]
	private Button selectAuto { get; set; }

	[Bind(Resource.Id.enabled_button)]
	private Button selectManual { get; set; }

	[Bind(Resource.Id.manual_view)]
	private View manualView { get; set; }

	[Bind(Resource.Id.auto_view)]
	private View autoView { get; set; }

	[Bind(Resource.Id.empty_label)]
	private TextView state { get; set; }

	private SyncedItemHost? obdControlService;

	public override void Init()
	{
		base.Init();

		Title = StringTable.GetString(84456);
		SetKeepScreenOn(true);

		// A null session leaves the field null and sends ViewDidLoad to its disabled branch; a
		// session of another type makes the cast throw.
		obdControlService = (SyncedItemHost)SettingsManager.Instance.CurrentSession;
		if (obdControlService != null)
		{
			obdControlService.StateChanged2 += OnConfirmedStateObtained;
			obdControlService.StateChanged += OnIsInControlObtained;
			obdControlService.MessageReceived += OnOperationFailMessageObtained;
		}
	}

	public override void DeInit()
	{
		if (obdControlService != null)
		{
			obdControlService.StateChanged2 -= OnConfirmedStateObtained;
			obdControlService.StateChanged -= OnIsInControlObtained;
			obdControlService.MessageReceived -= OnOperationFailMessageObtained;
		}

		SetKeepScreenOn(false);
		base.DeInit();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(beginAndResume, ViewFlags.Width | ViewFlags.Height | ViewFlags.Selectable);

		// Reads the field Init set, so Init must run before this.
		if (obdControlService != null)
		{
			// Reads the current args so the display is correct before any event arrives.
			OnConfirmedStateObtained(obdControlService.GetCurrentArgs());
			OnIsInControlObtained();
		}
		else
		{
			selectAuto.Enabled = false;
			selectManual.Enabled = false;
			manualView.Visibility = ViewStates.Invisible;
			OnOperationFail();
		}

		selectAuto.Click += OnAutoClick;
		selectManual.Click += OnManualClick;
	}

	private void OnConfirmedStateObtained(object? sender, StatusFlags e)
	{
		OnConfirmedStateObtained(e);
	}

	private void OnIsInControlObtained(object? sender, bool e)
	{
		if (e)
		{
			OnIsInControlObtained();
		}
		else
		{
			OnOperationFail();
		}
	}

	private void OnOperationFailMessageObtained(object? sender, string e)
	{
		ShowError(e);
	}

	private void OnConfirmedStateObtained(StatusFlags e)
	{
		// This bit alone picks the visible view; e.Flag separately picks the selected button.
		bool auto = EndianBitConverter.IsBitSet(e.Level, e.Index);

		manualView.Visibility = auto ? ViewStates.Invisible : ViewStates.Visible;
		autoView.Visibility = auto ? ViewStates.Visible : ViewStates.Invisible;
		ChangeStateDisplayAndSelection(e.Flag);
	}

	private void OnIsInControlObtained()
	{
		// Clearing the text removes any failure notice shown earlier.
		state.Text = "";
	}

	private void OnOperationFail()
	{
		state.Text = StringTable.GetString(84048);
	}

	private void OnAutoClick(object? sender, EventArgs e)
	{
		OnClick(auto: true);
	}

	private void OnManualClick(object? sender, EventArgs e)
	{
		OnClick(auto: false);
	}

	private void OnClick(bool auto)
	{
		try
		{
			// If SetEnabled throws, the selection is left unchanged and the exception message is
			// shown instead.
			obdControlService!.SetEnabled(auto);
			ChangeStateDisplayAndSelection(auto);
		}
		catch (Exception ex)
		{
			ShowError(ex.Message);
		}
	}

	private void ChangeStateDisplayAndSelection(bool auto)
	{
		// Afterwards exactly one of the two buttons is selected.
		selectAuto.Selected = auto;
		selectManual.Selected = !auto;
	}
}
