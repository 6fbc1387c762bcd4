/*
 * Uploads a byte array to the device over the channel in one of two ways, each a fixed series of
 * request packets. SendData first checks the device (command 16). It then sends 1024-byte blocks,
 * each tagged with command 17 and a block index, and finally waits on a command 18 frame.
 * UploadFile instead sends a header with the file name and size, then 1024-byte frames under
 * command 33, then asks for status with command 34. Every reply byte that is nonzero throws
 * TransportException and stops the upload. The Async methods only run these calls through
 * Task.Run.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;



internal partial class SecureChannel : 
  IEcuConnection,
  IFileStore
{
    public void SendData(byte[] data, Action<int> progress = null)
  {
    if (progress != null)
      progress(0);
    // The device check comes before any block is sent, so a nonzero reply aborts with nothing
    // transferred.
    VerifyDevice();
    int num = data.Length;
    uint num2 = 0;
    for (int index = 0; index < data.Length; index += 1024)
    {
      // Each block reports 10 + 80 * index / length. With 4096 bytes, the blocks start at 0, 1024,
      // 2048 and 3072 and report 10, 30, 50 and 70.
      if (progress != null)
        progress(10 + 80 * index / data.Length);
      // num counts the bytes still unsent, so the last block is cut to the remainder. Empty data
      // skips the loop but still verifies the device and waits for ready.
      int length = num > 1024 ? 1024 : num;
      byte[] block = new byte[length];
      Array.Copy((Array) data, index, (Array) block, 0, length);
      SendPacket(block, num2);
      ++num2;
      num -= length;
    }
    if (progress != null)
      progress(90);
    WaitForReady();
    if (progress == null)
      return;
    progress(100);
  }

  public Task SendNameAsync(string name, Action<int> progress)
  {
    return Task.Run(() => UploadFirmware(name, progress));
  }

  public Task SendDataAsync(byte[] data, Action<int> progress)
  {
    return Task.Run(() => SendData(data, progress));
  }

  private void VerifyDevice()
  {
    if ((int) this.RequestByte(0, (byte) 16, 10000, global::ToggleState.Off) != 0)
      throw new TransportException(ResourceText.GetString(29304));
  }

  private void SendPacket(byte[] block, uint blockIndex)
  {
    // Payload layout is command 17 at byte 0, the block index in bytes 1–4, then the block from
    // offset 5. A 1024-byte block gives 1029 bytes.
    byte[] apduBytes = new byte[5 + block.Length];
    Packet2 packet = new Packet2()
    {
            Header = global::ToggleState.Off,
            Type = 0,
            Payload = apduBytes
    };
    this.WriteByte(apduBytes, 0, (byte) 17);
    this.WriteUInt32(apduBytes, (byte) 1, blockIndex);
    Array.Copy((Array) block, 0, (Array) apduBytes, 5, block.Length);
    if ((int) this.GetByteValue(packet, 10000) != 0)
      throw new TransportException(ResourceText.GetString(29261));
  }

  private void WaitForReady()
  {
    Packet2 packet = this.BuildFrame(0, (byte) 18, global::ToggleState.Off);
    this.WaitForPacket(packet, 2000);
  }

  public void UploadFile(string fileName, byte[] content, Action<int> progress = null)
  {
    this.SendFileHeader(fileName, (uint) content.Length);
    int remaining = content.Length;
    int offset = 0;
    int lastPercent = 0;
    while (remaining > 0)
    {
      // The frame is always 1024 bytes long. A shorter final chunk leaves zeros after its data,
      // while the header carries the true content length.
      byte[] frame = new byte[1024];
      int length = remaining > frame.Length ? frame.Length : remaining;
      Array.Copy((Array) content, offset, (Array) frame, 0, length);
      this.SendFrame(frame);
      offset += length;
      remaining -= length;
      // Progress is ChunkSize * offset / content.Length. It is passed on only when the value
      // changes.
      int percent = ChunkSize * offset / content.Length;
      if (percent != lastPercent)
      {
        if (progress != null)
          progress(percent);
        lastPercent = percent;
      }
    }

    // The status check still runs for empty content, after the header and with no frames sent.
    this.CheckUploadStatus();
  }

  public Task UploadFileAsync(string fileName, byte[] content, Action<int> progress = null)
  {
    return Task.Run(() => UploadFile(fileName, content, progress));
  }

  private void SendFileHeader(string fileName, uint fileSize)
  {
    byte[] bytes = Encoding.ASCII.GetBytes(fileName);
    // The layout is a command byte, the ASCII name, a zero terminator, then the 4-byte size. For
    // "a.bin" that is 11 bytes, with the size at offset 7.
    byte[] apduBytes = new byte[1 + bytes.Length + 1 + 4];
    Packet2 packet = new Packet2()
    {
            Header = global::ToggleState.Off,
            Type = 0,
            Payload = apduBytes
    };
    this.WriteByte(apduBytes, 0, (byte) BlockSize);
    Array.Copy((Array) bytes, 0, (Array) apduBytes, 1, bytes.Length);
    this.WriteByte(apduBytes, 1 + bytes.Length, (byte) 0);
    this.WriteUInt32(apduBytes, 1 + bytes.Length + 1, fileSize);
    byte num = this.GetByteValue(packet, ReadTimeoutMs2);
    if ((int) num != 0)
      throw new TransportException(string.Format(ResourceText.GetString(29214), (object) num));
  }

  private void SendFrame(byte[] frame)
  {
    byte[] apduBytes = new byte[1 + frame.Length];
    Array.Copy((Array) frame, 0, (Array) apduBytes, 1, frame.Length);
    this.WriteByte(apduBytes, 0, (byte) 33);
    Packet2 packet = new Packet2()
    {
            Header = global::ToggleState.Off,
            Type = 0,
            Payload = apduBytes
    };
    byte num = this.GetByteValue(packet, ReadTimeoutMs2);
    if ((int) num != 0)
      throw new TransportException(string.Format(ResourceText.GetString(29676), (object) num));
  }

  private void CheckUploadStatus()
  {
    Packet2 packet = this.BuildFrame(0, (byte) 34, global::ToggleState.Off);
    byte num = this.GetByteValue(packet, ReadTimeoutMs2);
    if ((int) num != 0)
      throw new TransportException(string.Format(ResourceText.GetString(29626), (object) num));
  }
}
