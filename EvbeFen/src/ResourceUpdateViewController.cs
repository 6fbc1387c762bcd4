/*
 * Runs a cancellable resource update check from a single button and shows its progress with a
 * progress bar and a status label. While an update runs, a click on the button cancels the token
 * source created for that run; otherwise the click starts ExecuteEcuUpdate without awaiting it.
 * The run blocks back navigation and awaits the settings manager. On success it refreshes the
 * last-update date, on an exception it shows an alert, and in both cases it then restores the idle
 * UI. SaveViewState and RestoreViewState copy the views' visibility and text into fields and back.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class ResourceUpdateViewController : HudViewControllerBase
{
	[ Bind( Resource.Id.progress_bar ) ] ProgressBar progressBar { get; set; }
	[ Bind( Resource.Id.content_view ) ] View update_header { get; set; }
	[ Bind( Resource.Id.ecu_last_update_text ) ] TextView ecu_last_update { get; set; }
	[ Bind( Resource.Id.status_text ) ] TextView ecu_status { get; set; }
	[ Bind( Resource.Id.retry_button ) ] Button updateButton { get; set; }

	CancellationTokenSource cancellationTokenSource;

	/// <summary>
	/// This is true from the start to the end of ExecuteEcuUpdate and decides whether a button
	/// click cancels or starts a run.
	/// </summary>
	bool viewIsUpdating;

	ViewStates updateTextViewState;
	ViewStates updateHeaderViewState;
	string updateButtonText;
	string updateLabelText;

	protected override int LayoutId => Resource.Layout.screen_ecu_update;

	protected override int ToolbarId => Resource.Id.toolbar;

	public override void Init ( )
	{
		base.Init( );

		Title = "ECU Package Update";
	}

	public override void ViewDidLoad ( )
	{
		base.ViewDidLoad( );

		progressBar.Visibility = ViewStates.Invisible;
		ecu_status.Visibility = ViewStates.Invisible;
		updateButton.Click += this.OnUpdateButtonClicked;

		this.UpdateEcuDateLabel( );

		InsetsExtensions.SetInsetsPadding( update_header, ViewFlags.Background | ViewFlags.LineColor | ViewFlags.Selectable );
	}

	public override void SaveViewState ( )
	{
		base.SaveViewState( );

		// updateTextViewState holds the progress bar's visibility and updateHeaderViewState holds
		// the status label's visibility.
		this.updateTextViewState = progressBar.Visibility;
		this.updateButtonText = updateButton.Text;
		this.updateLabelText = ecu_status.Text;
		this.updateHeaderViewState = ecu_status.Visibility;
	}

	public override void RestoreViewState ( )
	{
		base.RestoreViewState( );

		progressBar.Visibility = this.updateTextViewState;
		updateButton.Text = this.updateButtonText;
		ecu_status.Text = this.updateLabelText;
		ecu_status.Visibility = this.updateHeaderViewState;
	}

	// ----------------------------------------------------

	void OnUpdateButtonClicked ( object sender, System.EventArgs e )
	{
		if ( this.viewIsUpdating )
			this.cancellationTokenSource.Cancel( );
		else
			TaskExtensions.Forget( this.ExecuteEcuUpdate( ) );
	}

	async Task ExecuteEcuUpdate ( )
	{
		viewIsUpdating = true;
		IsBackBlocked = true;

		// A new source is created for each run, so a cancel click only affects the run in
		// progress.
		cancellationTokenSource = new CancellationTokenSource( );
		progressBar.Visibility = ViewStates.Visible;
		ecu_status.Visibility = ViewStates.Invisible;
		updateButton.Text = "Cancel";

		Trace.TraceInformation( "Starting update check" );

		try
		{
			bool updatesAvailable = await SettingsManager.Instance.UpdateResourcesAsync( cancellationTokenSource.Token );
			string message = updatesAvailable ? "Downloaded and Installed" : "No updates found";

			Trace.TraceInformation( message );

			// When no updates are found, the status label stays hidden, as set before the await.
			if ( updatesAvailable )
			{
				ecu_status.Visibility = ViewStates.Visible;
				this.UpdateEcuDateLabel( );
				ecu_status.Text = message;
			}
		}
		catch ( Exception ex )
		{
			Trace.TraceError( "Failed to update EcuPackage: " + ex.Message );

			new AlertDialog.Builder( this.Activity )
				.SetTitle( "Error Updating EcuPackage" )
				.SetMessage( ex.Message )
				.Show( );
		}

		// These steps run after success and after a caught exception alike, so back navigation and
		// the button text always return to idle.
		progressBar.Visibility = ViewStates.Invisible;

		viewIsUpdating = false;
		IsBackBlocked = false;
		updateButton.Text = "Check for Updates";
	}

	void UpdateEcuDateLabel ( )
	{
		DateTime date = SettingsManager.Instance.Settings.LastResourceUpdate;

		// MinValue means no update has been recorded, so the placeholder text is shown instead of
		// a date.
		if ( date != DateTime.MinValue )
		{
			ecu_last_update.Text = date.ToString( );
		}
		else
		{
			ecu_last_update.Text = "No EvbeFen Updates Installed";
		}
	}
}
