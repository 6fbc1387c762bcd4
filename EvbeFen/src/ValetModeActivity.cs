/*
 * Android screen that shows whether valet mode is on and toggles it through the device held by
 * LoggingPreferencesManager. On create it casts that device to ValetModeHandler, subscribes to its
 * page, active and error events, and caches the current FlagPair. The toggle button reads that
 * cached IsVisible to pick engage or disengage, and handler events refresh the status text and
 * notice until OnDestroy detaches them.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

[Activity(Label = "Valet Mode")]
internal class ValetModeActivity : PresenterActivity
{
	/// <summary>
	/// Last known flags: set from the handler on create and on each page load, and flipped locally
	/// after a successful engage or disengage.
	/// </summary>
	FlagPair applicationSettings;

	ValetModeHandler vehicleInformation { get; set; }

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		// A redirected launch sets no layout and hooks no events, so vehicleInformation stays null
		// and OnDestroy skips unsubscribing.
		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.activity_valetmode);

		SetActionBar(FindViewById<Toolbar>(Resource.Id.fu_main_toolbar));

		FindViewById<Button>(Resource.Id.btn_valetmode_toggle).Click += ToggleButton_Click;

		// If the device is not a ValetModeHandler, this cast throws instead of giving null.
		vehicleInformation = (ValetModeHandler)LoggingPreferencesManager.Instance.Device;

		if (vehicleInformation != null) { 
			UpdateUIPostCommand();
			vehicleInformation.PageLoaded     += OnPageLoaded;
			vehicleInformation.ActiveChanged  += OnActiveChanged;
			vehicleInformation.ErrorRaised    += OnErrorRaised;
			FlagPair flags = vehicleInformation.GetCurrentFlags();
			UpdateUIPostDataFetch(flags);
			applicationSettings = flags;
		} else { 
			// With no handler the button is disabled, so ToggleButton_Click never reaches the null
			// handler.
			FindViewById<Button>(Resource.Id.btn_valetmode_toggle).Enabled = false;
			UpdateUIPostDataFetch();
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		// The screen stays awake only between OnStart and OnStop.
		Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
	}

	protected override void OnStop()
	{
		Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
		base.OnStop();
	}

	protected override void OnDestroy()
	{
		if (vehicleInformation != null) {
			vehicleInformation.PageLoaded    -= OnPageLoaded;
			vehicleInformation.ActiveChanged -= OnActiveChanged;
			vehicleInformation.ErrorRaised   -= OnErrorRaised;
		}
		base.OnDestroy();
	}

	void OnPageLoaded(object sender, FlagPair flags)
	{
		UpdateUIPostDataFetch(flags);
		applicationSettings = flags;
	}

	void OnActiveChanged(object sender, bool isActive)
	{
		if (isActive)
		{
			UpdateUIPostCommand();
		}
		else
		{
			UpdateUIPostDataFetch();
		}
	}

	void OnErrorRaised(object sender, string message)
	{
		ShowErrorMessage(message);
	}

	void EngageValetMode()
	{
		try
		{
			vehicleInformation.EnableCache();
			// This line runs only if EnableCache did not throw, so on failure the cached flag and
			// the UI keep their old state.
			applicationSettings.IsVisible = true;
			UpdateUIPostDataFetch(applicationSettings);
		}
		catch (Exception ex)
		{
			ShowErrorMessage(ex.Message);
		}

	}

	void DisengageValetMode()
	{
		try
		{
			vehicleInformation.DisableCache();
			applicationSettings.IsVisible = false;
			UpdateUIPostDataFetch(applicationSettings);
		}
		catch (Exception ex)
		{
			ShowErrorMessage(ex.Message);
		}

	}

	void UpdateUIPostDataFetch(FlagPair metadata)
	{
		bool isOn = metadata.IsVisible;
		if (isOn){ 
			FindViewById<TextView>(Resource.Id.tv_valetmode_status).Text = ResourceText.GetString(845400);
			((Button)FindViewById<Button>(Resource.Id.btn_valetmode_toggle)).Text = ResourceText.GetString(845390);
		}
		else{ 
			FindViewById<TextView>(Resource.Id.tv_valetmode_status).Text = ResourceText.GetString(845382);
			((Button)FindViewById<Button>(Resource.Id.btn_valetmode_toggle)).Text = ResourceText.GetString(845359);
		}
	}

	void UpdateUIPostCommand()
	{
		FindViewById<TextView>(Resource.Id.tv_valetmode_notice).Text = "";
	}

	void UpdateUIPostDataFetch()	
	{
		FindViewById<TextView>(Resource.Id.tv_valetmode_notice).Text = ResourceText.GetString(845348);
	}

	void ToggleButton_Click(object sender, EventArgs e)
	{
		// For example, IsVisible true means valet mode is shown as on, so a click disengages it.
		if (applicationSettings.IsVisible){
			DisengageValetMode();
		} else { 
			EngageValetMode();
		}
	}
}
