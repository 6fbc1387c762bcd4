using Android.Widget;
using System.Threading.Tasks;
using Android.Views;
using System;
using EvbeFen.Android.Viewtiful;


/// <summary>
/// Activity that allows to setup the connected device
/// </summary>
internal class DeviceSetupScreen : HudViewControllerBase
{
    /// <summary>
    /// Layout id for this acticity
    /// </summary>
    protected override int LayoutId => Resource.Layout.shared_port_setup;

    /// <summary>
    /// Toolbar id for this acticity
    /// </summary>
    protected override int ToolbarId => Resource.Id.screen_toolbar;


    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private View buttonSetup { get; set; }

    /// <summary>
    /// Button that starts the setup of the device
    /// </summary>
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.button_read)]
    private Android.Widget.Button scalingTextBrowse { get; set; }

    /// <summary>
    /// Instanciate the device to setup
    /// </summary>
    private SharedPortSession device { get; set; }


    /// <summary>
    /// Setup class event, called after the instantiate of class
    /// </summary>
    public override void Init()
    {
        base.Init();
        // The current session must be a SharedPortSession, or this cast throws when the screen
        // starts.
        this.device = (SharedPortSession)SettingsManager.Instance.CurrentSession;

        //Set title of activity
        this.Title = StringTable.GetString(112689);
    }

    /// <summary>
    /// Called when the activity is called
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        this.scalingTextBrowse.Click += this.OnSetupClick;
        InsetsExtensions.SetInsetsPadding(this.buttonSetup, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
    }

    /// <summary>
    /// Event launch when the user tap on the setup button
    /// Call the setupdevice
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">event args</param>
    private void OnSetupClick(object sender, EventArgs e)
    {
        // Fire and forget: the handler returns at once and errors are shown by SetupDeviceAsync
        // itself, so a second tap can start a parallel run.
        TaskExtensions.Forget(this.SetupDeviceAsync());
    }

    /// <summary>
    /// Setup the device, show loader and call device setup
    /// </summary>
    /// <returns>task</returns>
    private async Task SetupDeviceAsync()
    {
        // Blocks going back so the screen is not closed while the device is being driven.
        this.IsBackBlocked = true;
        this.SetKeepScreenOn(true);

        try
        {
            this.ShowLoadingWithMessage(StringTable.GetString(112742));

            await this.device.SendCommandAsync();

            // Set only by the inner loop, so it holds the result of the last check when the outer
            // condition is tested.
            bool failed;
            do
            {
                this.ShowLoadingWithMessage(StringTable.GetString(112878));

                // Busy-waits until the device stops reporting failure; each check is awaited, so
                // the UI thread is not blocked, but the loop never ends if the device keeps
                // failing.
                while (await this.device.HasFailedAsync())
                {
                }

                this.ShowLoadingWithMessage(StringTable.GetString(114443));

                // Local clock start of the 15 second quiet window; a failure inside it restarts
                // the whole wait-then-watch cycle.
                var start = DateTime.Now;
                do
                {
                    failed = await this.device.HasFailedAsync();
                    if (failed)
                    {
                        break;
                    }

                    var now = DateTime.Now;
                    // Success needs 15 consecutive seconds with no failure reported; checks run
                    // back to back with no delay between them.
                    if (now.Subtract(start).TotalSeconds >= 15d)
                    {
                        // timeout, no further steps are required
                        break;
                    }
                } while (true);

            // If it's time to re-run - restart the step/iteration
            } while (failed);

            this.ShowSuccess(StringTable.GetString(114488));
        }
        catch (Exception e)
        {
            // Error during setup
            this.ShowError(e.Message);
        }

        // Reached after both success and error because the catch swallows the exception; a
        // cancelled or faulted task still restores these.
        this.SetKeepScreenOn(false);

        // 发布启用用户交互
        this.IsBackBlocked = false;
    }
}
