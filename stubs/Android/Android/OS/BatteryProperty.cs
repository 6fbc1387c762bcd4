// Stand-in of Android.OS.BatteryProperty.
namespace Android.OS
{
    public enum BatteryProperty
    {
        ChargeCounter = 1,
        CurrentNow = 2,
        CurrentAverage = 3,
        Capacity = 4,
        EnergyCounter = 5,
    }
}
