using System;

/// <summary>
/// The interface passcode entry screen PasscodeFlow pushes (not held by the code under this name):
/// a PinEntryScreen that reports the entered passcode (StatusChanged) and is active between Init
/// and DeInit, as the setup screen (PasscodeSetupScreen) is. Completed, the hand-off to setting a
/// new passcode, has no trigger in the code.
/// </summary>
internal class PasscodeEntryScreen : PinEntryScreen
{
    public static bool IsActive { get; private set; }

    public string VehicleName { get; set; }

    public event EventHandler Completed;
    public event EventHandler<string> StatusChanged;

    public override void Init()
    {
        base.Init();
        IsActive = true;
        PinEntered += (sender, passcode) => StatusChanged?.Invoke(this, passcode);
    }

    public override void DeInit()
    {
        IsActive = false;
        base.DeInit();
    }
}
