using Android.Widget;
using System.Threading.Tasks;
using Android.Views;
using System;
using EvbeFen.Android.Viewtiful;


/// <summary>
/// Activity that allows to setup the connected device
/// </summary>
internal class ActionScreen : HudViewControllerBase
{
    /// <summary>
    /// Layout id for this acticity
    /// </summary>
    protected override int LayoutId => Resource.Layout.action_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private View buttonSetup { get; set; }

    /// <summary>
    /// Button for read setup the device
    /// </summary>
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.button_read)]
    private Android.Widget.Button buttonRead { get; set; }

    /// <summary>
    /// Instanciate the device to setup
    /// </summary>
    private SharedPortWriter device { get; set; }

    /// <summary>
    /// Setup class event, called after the instantiate of class
    /// </summary>
    public override void Init()
    {
        base.Init();

        this.Title = StringTable.GetString(114184);

        // The current session must be a SharedPortWriter, or this cast throws when the screen
        // starts.
        this.device = (SharedPortWriter)SettingsManager.Instance.CurrentSession;
    }

    /// <summary>
    /// Called when the activity is called
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        this.buttonRead.Click += this.OnReadClick;
        InsetsExtensions.SetInsetsPadding(this.buttonSetup, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
    }

    /// <summary>
    /// Event launch when the user tap on the setup button
    /// Call the setupdevice
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">event args</param>
    private void OnReadClick(object sender, EventArgs e)
    {
        // Fire and forget; a tap during a running write starts another write, since the button is
        // not disabled.
        TaskExtensions.Forget(this.SetupDeviceAsync());
    }

    /// <summary>
    /// Setup the device, show loader and call device setup
    /// </summary>
    /// <returns>task</returns>
    private async Task SetupDeviceAsync()
    {
        // Back is blocked for the length of the write so the screen cannot close mid-operation.
        this.IsBackBlocked = true;
        this.SetKeepScreenOn(true);

        try
        {
            this.ShowLoadingWithMessage(StringTable.GetString(114233));
            
            // Single write with no retry or polling; any exception goes straight to the error
            // message.
            await this.device.SendAsync();
            
            this.ShowSuccess(StringTable.GetString(114223));
        }
        catch (Exception e)
        {
            // Error during setup
            this.ShowError(e.Message);
        }

        // Runs after success or a caught error, so the screen sleep and back navigation are always
        // restored.
        this.SetKeepScreenOn(false);

        // 发布启用用户交互
        this.IsBackBlocked = false;
    }
}
