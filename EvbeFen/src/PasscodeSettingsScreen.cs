/*
 * Runs a passcode flow on a PIN screen. If a passcode exists, the user first enters the current
 * one, which SettingsManager checks. The user then types a new PIN and types it again to confirm.
 * OnPinEntered handles every submitted PIN by branching on _step, which moves from Enter to
 * Confirm to Verify. A matching second entry is saved to SettingsManager and to this interface's
 * settings, then PasscodeChanged fires. Cancelling starts a PageLoader: on success the stored
 * interface passcode is discarded and the flow restarts at Confirm, and on failure SetupCompleted
 * fires.
 */
using System;
using EvbeFen.Android.Viewtiful;

class PasscodeSettingsScreen
{
  public event EventHandler PasscodeChanged;
  public event EventHandler SetupCompleted;
  public PasscodeSettingsScreen(string interfaceId, NavigationController navigationController){
    if (interfaceId == null)  throw new ArgumentNullException(StringTable.GetString(116117));
    _interfaceId = interfaceId;
    if (navigationController == null)  throw new ArgumentNullException(StringTable.GetString(116097));
    _navigationController = navigationController;
    _pinScreen = new PinEntryScreen{Title = StringTable.GetString(116153)};
    _pinScreen.Cancelled += OnCancelled;
    _pinScreen.PinEntered += OnPinEntered;
  }
  /// <summary>
  /// With hasPasscode true, cancel is shown and the current passcode must be checked first; with
  /// false, the flow goes straight to choosing a new PIN.
  /// </summary>
  public void ShowPage(bool hasPasscode){
    if (hasPasscode){
      _pinScreen.IsCancelVisible = true;
      _step = PasscodeStep.Enter;
    } else {
      _step = PasscodeStep.Confirm;
    }
    UpdateStatusText(_step);
    _navigationController.PushViewController(_pinScreen, true);
  }
  private void OnPinEntered(object sender, string pin){
    switch (_step){
      default: {
        return;
      }
      case PasscodeStep.Enter: {
        ReadResult result;
        // If the check throws, the error is logged and shown but _step stays at Enter, so the user
        // can try again.
        try { result = SettingsManager.Instance.CheckPasscode(pin); } catch (Exception c) { System.Diagnostics.Trace.TraceError(StringTable.GetString(115811) + c.Message);
          _pinScreen.ClearPin();
          _pinScreen.ShowError(StringTable.GetString(115844));
          return;
        }
        switch (result){
          default: {
            return;
          }
          case ReadResult.Success: {
            _pinScreen.IsCancelVisible = false;
            _pinScreen.ClearPin();
            _step = PasscodeStep.Confirm;
            UpdateStatusText(_step);
            return;
          }
          case ReadResult.Partial: {
            _pinScreen.Vibrate();
            _pinScreen.StatusText = StringTable.GetString(117249);
            _pinScreen.ClearPin();
            return;
          }
          // Failed disables the digits and schedules OnLockoutElapsed after LockoutSeconds (10 s)
          // to enable them again; Partial only warns and clears.
          case ReadResult.Failed: {
            _pinScreen.Vibrate();
            _pinScreen.StatusText = StringTable.GetString(117283);
            _pinScreen.ClearPin();
            _pinScreen.DigitsEnabled = false;
            _lockoutTask = DelayedTask.CreateRepeating(TimeSpan.FromSeconds(LockoutSeconds), OnLockoutElapsed);
            return;
          }
        }
      }
      // Holds the first entry of the new PIN; the next entry, in Verify, is compared against it.
      case PasscodeStep.Confirm: {
        _newPasscode = pin;
        _pinScreen.ClearPin();
        _step = PasscodeStep.Verify;
        UpdateStatusText(_step);
        return;
      }
      case PasscodeStep.Verify: {
        // On a mismatch _step stays at Verify, so the user retries the second entry against the
        // same _newPasscode.
        if (pin == _newPasscode){
          SavePasscode(_newPasscode);
          return;
        }
        _pinScreen.Vibrate();
        _pinScreen.StatusText = StringTable.GetString(117353);
        _pinScreen.ClearPin();
        break;
      }
    }
  }
  /// <summary>
  /// Each cancel builds a fresh PageLoader and waits for Loaded or Failed before anything changes.
  /// </summary>
  private void OnCancelled(object sender, EventArgs e){
    _loader = new PageLoader(_interfaceId, _navigationController);
    _loader.Loaded += OnLoaderLoaded;
    _loader.Failed += OnLoaderFailed;
    _loader.Load();
  }
  private void UpdateStatusText(PasscodeStep step){
    // Any step other than the three named ones gives an empty status text.
    _pinScreen.StatusText = step == PasscodeStep.Enter ? StringTable.GetString(117451) : step == PasscodeStep.Confirm ? StringTable.GetString(117496) : step == PasscodeStep.Verify ? StringTable.GetString(117023) : "";
  }
  /// <summary>
  /// After a successful load, this interface's stored passcode is removed and saved. The flow
  /// restarts at Confirm, and the top controller is replaced rather than a second copy of the
  /// screen being pushed.
  /// </summary>
  private void OnLoaderLoaded(object sender, EventArgs e){
    SettingsManager.Instance.Settings.DiscardInterfacePasscode(_interfaceId);
    SettingsManager.Instance.Settings.Save();
    _pinScreen.IsCancelVisible = false;
    _pinScreen.ClearPin();
    _step = PasscodeStep.Confirm;
    UpdateStatusText(_step);
    _navigationController.ReplaceTopViewController(_pinScreen, true);
  }
  private void OnLoaderFailed(object sender, EventArgs e){
    var handler = SetupCompleted;
    // With no subscriber, a failed load does nothing further.
    if (handler == null) return;
    handler(this, null);
  }
  private void SavePasscode(string passcode){
    // ChangePasscode runs before the interface passcode is stored. If any of these calls throws,
    // the flow returns to Confirm, so the new PIN must be entered twice again.
    _pinScreen.ShowLoading();
    try {
      SettingsManager.Instance.ChangePasscode(passcode);
      SettingsManager.Instance.Settings.SetInterfacePasscode(_interfaceId, passcode);
      SettingsManager.Instance.Settings.Save();
      _pinScreen.ShowMessage(StringTable.GetString(116998));
      var handler = PasscodeChanged;
      if (handler != null) handler(this, null);
    } catch (Exception a) { System.Diagnostics.Trace.TraceError(StringTable.GetString(117044) + a.Message);
      _pinScreen.ClearPin();
      _step = PasscodeStep.Confirm;
      UpdateStatusText(_step);
      _pinScreen.HideHud();
      _pinScreen.ShowError(StringTable.GetString(117080));
      return;
    }
  }
  private void OnLockoutElapsed(DelayedTask task){
    // Runs when the lockout delay ends, enabling the digits again and dropping the task reference.
    _pinScreen.DigitsEnabled = true;
    _lockoutTask = null;
  }
  private enum PasscodeStep {
    Enter,
    Confirm,
    Verify,
  }
  private const int LockoutSeconds = 10;
  private readonly string _interfaceId;
  private readonly NavigationController _navigationController;
  private PinEntryScreen _pinScreen;
  private DelayedTask _lockoutTask;
  /// <summary>
  /// Holds the first entry of the new PIN until the Verify step compares against it.
  /// </summary>
  private string _newPasscode;
  private PasscodeStep _step;
  private PageLoader _loader;
}
