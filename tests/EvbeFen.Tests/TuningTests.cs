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
