/*
 * Lets the user start device initialization from one button and shows progress, then success or
 * the exception message. The activity only names its nested screen type. That screen builds the
 * view and gets the initializer during creation, so clicks depend on creation having run first.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

[Activity(Label = "ECM Tool")]
internal class MainActivity5 : PresenterActivity
{
	protected override Type PresenterType
	{
		get
		{
			return typeof(MainScreen);
		}
	}

    private class MainScreen : ActivityHostBase<MainActivity5>
    {
        DeviceInitializer initializer;

        DeviceInitializer Initializer
        {
            get { return initializer; }
            set { initializer = value; }
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            Activity.SetContentView(Resource.Layout.activity_main);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));
            Activity.FindViewById<Button>(Resource.Id.btnSubmit).Click += button_check_OnClick;
            // The cast throws if the stored device is not a DeviceInitializer, so creation fails
            // rather than a later click.
            Initializer = (DeviceInitializer)LoggingPreferencesManager.Instance.Device;
        }

        void button_check_OnClick(object sender, EventArgs ea)
        {
            // The task goes to Forget instead of being awaited, so the handler returns at once.
            TaskExtensions.Forget(submitRequest());
        }

        async Task submitRequest()
        {
            IsBusy = true;
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            try
            {
                Activity.ShowProgress("Sending data. Please wait....", -1);
                await Initializer.InitializeAsync();
                Activity.ShowSuccessMessage("Data has been saved successfully");
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }
            // This sits after the catch, so a caught failure still restores the screen flag and
            // busy state.
            Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            IsBusy = false;
        }

    }
}
