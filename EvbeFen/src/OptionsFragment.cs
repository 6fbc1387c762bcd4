/*
 * Shows and sets two settings from the current session: a log level chosen with four buttons and
 * an enabled state chosen with two. Init casts the session to OptionsModel and subscribes to its
 * OptionsChanged and ErrorOccurred events, and DeInit unsubscribes them before the base teardown.
 * ViewDidLoad draws the current options and wires all six buttons. A KeyPair from the model
 * carries both settings at once, while each click changes only one button group and sends only
 * that setting to the model.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using EvbeFen.Android.Viewtiful;

internal class OptionsFragment : HudViewControllerBase
{
	[Bind( Resource.Id.content_view )]
	View MainContent { get; set; }

	[Bind( Resource.Id.debug_button )]
	Button DebugButton { get; set; }

	[Bind( Resource.Id.info_button )]
	Button InfoButton { get; set; }

	[Bind( Resource.Id.warning_button )]
	Button WarningButton { get; set; }

	[Bind( Resource.Id.error_button )]
	Button ErrorButton { get; set; }

	[Bind( Resource.Id.disabled_button_2 )]
	Button DisabledButton { get; set; }

	[Bind( Resource.Id.enabled_button_2 )]
	Button EnabledButton { get; set; }

	[Bind( Resource.Id.progress )]
	View Progress { get; set; }

	[Bind( Resource.Id.empty_label )]
	TextView ErrorLabel { get; set; }

	OptionsModel Model { get; set; }


	protected override int LayoutId => Resource.Layout.options_fragment_screen;


	protected override int ToolbarId => Resource.Id.screen_toolbar;


	public override void Init()
	{
		base.Init();

		Title = StringTable.GetString(114536);

		// When there is no session, Model stays null, ViewDidLoad hides the progress view and
		// shows the empty label, and every click is ignored by the null checks in SelectLevel and
		// SelectState.
		Model = (OptionsModel) SettingsManager.Instance.CurrentSession;

		if (Model != null)
		{
			Model.OptionsChanged += OnOptionsChanged;
			Model.ErrorOccurred += OnError;
		}
	}


	public override void DeInit()
	{
		if (Model != null)
		{
			// Removing the same handlers that Init added keeps the session from calling into this
			// screen after teardown.
			Model.OptionsChanged -= OnOptionsChanged;
			Model.ErrorOccurred -= OnError;
		}

		base.DeInit();
	}


	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		MainContent.SetInsetsPadding(ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

		if (Model != null)
			ShowOptions(Model.GetOptions());
		else
		{
			Progress.Visibility = ViewStates.Gone;
			ErrorLabel.Visibility = ViewStates.Visible;
		}

		DebugButton.Click += OnDebugClick;
		ErrorButton.Click += OnErrorClick;
		WarningButton.Click += OnWarningClick;
		InfoButton.Click += OnInfoClick;
		DisabledButton.Click += OnDisabledClick;
		EnabledButton.Click += OnEnabledClick;
	}


	void OnDebugClick( object sender, System.EventArgs e )
	{
		SelectLevel( LogLevel.Debug );
	}


	void OnInfoClick( object sender, System.EventArgs e )
	{
		SelectLevel( LogLevel.Info );
	}


	void OnWarningClick( object sender, System.EventArgs e )
	{
		SelectLevel( LogLevel.Warning );
	}


	void OnErrorClick( object sender, System.EventArgs e )
	{
		SelectLevel( LogLevel.Error );
	}


	void OnDisabledClick( object sender, System.EventArgs e )
	{
		SelectState( EnableState.Disabled );
	}


	void OnEnabledClick( object sender, System.EventArgs e )
	{
		SelectState( EnableState.Enabled );
	}


	void OnOptionsChanged( object sender, KeyPair e )
	{
		ShowOptions( e );
	}


	void OnError( object sender, string e )
	{
		ShowError( e );
	}


	void SelectLevel( LogLevel value )
	{
		if (Model == null)
			return;

		UpdateLevelButtons( value );

		Model.SetLogLevel( value );
	}


	void SelectState( EnableState value )
	{
		if (Model == null)
			return;

		UpdateStateButtons( value );

		Model.SetEnableState( value );
	}


	void ShowOptions( KeyPair value )
	{
		// The pair's Key is the log level and its Value is the enable state, so one OptionsChanged
		// event refreshes both button groups.
		UpdateLevelButtons( value.Key );

		UpdateStateButtons( value.Value );
	}


	void UpdateLevelButtons( LogLevel value )
	{
		// Works like a radio group: a level of Warning selects only WarningButton and clears the
		// other three.
		DebugButton.Selected = value == LogLevel.Debug;

		ErrorButton.Selected = value == LogLevel.Error;

		InfoButton.Selected = value == LogLevel.Info;

		WarningButton.Selected = value == LogLevel.Warning;
	}


	void UpdateStateButtons( EnableState value )
	{
		DisabledButton.Selected = value == EnableState.Disabled;

		EnabledButton.Selected = value == EnableState.Enabled;
	}
}
