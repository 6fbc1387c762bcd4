/*
 * Shows and sets a two-way enabled/disabled mode held by the current settings session. Init casts
 * the session to ModeModel and subscribes to its change and error events, and DeInit removes those
 * handlers. ViewDidLoad draws the current mode and wires the two buttons. Clicks and model
 * ModeChanged events both end in UpdateButtons, so the pair's selected flags are always set from
 * one EnableState value.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using EvbeFen.Android.Viewtiful;

internal class ModeSelectFragment : HudViewControllerBase
{
	[Bind( Resource.Id.content_view )]
	View MainContent { get; set; }

	[Bind( Resource.Id.disabled_button )]
	Button DisabledButton { get; set; }

	[Bind( Resource.Id.enabled_button )]
	Button EnabledButton { get; set; }

	[Bind( Resource.Id.progress )]
	View Progress { get; set; }

	[Bind( Resource.Id.empty_label )]
	TextView ErrorLabel { get; set; }

	ModeModel Model { get; set; }


	protected override int LayoutId => Resource.Layout.mode_select_fragment_screen;


	protected override int ToolbarId => Resource.Id.screen_toolbar;


	public override void Init()
	{
		base.Init();

		Title = StringTable.GetString(114519);

		// When there is no session, the screen stays inert: ViewDidLoad shows the empty label
		// instead of the mode, and SelectMode ignores every click.
		Model = (ModeModel) SettingsManager.Instance.CurrentSession;

		if (Model != null)
		{
			Model.ModeChanged += OnModeChanged;
			Model.ErrorOccurred += OnError;
		}
	}


	public override void DeInit()
	{
		if (Model != null)
		{
			Model.ModeChanged -= OnModeChanged;
			Model.ErrorOccurred -= OnError;
		}

		base.DeInit();
	}


	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		MainContent.SetInsetsPadding(ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

		if (Model != null)
			ShowMode(Model.GetMode());
		else
		{
			Progress.Visibility = ViewStates.Gone;
			ErrorLabel.Visibility = ViewStates.Visible;
		}

		DisabledButton.Click += OnDisabledClick;
		EnabledButton.Click += OnEnabledClick;
	}


	void OnDisabledClick( object sender, System.EventArgs e )
	{
		SelectMode( EnableState.Disabled );
	}


	void OnEnabledClick( object sender, System.EventArgs e )
	{
		SelectMode( EnableState.Enabled );
	}


	void OnModeChanged( object sender, EnableState e )
	{
		ShowMode( e );
	}


	void OnError( object sender, string e )
	{
		ShowError( e );
	}


	void SelectMode( EnableState value )
	{
		if (Model == null)
			return;

		// The buttons change before the model call so the tap shows at once; a later ModeChanged
		// event sets them again from the model's value.
		UpdateButtons( value );

		Model.SetMode( value );
	}


	void ShowMode( EnableState value )
	{
		UpdateButtons( value );
	}


	void UpdateButtons( EnableState value )
	{
		// Exactly one button is selected for Disabled or Enabled; for example, Disabled gives
		// DisabledButton true and EnabledButton false.
		DisabledButton.Selected = value == EnableState.Disabled;

		EnabledButton.Selected = value == EnableState.Enabled;
	}
}
