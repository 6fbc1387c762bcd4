using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class CommsTests
{
    class LoopTransport : Transport2
    {
        public List<byte[]> Written = new List<byte[]>();
        public override event EventHandler<DataReceivedEventArgs> DataReceived;
        public override void Open() { }
        public override void Close() { }
        public override bool IsConnected => true;
        public override void Write2(byte[] buffer, int offset, int count) => Written.Add(buffer.Skip(offset).Take(count).ToArray());
        public void Receive(byte[] data) => DataReceived?.Invoke(this, new DataReceivedEventArgs(data));
    }

    [Fact]
    public void AdapterFramesAreEscapedChecksummedAndDecoded()
    {
        var transport = new LoopTransport();
        var channel = new EncryptedFrameChannel(transport) { Key = new byte[32] };
        var received = new List<Packet2>();
        channel.MessageReceived += (s, p) => received.Add(p);
        channel.Attach();
        byte[] payload = { 0x7E, 0x7D, 1, 2, 3 };
        channel.Send(new Packet2 { Type = 5, Header = ToggleState.Off, Payload = payload });
        channel.Send(new Packet2 { Type = 6, Header = ToggleState.On, Payload = payload });
        byte[] plain = transport.Written[0];
        Assert.Equal(new byte[] { 0x7E, 0, 9, 0, 5, 0, 5, 0, 0x7D, 0x5E, 0x7D, 0x5D, 1, 2, 3 }, plain.Take(15).ToArray());
        Assert.Equal(1, plain.Count(b => b == 0x7E));
        foreach (var frame in transport.Written) transport.Receive(frame);
        Assert.Equal(new byte[] { 5, 6 }, received.Select(p => p.Type));
        Assert.All(received, p => Assert.Equal(payload, p.Payload));
        plain[^2] ^= 1; // checksum byte
        transport.Receive(plain);
        Assert.Equal(2, received.Count);
    }

    [Fact]
    public void XteaCipherRoundTripsAndPadsToBlocks()
    {
        byte[] key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        foreach (int length in new[] { 5, 16 })
        {
            byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
            byte[] encrypted = XteaCipher.Encrypt(data, key);
            Assert.Equal(length == 16 ? 17 : 8, encrypted.Length);
            Assert.NotEqual(data, encrypted.Take(length));
            Assert.Equal(data, XteaCipher.Decrypt(encrypted, key));
        }
    }

    // The archive streams seek by keystream position: a buffer ciphered in pieces equals it ciphered whole, and twice is plain.
    [Fact]
    public void StreamCiphersArePositionalAndSelfInverse()
    {
        var ciphers = new Action<byte[], int, int, byte[], byte[], int>[] { Salsa20.XorKeystream, KeystreamCipher.ApplyKeystream };
        byte[] key = Enumerable.Range(3, 32).Select(i => (byte)i).ToArray(), nonce = { 1, 2, 3, 4, 5, 6, 7, 8 };
        byte[] plain = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
        foreach (var xor in ciphers)
        {
            byte[] whole = (byte[])plain.Clone(), pieces = (byte[])plain.Clone();
            xor(whole, 0, 200, key, nonce, 0);
            xor(pieces, 0, 70, key, nonce, 0);
            xor(pieces, 70, 130, key, nonce, 70);
            Assert.Equal(whole, pieces);
            Assert.NotEqual(plain, whole);
            xor(whole, 0, 200, key, nonce, 0);
            Assert.Equal(plain, whole);
        }
    }

    class QueuedHandler : ProtocolHandler2
    {
        public Queue<byte[]> Frames = new Queue<byte[]>();
        public List<byte[]> Sent = new List<byte[]>();
        public QueuedHandler() : base(null) { }
        public override bool IsConnected => true;
        public override void Connect() { }
        public override void Disconnect() { }
        protected override bool CheckResponse(byte[] frame) { Sent.Add(frame); return true; }
        protected override byte[] ReadFrame(int timeout) => Frames.Count > 0 ? Frames.Dequeue() : null;
    }

    [Fact]
    public void RepliesMatchTheRequestAndNegativeRepliesBecomeFaults()
    {
        var handler = new QueuedHandler();
        // a stray reply is skipped, "pending" (0x78) waits on, the 0x62 reply answers 0x22
        handler.Frames.Enqueue(new byte[] { 0x50, 1 });
        handler.Frames.Enqueue(new byte[] { 0x7F, 0x22, 0x78 });
        handler.Frames.Enqueue(new byte[] { 0x62, 0xF1, 0x90, 0x41 });
        Assert.Equal(FaultCode.Fault0, handler.TryReadKeyedBlock(0xF190, out byte[] data));
        Assert.Equal(new byte[] { 0x22, 0xF1, 0x90 }, handler.Sent[0]);
        Assert.Equal(new byte[] { 0x41 }, data);
        // 0x31 request out of range, then no reply at all
        handler.Frames.Enqueue(new byte[] { 0x7F, 0x1A, 0x31 });
        Assert.Equal(FaultCode.Fault15, handler.TryReadIndexedBlock(0x87, out data));
        Assert.Null(data);
        Assert.Throws<CodeReadException>(() => handler.SendAndReceive(new Request(0x3E)));
    }

    // A TCM part number read enters session 0xC0 and leaves it again (0x81), here after a refused read.
    [Fact]
    public void TcmPartNumberReadRestoresTheSession()
    {
        var handler = new QueuedHandler();
        handler.Frames.Enqueue(new byte[] { 0x50, 0xC0 });
        handler.Frames.Enqueue(new byte[] { 0x7F, 0x21, 0x31 });
        handler.Frames.Enqueue(new byte[] { 0x50, 0x81 });
        var reader = new HandlerCalibrationIdReader(handler, EvbeFen.EcuType.Tcm) { SuppressErrors = true };
        Assert.Null(reader.GetCalibrationId(EvbeFen.CalibrationIdType.DrabetixPartNumber));
        Assert.Equal(new[] { new byte[] { 0x10, 0xC0 }, new byte[] { 0x21, 0x83 }, new byte[] { 0x10, 0x81 } }, handler.Sent);
    }

    [Fact]
    public void SimulatedModulesAnswerDiagnosticRequests()
    {
        var unit = new ImageDecoder();
        var replies = new List<byte[]>();
        unit.PayloadReceived += (s, data) => replies.Add(data);
        unit.HandlePayload(new byte[] { 0x10, 0xC0 });
        unit.HandlePayload(new byte[] { 0x27, 0x81 });
        Assert.Equal(new byte[] { 0x50, 0xC0 }, replies[0]);
        Assert.Equal(new byte[] { 0x67, 0x81, 0, 0, 0, 0 }, replies[1]);
        Assert.Throws<SettingsDataException>(() => unit.HandlePayload(new byte[] { 0x10, 0x05 }));
        // the other generation's twin answers tester present the same way
        var twin = new RawPacketHandler();
        twin.RawDataReceived += (s, data) => replies.Add(data);
        twin.ProcessRequest(new byte[] { 0x3E });
        Assert.Equal(new byte[] { 0x7E }, replies[2]);
        // a K-line module answers with tester and module addresses swapped
        var kline = new HeaderReader();
        Packet reply = default;
        kline.ControlReceived += (s, p) => reply = p;
        kline.HandleControl(new Packet { Flags = 0xF1, Version = 0x10, Payload = new byte[] { 0x3E } });
        Assert.Equal(new byte[] { 0x7E }, reply.Payload);
        Assert.Equal((0x10, 0xF1), (reply.Flags, reply.Version));
    }

    // A simulated unit's download request: the service byte, one byte, a 3-byte address, a byte count, the
    // encrypted data and two trailing bytes; the data lands at that address, in both generations' simulators.
    [Fact]
    public void SimulatedModulesWriteADownloadAtItsAddress()
    {
        byte[] plain = { 1, 2, 3, 4, 5, 6, 7, 8 };
        byte[] Download(uint key) =>
            new byte[] { 0x34, 0x00, 0x00, 0x10, 0x00, 8 }.Concat(BlockCipher2.Encrypt(plain, key)).Concat(new byte[2]).ToArray();
        var unit = new ImagedUnit();
        unit.HandlePayload(Download(unit.Counter));
        Assert.Equal(plain, unit.MemoryImage.Skip(0x1000).Take(8).ToArray());
        var twin = new ImagedTwin();
        twin.ProcessRequest(Download(twin.SequenceNumber));
        Assert.Equal(plain, twin.CalibrationData.Skip(0x1000).Take(8).ToArray());
    }

    class ImagedUnit : ImageDecoder
    {
        readonly byte[] image = new byte[0x10000];
        public override byte[] MemoryImage => image;
    }

    class ImagedTwin : ScoreHandler
    {
        readonly byte[] image = new byte[0x10000];
        public override byte[] CalibrationData => image;
    }

    class DemoModule : EcuDefinition
    {
        public override string DisplayName => ResourceText.GetString(10932); // a simulator's registry name
        public override string ShortName => "";
        public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Ecm;
        public override string FamilyName => "";
        public override bool RequiresSeedKey => false;
        public override bool SupportsFlash => false;
        public override bool SupportsDataRead => true;
        public override TransferOptions MemoryLayout { get; } = new TransferOptions { Timeout = 0x7E0, MaxSize = 0x7E8 };
        public override EvbeFen.Logging.LogParam[] LoadLogParams(string key) => new EvbeFen.Logging.LogParam[0];
    }

    class DemoVehicle : EcuProfile
    {
        public DemoVehicle() { AddModule(new DemoModule()); }
        public override string ProfileName => "";
        public override string ProfileTitle => "";
        public override string ProfileCode => "";
    }

    [Fact]
    public void DemoVehicleAnswersOverItsLink()
    {
        var profile = new DemoVehicle();
        var link = new SerialLink(profile);
        link.Initialize();
        var session = new ChannelTransport(link, 500000, profile.Modules[0].MemoryLayout);
        session.Connect();
        Assert.Equal(new byte[] { 0xC0 }, session.Exchange(new Request(0x10, new byte[] { 0xC0 })).Payload);
        // a module at other ids hears nothing: the read times out
        session.Disconnect();
        var other = new ChannelTransport(link, 500000, 0x7E1, 0x7E9) { ReadTimeout = 50 };
        other.Connect();
        Assert.Throws<MissingDataException>(() => other.Exchange(new Request(0x3E)));
    }

    // A run on the demo link that meets an empty reply (tester present) ends: the read reports the end.
    [Fact]
    public void DemoRunEndsOnAnEmptyReply()
    {
        var profile = new DemoVehicle();
        var link = new SerialLink(profile);
        link.Initialize();
        link.ApplyProfile(new ByteArrayCollection { Items = { profile.Modules[0].MemoryLayout, new byte[] { 0x3E } } });
        link.SetEnabled(true);
        var read = System.Threading.Tasks.Task.Run(() => link.GetStatus());
        Assert.True(((System.IAsyncResult)read).AsyncWaitHandle.WaitOne(5000));
        Assert.NotNull(read.Exception);
    }

    class TimedModule : EcuInfo2
    {
        public override string DisplayName => StringTable.GetString(27842); // TypeRegistry's name of TimerRequestHandler
        public override AddressRange2 GetAddressRange(ReadContext context) => new AddressRange2 { RequestId = 0x7E0, ResponseId = 0x7E8 };
    }

    class TimedVehicle : EcuProvider
    {
        public TimedVehicle() { AddEntry(new TimedModule()); }
        public override string DisplayName => "";
        public override string Summary => "";
        public override string LookupKey => "";
    }

    // Generation A's demo link reaches its simulators, on EcuProtocol: routine 1 starts, tester present is answered.
    [Fact]
    public void GenerationADemoVehicleAnswersOverItsLink()
    {
        var provider = new TimedVehicle();
        var link = new ProtocolChannel(provider);
        link.Reset2();
        var session = new SlotStore(link, 6, provider.Entries[0].GetAddressRange(ReadContext.Default));
        session.Connect();
        Assert.Equal(new byte[] { 0x01, 0x01 }, session.Exchange(new Request(0x31, new byte[] { 0x01, 0x00 })).Payload);
        Assert.Empty(session.Exchange(new Request(0x3E)).Payload);
    }

    // A run on generation A's demo link that meets an empty reply (tester present) ends: the read reports the end.
    [Fact]
    public void GenerationADemoRunEndsOnAnEmptyReply()
    {
        var provider = new TimedVehicle();
        var link = new ProtocolChannel(provider);
        link.Reset2();
        link.ApplyConfig(new ByteArrayCollection { Items = { provider.Entries[0].GetAddressRange(ReadContext.Default), new byte[] { 0x3E } } });
        link.SetDebug(true);
        var read = System.Threading.Tasks.Task.Run(() => link.GetReadStatus());
        Assert.True(((System.IAsyncResult)read).AsyncWaitHandle.WaitOne(5000));
        Assert.NotNull(read.Exception);
    }

    class QueuedKlineSession : DeviceSession
    {
        public Queue<byte[]> Frames = new Queue<byte[]>();
        public QueuedKlineSession() : base(null, 10400, new AccessOptions()) { }
        public override bool IsConnected => true;
        protected override bool CheckResponse(byte[] frame) => true;
        protected override byte[] ReadFrame(int timeout) => Frames.Count > 0 ? Frames.Dequeue() : null;
    }

    [Fact]
    public void KlineTextComesInNumberedChunks()
    {
        var session = new QueuedKlineSession();
        session.Frames.Enqueue(new byte[] { 0x49, 0x01, 0x03 }); // 3: two chunks follow
        session.Frames.Enqueue(new byte[] { 0x49, 0x02, 0x01, (byte)'J', (byte)'F', (byte)'1', (byte)'A' });
        session.Frames.Enqueue(new byte[] { 0x49, 0x02, 0x02, (byte)'B', 0, 0, 0 });
        Assert.Equal(FaultCode.Fault0, session.ReadStringTable(2, 17, out string[] vin, true));
        Assert.Equal(new[] { "JF1AB" }, vin);
        session.Frames.Enqueue(new byte[] { 0x49, 0x01, 0x03 });
        session.Frames.Enqueue(new byte[] { 0x49, 0x02, 0x02, 1, 2, 3, 4 }); // chunk out of order
        Assert.Equal(FaultCode.Fault2, session.ReadStringTable(2, 17, out vin, true));
    }
}
