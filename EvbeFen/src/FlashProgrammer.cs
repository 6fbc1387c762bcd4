using System;
using System.IO;
using EvbeFen;

/// <summary>
/// A module's ROM programmer, the type its definition names as ProtocolType (made by the flash
/// runner with the handler constructor). It reads the ROM by address (service 0x23 with format 0x24:
/// a big-endian 32-bit address and 16-bit length, as the log readers send it) and writes it with
/// the download services the diagnostic session shows: the erase routine (0x31), request download
/// (0x34), transfer data (0x36, numbered blocks), transfer exit (0x37), then a module reset (0x11).
/// The ROM is RetryCount bytes long (each definition's ROM size) and starts at BaseAddress.
/// </summary>
internal class FlashProgrammer : Activatable
{
    /// <summary>
    /// The largest block one read request asks for.
    /// </summary>
    public const int MaxReadLength = 0x400;

    public FlashProgrammer(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
    }

    /// <summary>
    /// The app file of a loader the module runs from RAM while it is written; null when the module
    /// takes the download itself.
    /// </summary>
    protected virtual string PayloadName => null;

    /// <summary>
    /// The RAM address the loader is downloaded to and started at.
    /// </summary>
    protected virtual uint StartAddress => 0;

    /// <summary>
    /// The address of the ROM's first byte.
    /// </summary>
    protected virtual uint BaseAddress => 0;

    /// <summary>
    /// Whether the written ROM is read back and compared before the module is reset.
    /// </summary>
    protected virtual bool VerifyAfterWrite => true;

    public byte[] ReadRom(EcuDefinition ecu, Action<int> progress)
    {
        ProtocolSession session = CreateHandler(ecu);
        ExecuteProbe(ecu, session);
        try
        {
            return ReadMemory(session, BaseAddress, ecu.RetryCount, progress);
        }
        finally
        {
            session.Disconnect();
        }
    }

    public void WriteRom(EcuDefinition ecu, byte[] image, LogMessageHandler progress)
    {
        if (image.Length != ecu.RetryCount)
            throw new TransferException();

        ProtocolSession session = CreateHandler(ecu);
        ExecuteProbe(ecu, session);
        try
        {
            WriteMemory(session, image, progress);
        }
        finally
        {
            session.Disconnect();
        }
    }

    /// <summary>
    /// Erases the ROM, downloads the image (with the loader first where the module needs one),
    /// checks it when VerifyAfterWrite is set and resets the module.
    /// </summary>
    public void WriteMemory(ProtocolSession session, byte[] image, LogMessageHandler progress)
    {
        if (PayloadName != null)
        {
            byte[] payload;
            using (var stream = new MemoryStream())
            {
                using (Stream source = Dispatcher.OpenRead(PayloadName))
                    source.CopyTo(stream);
                payload = stream.ToArray();
            }
            Download(session, StartAddress, payload, null);
            session.Exchange(new Request(0x31, new byte[] { 1, 3, 4 }));
        }

        string status = ResourceText.GetString(2703);
        progress?.Invoke(status, 0);
        byte[] erase = new byte[11];
        erase[0] = 1;
        erase[1] = 0xFF;
        EndianBitConverter.WriteUInt32(BaseAddress, Endian.Big, erase, 3);
        EndianBitConverter.WriteUInt32((uint)image.Length, Endian.Big, erase, 7);
        session.Exchange(new Request(0x31, erase));
        progress?.Invoke(status, 100);

        status = ResourceText.GetString(2673);
        Download(session, BaseAddress, image, done => progress?.Invoke(status, (int)(100L * done / image.Length)));

        if (VerifyAfterWrite)
        {
            byte[] written = ReadMemory(session, BaseAddress, image.Length, null);
            if (!System.Linq.Enumerable.SequenceEqual(written, image))
                throw new Exception(ResourceText.GetString(2659));
        }

        session.SendAndReceive(new Request(0x11, new byte[] { 1 }), out var _);
    }

    public static byte[] ReadMemory(ProtocolSession session, uint address, int length, Action<int> progress)
    {
        byte[] data = new byte[length];
        int offset = 0;
        progress?.Invoke(0);
        while (offset < length)
        {
            int size = Math.Min(MaxReadLength, length - offset);
            byte[] request = new byte[7];
            request[0] = 0x24;
            EndianBitConverter.WriteUInt32(address + (uint)offset, Endian.Big, request, 1);
            EndianBitConverter.WriteUInt16((ushort)size, Endian.Big, request, 5);
            byte[] block = session.Exchange(new Request(0x23, request)).Payload;
            if (block.Length != size)
                throw new ProtocolException(ResourceText.GetString(2613));
            Array.Copy(block, 0, data, offset, size);
            offset += size;
            progress?.Invoke((int)(100L * offset / length));
        }
        return data;
    }

    /// <summary>
    /// Request download (format 0, 32-bit address and length), numbered blocks of the size the
    /// module allows less the two bytes of a block's header, then transfer exit.
    /// </summary>
    private static void Download(ProtocolSession session, uint address, byte[] data, Action<int> progress)
    {
        byte[] header = new byte[10];
        header[1] = 0x44;
        EndianBitConverter.WriteUInt32(address, Endian.Big, header, 2);
        EndianBitConverter.WriteUInt32((uint)data.Length, Endian.Big, header, 6);
        byte[] reply = session.Exchange(new Request(0x34, header)).Payload;
        int blockSize = EndianBitConverter.ReadUInt16(reply, Endian.Big, 1) - 2;

        byte sequence = 0;
        int offset = 0;
        progress?.Invoke(0);
        while (offset < data.Length)
        {
            sequence++;
            int size = Math.Min(blockSize, data.Length - offset);
            byte[] block = new byte[1 + size];
            block[0] = sequence;
            Array.Copy(data, offset, block, 1, size);
            session.Exchange(new Request(0x36, block));
            offset += size;
            progress?.Invoke(offset);
        }

        session.Exchange(new Request(0x37));
    }
}
