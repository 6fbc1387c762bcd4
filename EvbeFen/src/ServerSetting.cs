using System;

// The one setting that points the app's server addresses at this machine: the environment variable
// EVBEFEN_SERVER (default http://127.0.0.1:5080/, where the cloud stand-in listens), always ending in '/'.
// The hidden strings the code uses as the start of an address (StringTable, ResourceText) and the plain
// addresses in the code give this value.
public static class ServerSetting
{
    public static string Address
    {
        get
        {
            string value = Environment.GetEnvironmentVariable("EVBEFEN_SERVER");
            return string.IsNullOrEmpty(value) ? "http://127.0.0.1:5080/" : value.TrimEnd('/') + "/";
        }
    }
}
