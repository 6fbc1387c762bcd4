/*
 * Runs a two-step PIN setup: the button pushes a reusable entry screen, the first PIN is stored,
 * and a matching second entry raises ValueChanged with it. A mismatch vibrates, shows a status
 * message and clears the field for another confirmation attempt.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

class PasscodeSetupScreen : HudViewControllerBase
{
	protected override int LayoutId => Resource.Layout.main_view_controller2_screen;

	[Bind(Resource.Id.content_view)]
	View pinRowView { get; set; }
	[Bind(Resource.Id.continue_button)]
	Button setPinButton { get; set; }

	private PinEntryScreen pinEntryScreen;
	private bool confirmingPin;
	private string firstPin;

	public static bool IsInitialized { get; private set; }
	public event EventHandler<string> ValueChanged;

	public override void Init()
	{
		base.Init();

		IsInitialized = true;
		Title = StringTable.GetString(105592);
	}

	public override void DeInit()
	{
		IsInitialized = false;
		base.DeInit();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		setPinButton.Click += SetPinButtonOnClick;
		InsetsExtensions.SetInsetsPadding(pinRowView, ViewFlags.BoundPattern | ViewFlags.UnboundPattern | ViewFlags.Selectable);
	}

	private void SetPinButtonOnClick(object sender, EventArgs e)
	{
		// The entry screen is created once and reused, so PinEntered is subscribed only once;
		// later clicks just reset it.
		if (pinEntryScreen == null)
		{
			pinEntryScreen = new PinEntryScreen();
			pinEntryScreen.PinEntered += PinEntryScreenOnPinEntered;
		}

		// Each button press restarts from the first entry and drops any unconfirmed PIN.
		confirmingPin = false;

		pinEntryScreen.ClearPin();
		pinEntryScreen.Title = StringTable.GetString(99117);
		pinEntryScreen.StatusText = StringTable.GetString(99162);
		NavigationController.PushViewController(pinEntryScreen, true);
	}

	private void PinEntryScreenOnPinEntered(object sender, string pin)
	{
		if (!confirmingPin)
		{
			firstPin = pin;
			pinEntryScreen.StatusText = StringTable.GetString(99263);
			pinEntryScreen.ClearPin();
			confirmingPin = true;
			return;
		}

		// On mismatch, confirmingPin stays true and firstPin is kept, so only the confirmation is
		// retried.
		if (pin == firstPin)
		{
			ValueChanged?.Invoke(this, firstPin);
		}
		else
		{
			pinEntryScreen.Vibrate();
			pinEntryScreen.StatusText = StringTable.GetString(99320);
			pinEntryScreen.ClearPin();
		}
	}
}
