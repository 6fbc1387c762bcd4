using Android.Views;
using Android.Widget;
using System;
using System.Text;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;

class VehicleRecognitionController : HudViewControllerBase
{
	protected override int LayoutId => Resource.Layout.scanvin;

	protected override int ToolbarId => Resource.Id.toolbar;

	[Bind(Resource.Id.scan)]
	View ScanButton { get; set; }

	[Bind(Resource.Id.last_vehicle)]
	TextView RecognisedVehicleTextView { get; set; }

	[Bind(Resource.Id.add_recognised_vin)]
	Button AddLastRecognisedVin { get; set; }

	[Bind(Resource.Id.manual_entry)]
	Button ManualEntryVehicle { get; set; }

    /// <summary>
    /// Raised with the chosen vehicle id, either the last recognised id from settings or an id
    /// picked from the manual entry list.
    /// </summary>
    public event EventHandler<string> VehicleIdSelected;

	public override void Init()
	{
		base.Init();
		Title = Resources.GetString(Resource.String.ScanBarcode);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(ScanButton, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);

        var last_vehicle_id = SettingsManager.Instance.Settings.LastRecognisedVehicleId;
        // With no stored id, a fallback message is shown and the add button is disabled, so its
        // click handler cannot hand out a null id.
        if (last_vehicle_id != null)
        {
            RecognisedVehicleTextView.Text = EcuProvider.Create(last_vehicle_id).Summary;
            AddLastRecognisedVin.Enabled = true;
        }
        else
        {
            RecognisedVehicleTextView.Text = Resources.GetString(Resource.String.NoPreviousVehicle);
            AddLastRecognisedVin.Enabled = false;
        }

        AddLastRecognisedVin.Click += (s, e) =>
        {
            // Invoking an event with no subscribers would throw, so the click is ignored until
            // someone listens.
            if (this.VehicleIdSelected == null) { return; }
            // The id is read from settings again at click time rather than kept from when the view
            // loaded.
            this.VehicleIdSelected(this, SettingsManager.Instance.Settings.LastRecognisedVehicleId);
        };

		ManualEntryVehicle.Click += (s, e) => {
			var veh = new MenuListController();
            // The id picked in the pushed list comes back through veh_onVehicleIdEntered and is
            // passed on as VehicleIdSelected.
            veh.ItemSelected += veh_onVehicleIdEntered;
            NavigationController.PushViewController(veh, true);
		};
	}

    void veh_onVehicleIdEntered(object sender, string vehicleId)
    {
        this.VehicleIdSelected(this, vehicleId);
    }

}
