global using GeoCoordinate = GeoPoint;

/// <summary>
/// A GPS position; the default one has NaN coordinates, meaning no fix.
/// </summary>
public class GeoPoint
{
    public GeoPoint() : this(double.NaN, double.NaN, double.NaN)
    {
    }

    public GeoPoint(double latitude, double longitude, double altitude)
    {
        Latitude = latitude;
        Longitude = longitude;
        Altitude = altitude;
    }

    public double Latitude { get; }
    public double Longitude { get; }
    public double Altitude { get; }
}
