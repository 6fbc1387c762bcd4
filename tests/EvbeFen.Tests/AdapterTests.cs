using System;
using System.Linq;
using Xunit;

// The app's adapter classes against the stand-in vehicle interface (stubs/VehicleInterface) with its sample
// vehicle; .ci/run starts it and names it in EVBEFEN_ADAPTER, which makes it the Android stand-in's paired adapter.
public class AdapterTests
{
    static string AdapterName()
    {
        string setting = Environment.GetEnvironmentVariable("EVBEFEN_ADAPTER");
        Assert.False(string.IsNullOrEmpty(setting), "EVBEFEN_ADAPTER is not set: run the tests through .ci/run, which starts the stand-in adapter");
        return "LANSAVEX-" + setting.Substring(setting.LastIndexOf(':') + 1);
    }

    static SecureChannel Connect()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterName()));
        channel.Initialize();
        return channel;
    }

    [Fact]
    public void PairedAdapterIdentifiesItselfAndItsVehicleOverBluetooth()
    {
        var channel = Connect();
        try
        {
            Assert.Equal("2.6.0", channel.GetVersion());
            Assert.Equal("LX26-000417", channel.GetSerialNumber());
            channel.EndSession(); // the interface is authorised
            Assert.True(channel.VerifyPacket(new byte[] { 0x30, 0x7E, 0x7D }, 0x0F));
            var engine = new ChannelTransport(channel, 4095, 0x7E0, 0x7E8);
            engine.Connect();
            Assert.Equal(new[] { "JF1ZD8H61PG000417" }, engine.GetShortStrings());
            Assert.Equal(new[] { "A2WL510N", "22611AR56B" }, engine.GetLongStrings());
            engine.Disconnect();
        }
        finally
        {
            channel.StartSession();
        }
    }
}
