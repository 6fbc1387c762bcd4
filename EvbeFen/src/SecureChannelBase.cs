/// <summary>
/// The store of a vehicle's data blocks (registration and licence blocks per VIN) that the ROM
/// flashing session reads and writes by name and extension.
/// </summary>
internal abstract class SecureChannelBase
{
    public abstract byte[] ReadBlob(string fileName, string fileExtension);

    public abstract void WriteBlob(string fileName, string fileExtension, byte[] data);
}
