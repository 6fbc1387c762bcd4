// Stand-in of Android.Bluetooth.LE.ScanFailure.
namespace Android.Bluetooth.LE
{
    public enum ScanFailure
    {
        AlreadyStarted = 1,
        ApplicationRegistrationFailed = 2,
        InternalError = 3,
        FeatureUnsupported = 4,
    }
}
