/*
 * Real-time logging source that polls a list of memory addresses over an ECU connection. Start
 * locks the connection, sends one request naming every address, and records the start time. Each
 * GetDelay call then reads a reply, checks it, decodes each parameter from its address's position,
 * and reports the time elapsed since Start. Stop restores timing and unlocks. SendRequest and
 * GetDelay both read _addresses, and within this code only Unsubscribe sets it, through
 * BuildAddressList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using EvbeFen;
using EvbeFen.Logging;

internal class LogSession : LogSource
{
  private const int LockTimeout = 4800;
  private const int MaxAddresses = 43;
  private uint[] _addresses;
  private DateTime _startTime;

  private readonly string[] _lookupNames = new[] {ParameterNames.NameFor257};

  public override string[] LookupNames
  {
    get { return _lookupNames; }
  }

  public override bool IsRealTime
  {
    get { return true; }
  }

  public LogSession(Session session)
    : base(session)
  {
  }

  public override void Unsubscribe()
  {
    base.Unsubscribe();
    BuildAddressList();
  }

  public override void Start(IEcuConnection connection)
  {
    connection.TryLock(LockTimeout);
    SendRequest(connection);
    _startTime = DateTime.Now;
    AdjustTiming(connection);
    Thread.Sleep(250);
  }

  public override void GetDelay(IEcuConnection connection, out TimeSpan delay)
  {
    Packet reply = ReadReply(connection);

    if (reply.Payload[0] != 0xE8)
    {
      throw new Exception(ResourceText.GetString(40278));
    }

    // The reply holds one leading byte plus one byte per address, so three listed addresses give a
    // four-byte payload.
    if (reply.Payload.Length != 1 + _addresses.Length)
    {
      throw new Exception(ResourceText.GetString(40252));
    }

    for (int i = 0; i < Params.Count; i++)
    {
      uint address = Params[i].ReadAddress;
      // The offset is the first occurrence of the parameter's start address after the leading
      // byte. A multi-byte value continues into the following bytes, which BuildAddressList placed
      // consecutively.
      int offset = 1 + Array.IndexOf(_addresses, address);

      DecodeValue(i, reply.Payload, offset, Endian.Big);
    }

    delay = DateTime.Now - _startTime;
  }

  public override void Stop(IEcuConnection connection)
  {
    AdjustTiming(connection);
    connection.Unlock();
  }

  private void BuildAddressList()
  {
    List<uint> addresses = new List<uint>();

    foreach (LogParam param in Params)
    {
      uint address = param.ReadAddress;

      // Only start addresses are checked, so a parameter whose start address is already listed,
      // even as a later byte of another parameter, adds nothing. An address of 0x100 with size 2
      // adds 0x100 and 0x101.
      if (!addresses.Contains(address))
      {
        int size = param.DataSize;

        for (int i = 0; i < size; i++)
        {
          addresses.Add((uint)((long) address + i));
        }
      }
    }

    _addresses = addresses.ToArray();

    // The limit applies to the expanded byte count, not the parameter count, and is checked only
    // after the whole list is built.
    if (_addresses.Length > MaxAddresses)
    {
      throw new Exception(ResourceText.GetString(40228));
    }
  }

  private void AdjustTiming(IEcuConnection connection)
  {
    connection.TryAdjust(100, 100);
  }

  private void SendRequest(IEcuConnection connection)
  {
    Packet request;
    int i;
    uint address;
    // Two fixed header bytes plus three bytes per address.
    byte[] data = new byte[2 + 3 * _addresses.Length];
    data[0] = 0xA8;
    data[1] = 0x01;

    for(i = 0; i < _addresses.Length; i ++)
    {
      address = _addresses[i];

      // Each address is sent big-endian as its low 24 bits, so 0x012345 becomes 01 23 45, and
      // higher bits are dropped.
      data[2 + 3 * i] = (byte) (address >> 16);
      data[3 + 3 * i] = (byte) (address >> 8);
      data[4 + 3 * i] = (byte) address;
    }

    AccessOptions header = Session.Frame.DefaultConnectionSettings;

    request = new Packet(header, data);
    connection.TrySetOption(request);
  }

  private Packet ReadReply(IEcuConnection connection)
  {
    // Packets whose Version is not 0xF0 are discarded and reading continues; a failed read throws
    // instead of returning.
    while (true)
    {
      Packet reply;
      bool received = connection.TryGetOption(out reply);

      if (!received)
      {
        throw new Exception(ResourceText.GetString(33530));
      }

      if (reply.Version == 0xF0)
      {
        return reply;
      }
    }
  }
}
