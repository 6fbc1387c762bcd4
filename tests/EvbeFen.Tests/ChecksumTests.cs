using Xunit;

public class ChecksumTests
{
    [Fact]
    public void Checksum8WrapsModulo256AndHonoursTheRange()
    {
        Assert.Equal(0x01, Checksum8.ComputeChecksum8(new byte[] { 0xFF, 0x02 }));
        Assert.Equal(0x05, Checksum8.ComputeChecksum8Range(new byte[] { 0xFF, 0x02, 0x03 }, 1, 2));
        Assert.Throws<System.ArgumentOutOfRangeException>(() => Checksum8.ComputeChecksum8Range(new byte[2], 1, 2));
    }
}
