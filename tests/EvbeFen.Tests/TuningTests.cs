using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

public class TuningTests
{
    // The archives' entry codec: TryCompress packs (size + LZMA), Decompress unpacks it through the SevenZip stand-in.
    [Theory]
    [InlineData(typeof(PackageArchive))]
    [InlineData(typeof(PackedArchive))]
    public void ArchiveEntriesCompressAndDecompressThroughLzma(System.Type archive)
    {
        byte[] rom = System.Text.Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("MAP 0x1234;", 400)));
        var flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        object[] packed = { rom, null };
        Assert.True((bool)archive.GetMethod("TryCompress", flags).Invoke(null, packed));
        Assert.True(((byte[])packed[1]).Length < rom.Length / 4);
        object[] unpacked = { packed[1], null };
        archive.GetMethod("Decompress", flags).Invoke(RuntimeHelpers.GetUninitializedObject(archive), unpacked);
        Assert.Equal(rom, unpacked[1]);
        object[] incompressible = { new byte[] { 1, 2, 3 }, null };
        Assert.False((bool)archive.GetMethod("TryCompress", flags).Invoke(null, incompressible));
        Assert.Null(incompressible[1]);
    }
}

public class RomChecksumTests
{
    // A ROM's block table (start, inclusive end, checksum; big-endian, 12 bytes an entry) gets each
    // stale checksum rewritten as 0x5AA5A55A less the block's word sum; 0xFFFFFFFF entries are skipped,
    // a start past the image ends the table, and a checksum inside another entry's block is settled too.
    [Fact]
    public void ChecksumFixerRewritesStaleBlockChecksums()
    {
        var rom = new byte[0x100];
        for (int i = 0; i < 0x40; i++) rom[i] = (byte)(i * 7);
        void Entry(int at, uint start, uint end) { EndianBitConverter.WriteUInt32(start, EvbeFen.Endian.Big, rom, at); EndianBitConverter.WriteUInt32(end, EvbeFen.Endian.Big, rom, at + 4); }
        Entry(0x80, 0x00, 0x3F);
        Entry(0x8C, 0x80, 0x8F);
        Entry(0x98, 0xFFFFFFFF, 0x10);
        Entry(0xA4, 0x200, 0x2FF);
        var memory = new SegmentedMemory(rom, 0);
        new EvbeFen.ChecksumFixer(0x80).ApplyPatch(memory);
        uint Expected(uint start, int length) => 1520805210u - Checksum32.ComputeChecksum32Span(memory.SpanAt(start, length), EvbeFen.Endian.Big, 0);
        Assert.Equal(Expected(0x00, 0x40), memory.ReadUInt32(0x88, EvbeFen.Endian.Big));
        Assert.Equal(Expected(0x80, 0x10), memory.ReadUInt32(0x94, EvbeFen.Endian.Big));
        Assert.Equal(0u, memory.ReadUInt32(0xA0, EvbeFen.Endian.Big));
        Assert.Equal(0u, memory.ReadUInt32(0xAC, EvbeFen.Endian.Big));
    }
}

public class PerformanceTimingTests
{
    // A run's trap time is interpolated between the two samples around the mark (0-100 km/h: 96 km/h at
    // 800 ms, 108 km/h at 900 ms gives 833 ms), and the run ends once the speed limit is passed.
    [Fact]
    public void PerfRunnerInterpolatesTrapTimesAndStopsPastTheLimit()
    {
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var runner = (PerfRunner)RuntimeHelpers.GetUninitializedObject(typeof(PerfRunner));
        var done = new System.Threading.ManualResetEvent(false);
        typeof(PerfRunner).GetField("done", flags).SetValue(runner, done);
        typeof(PerfRunner).GetField("minSpeed", flags).SetValue(runner, 100);
        typeof(PerfRunner).GetMethod("Reset", flags).Invoke(runner, null);
        var track = typeof(PerfRunner).GetMethod("Track", flags);
        for (int i = 0; i <= 8; i++)
            track.Invoke(runner, new object[] { i * 100, i * 12 });
        Assert.False(done.WaitOne(0));
        track.Invoke(runner, new object[] { 900, 108 });
        Assert.True(done.WaitOne(0));
        var results = (EvbeFen.Tools.PerfResults)typeof(PerfRunner).GetMethod("GetResults", flags).Invoke(runner, new object[] { new[] { PerfMeas.Time0To100kph, PerfMeas.Time0To60mph, PerfMeas.SpeedMax } });
        Assert.Equal(833, results.Time0To100kph);
        Assert.Equal(800 + 100 * (97 - 96) / 12, results.Time0To60mph);
        Assert.Equal(108, results.SpeedMax);
    }
}

public class RomProgrammerTests
{
    // A module's memory behind the read (0x23) and download services (0x31 erase, 0x34, 0x36, 0x37,
    // 0x11 reset), answering as a module does; a request it refuses gets a negative reply.
    class Module : ProtocolSession
    {
        public byte[] Rom = new byte[0x900];
        public System.Collections.Generic.List<byte> Services = new System.Collections.Generic.List<byte>();
        public byte Refuse;
        uint next;
        readonly System.Collections.Generic.Queue<byte[]> replies = new System.Collections.Generic.Queue<byte[]>();
        public Module() : base(null) { }
        public override bool IsConnected => true;
        public override void Connect() { }
        public override void Disconnect() { }
        protected override byte[] ReadFrame(int timeout) => replies.Count > 0 ? replies.Dequeue() : null;
        protected override bool TryTransmit(byte[] frame)
        {
            Services.Add(frame[0]);
            uint At(int offset) => EndianBitConverter.ReadUInt32(frame, EvbeFen.Endian.Big, offset);
            byte[] data = new byte[0];
            if (frame[0] == Refuse) { replies.Enqueue(new byte[] { 0x7F, frame[0], 0x22 }); return true; }
            if (frame[0] == 0x23) data = Rom.Skip((int)At(2)).Take(EndianBitConverter.ReadUInt16(frame, EvbeFen.Endian.Big, 6)).ToArray();
            if (frame[0] == 0x31) System.Array.Fill(Rom, (byte)0xFF, (int)At(4), (int)At(8));
            if (frame[0] == 0x34) { next = At(3); data = new byte[] { 0x20, 3, 2 }; }
            if (frame[0] == 0x36) { frame.Skip(2).ToArray().CopyTo(Rom, next); next += (uint)frame.Length - 2; }
            replies.Enqueue(new byte[] { (byte)(frame[0] + 0x40) }.Concat(data).ToArray());
            return true;
        }
    }

    // A tune is erased over, downloaded in numbered blocks, read back and the module reset; the ROM
    // read returns what the module holds; a refused download fails the flash.
    [Fact]
    public void ProgrammerWritesReadsBackAndReadsTheRom()
    {
        var module = new Module();
        var programmer = new EcuFlasher(null, null);
        byte[] tune = Enumerable.Range(0, 0x900).Select(i => (byte)(i * 13)).ToArray();
        var steps = new System.Collections.Generic.List<int>();
        programmer.WriteMemory(module, tune, (name, percent) => steps.Add(percent));
        Assert.Equal(tune, module.Rom);
        Assert.Equal(new byte[] { 0x31, 0x34, 0x36, 0x36, 0x36, 0x37, 0x23, 0x23, 0x23, 0x11 }, module.Services);
        Assert.Equal(100, steps.Last());
        Assert.Equal(tune, FlashProgrammer.ReadMemory(module, 0, tune.Length, null));
        module.Refuse = 0x34;
        Assert.ThrowsAny<ProtocolException>(() => programmer.WriteMemory(module, new byte[0x900], null));
    }
}

// The flash runner against the stand-in vehicle interface (.ci/run starts it with its sample vehicle,
// whose engine keeps a 0x8000-byte ROM: 0xFF with its calibration id at 0x2000).
public class RomOverAdapterTests
{
    class Engine : EcuDefinition
    {
        public override string DisplayName => "";
        public override string ShortName => "";
        public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Ecm;
        public override string FamilyName => "";
        public override bool RequiresSeedKey => false;
        public override bool SupportsFlash => false;
        public override bool SupportsDataRead => false;
        public override TransferOptions MemoryLayout { get; } = new TransferOptions { Timeout = 0x7E0, MaxSize = 0x7E8 };
        public override System.Type ProtocolType => typeof(EcuFlasher);
        public override int RetryCount => 0x8000;
    }

    [Fact]
    public async System.Threading.Tasks.Task RomIsReadToAFileAndATuneFlashedStaysWritten()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        try
        {
            channel.EndSession();
            var runner = new TestRunner(channel, null);
            var engine = new Engine();
            string path = System.IO.Path.GetTempFileName();
            await runner.RunSessionAsync(engine, path, new System.Progress<NamedValue>());
            byte[] rom = System.IO.File.ReadAllBytes(path);
            System.IO.File.Delete(path);
            byte[] expected = Enumerable.Repeat((byte)0xFF, 0x8000).ToArray();
            System.Text.Encoding.ASCII.GetBytes("A2WL510N").CopyTo(expected, 0x2000);
            Assert.Equal(expected, rom);

            var programmer = new EcuFlasher(channel, null);
            byte[] tune = (byte[])rom.Clone();
            tune[0x10] = 0x42;
            programmer.WriteRom(engine, tune, null);
            Assert.Equal(tune, programmer.ReadRom(engine, null));
            programmer.WriteRom(engine, rom, null);
            Assert.Throws<TransferException>(() => programmer.WriteRom(engine, new byte[0x10], null));
        }
        finally
        {
            channel.StartSession();
        }
    }
}

// Generation A's flash session reads and writes a module's memory through the memory session
// (block transfer, scrambled with the key it sets) on the stand-in's engine.
public class RomSessionOverAdapterTests
{
    [Fact]
    public void ModuleMemoryReadsTheRomAndWritesATune()
    {
        IEcuSession link = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        link.Reset2();
        try
        {
            EcuInfo2 ecu = new StepWindow().Entries[0];
            var handler = new SlotStore(link, ecu.SlotLayout, ecu.GetAddressRange(ReadContext.Default));
            handler.Connect();
            var memory = new AppState.ModuleMemory(handler);
            byte[] rom = memory.ReadImage(0, 0x8000);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("A2WL510N"), rom.Skip(0x2000).Take(8));
            Assert.All(rom.Take(0x2000), b => Assert.Equal(0xFF, b));

            byte[] tune = (byte[])rom.Clone();
            tune[0x10] = 0x42;
            memory.EraseMemory(0, 0x8000);
            memory.WriteImageChecked(tune, 0);
            Assert.Equal(tune, memory.ReadImage(0, 0x8000));
            memory.EraseMemory(0, 0x8000);
            memory.WriteImageChecked(rom, 0);
            handler.Disconnect();
        }
        finally
        {
            link.Start();
        }
    }
}
