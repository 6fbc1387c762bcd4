// Part of the Android stand-in: EVBEFEN_ADAPTER=<host>:<port> names a stand-in vehicle interface
// (stubs/VehicleInterface); the stand-in device then has it paired over Bluetooth and plugged in over USB,
// each link a TCP connection to it. Without the setting the device has neither.
namespace Android
{
    internal static class AdapterSetting
    {
        public static bool TryGet(out string host, out int port)
        {
            string setting = System.Environment.GetEnvironmentVariable("EVBEFEN_ADAPTER");
            int colon = setting?.LastIndexOf(':') ?? -1;
            host = colon > 0 ? setting.Substring(0, colon) : null;
            port = colon > 0 && int.TryParse(setting.Substring(colon + 1), out int p) ? p : 0;
            return host != null && port > 0;
        }
    }
}
