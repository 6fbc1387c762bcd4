// Stand-in of Android.Locations.Availability.
namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }
}
