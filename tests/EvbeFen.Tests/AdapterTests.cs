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

    // Generation A's adapter list names the paired interface, and the link it opens speaks to it.
    [Fact]
    public void GenerationAListsThePairedAdapterAndConnectsToIt()
    {
        var connector = new DeviceConnector(new Android.App.Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        string name = "BT:" + AdapterName();
        Assert.Contains(name, connector.ListNames());
        IEcuSession session = new SecureChannel(connector.FetchAsync(name).Result);
        session.Reset2();
        try
        {
            Assert.Equal("2.6.0", session.ReadVersion());
            Assert.True(session.IsAlive());
        }
        finally
        {
            session.Start();
            connector.Flush();
        }
    }

    // The interface's PIN: set while there is none, then a wrong one is refused, the right one unlocks,
    // and three wrong ones in a row lock it out; generation A reads the same answers as ReadResult.
    [Fact]
    public void WrongAdapterPinIsRefusedAndTheRightOneUnlocks()
    {
        var channel = Connect();
        try
        {
            IFileStore store = channel;
            Assert.False(store.IsValid());
            store.Select("4321");
            Assert.True(store.IsValid());
            Assert.Equal(ReadResult.Partial, ((IDataChannel)channel).Resolve("1234"));
            Assert.False(store.IsConnected());
            Assert.Equal(LookupResult.NotFound, store.FindLookup("4321"));
            Assert.True(store.IsConnected());
            Assert.Equal(LookupResult.Found, store.FindLookup("0000"));
            Assert.Equal(LookupResult.Found, store.FindLookup("0001"));
            Assert.Equal(LookupResult.Ambiguous, store.FindLookup("0002"));
            Assert.Equal(ReadResult.Failed, ((IDataChannel)channel).Resolve("4321"));
        }
        finally
        {
            channel.StartSession();
        }
    }
}
