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
