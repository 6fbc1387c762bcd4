using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

internal class EcuDataReader2
{
  private ProtocolSession session;
  private EcuDefinition definition;

  public EcuDataReader2(ProtocolSession session, EcuDefinition definition)
  {
    this.session = session;
    this.definition = definition;
  }

  public DiagnosticTroubleCode[] ReadRecords()
  {
    if (!this.definition.SupportsFlash)
      throw new Exception(ResourceText.GetString(41085));
    int readTimeout = this.session.ReadTimeout;
    // The short read timeout applies only while reading records; the finally block restores the
    // caller's value even if a read throws.
    this.session.ReadTimeout = 500;
    DiagnosticTroubleCode[] codes;
    try
    {
      this.EnterMode();
      switch (this.definition.ChecksumScheme)
      {
        case Stage.Stage0:
          codes = this.ReadStoredObdCodes();
          break;
        case Stage.Stage1:
          codes = this.ReadPendingObdCodes();
          break;
        case Stage.Stage2:
          codes = this.ReadStoredCodes();
          break;
        case Stage.Stage3:
          codes = this.ReadPendingCodes();
          break;
        case Stage.Stage4:
          codes = this.ReadCodesByConfiguredGroup();
          break;
        case Stage.Stage5:
          codes = this.ReadStatusOfConfiguredCodes();
          break;
        case Stage.Stage6:
          codes = this.ReadCodesByConfiguredStatus();
          break;
        case Stage.Stage7:
          codes = this.ReadCodesByConfiguredMask();
          break;
        case Stage.Stage8:
          codes = this.ReadCodesWithFallback();
          break;
        case Stage.Stage9:
          codes = this.ReadCodesFromBothGroups();
          break;
        default:
          throw new Exception(ResourceText.GetString(41055));
      }
      // ExitMode runs only after a successful read; if the read throws, the unit is left in the
      // entered mode.
      this.ExitMode();
    }
    finally
    {
      this.session.ReadTimeout = readTimeout;
    }
    return codes;
  }

  public void RunService()
  {
    if (!this.definition.SupportsDataRead)
      throw new Exception(ResourceText.GetString(41020));
    this.EnterMode();
    switch (this.definition.AccessMode)
    {
      case RequestKind.Read:
        this.ClearObdCodes();
        break;
      case RequestKind.Write:
        this.ClearCodesConfigured();
        break;
      case RequestKind.Control:
        this.ClearCodesConfiguredFull();
        break;
      case RequestKind.Routine:
        this.ClearCodesWithFallback();
        break;
      case RequestKind.Report:
        this.ClearCodesSpecialMode();
        break;
      default:
        throw new Exception(ResourceText.GetString(40977));
    }
    // Unlike ReadRecords, the read timeout is left unchanged here, and an error skips ExitMode.
    this.ExitMode();
  }

  public bool CheckStatus()
  {
    if (!this.definition.SupportsDataRead)
      throw new Exception(ResourceText.GetString(41457));
    try
    {
      this.EnterMode();
      bool result;
      switch (this.definition.AccessMode)
      {
        case RequestKind.Report:
          result = this.CheckSpecialMode();
          break;
        default:
          result = this.CheckTesterPresent();
          break;
      }
      this.ExitMode();
      return result;
    }
    catch (ProtocolException)
    {
      return false;
    }
  }

  private void EnterMode()
  {
    ProtocolInterpreter enterInterpreter = this.definition.SegmentMap.EnterInterpreter;
    // A definition without an enter sequence talks to the unit in its current mode.
    if (enterInterpreter == null)
      return;
    enterInterpreter.Interpret(this.session);
  }

  private void ExitMode()
  {
    // Failures while leaving the mode are only traced, so a completed read or clear is never lost
    // because of them.
    try
    {
      ProtocolInterpreter exitInterpreter = this.definition.SegmentMap.ExitInterpreter;
      if (exitInterpreter == null)
        return;
      exitInterpreter.Interpret(this.session);
    }
    catch (Exception ex)
    {
      Trace.TraceWarning(ResourceText.GetString(41426) + ex.Message);
    }
  }

  private DiagnosticTroubleCode[] ParseCodes16(byte[] payload)
  {
    if (payload.Length < 1)
      throw new Exception(ResourceText.GetString(41403));
    byte num = payload[0];
    int length = payload.Length;
    // Example: a count byte of 3 requires exactly 1 + 3*2 = 7 bytes; a payload of just the count
    // byte 0 is valid and yields an empty array.
    int num1 = 1 + (int) num * 2;
    if (length != num1)
      throw new Exception(ResourceText.GetString(41389));
    DiagnosticTroubleCode[] codeArray = new DiagnosticTroubleCode[(int) num];
    for (int index = 0; index < (int) num; ++index)
    {
      ushort startAddress = EndianConverter.ReadUInt16(payload, EvbeFen.Endian.Big, 1 + index * 2);
      codeArray[index] = new DiagnosticTroubleCode(startAddress, new byte?());
    }
    return codeArray;
  }

  private DiagnosticTroubleCode[] ParseCodesWithStatus(byte[] payload)
  {
    if (payload.Length < 1)
      throw new Exception(ResourceText.GetString(41354));
    byte num = payload[0];
    int length = payload.Length;
    // Each record is a 16-bit code plus one status byte, so 2 codes require 1 + 2*3 = 7 bytes.
    int num1 = 1 + (int) num * 3;
    if (length != num1)
      throw new Exception(ResourceText.GetString(41340));
    DiagnosticTroubleCode[] codeArray = new DiagnosticTroubleCode[(int) num];
    for (int index = 0; index < (int) num; ++index)
    {
      ushort startAddress = EndianConverter.ReadUInt16(payload, EvbeFen.Endian.Big, 1 + index * 3);
      byte status = payload[1 + index * 3 + 2];
      codeArray[index] = new DiagnosticTroubleCode(startAddress, new byte?(status));
    }
    return codeArray;
  }

  private DiagnosticTroubleCode[] ParseCodes32(byte[] payload, byte format)
  {
    if (payload.Length < 1)
      throw new Exception(ResourceText.GetString(41309));
    // Count is derived from the length, not payload[1]: the first two bytes are skipped and each
    // record is 4 bytes. Example: 14 bytes give (14-2)/4 = 3 codes; a trailing partial record is
    // dropped, and a 1-byte payload gives 0 codes.
    int length = (payload.Length - 2) / 4;
    DiagnosticTroubleCode[] codeArray = new DiagnosticTroubleCode[length];
    for (int index = 0; index < length; ++index)
    {
      uint checksum = EndianConverter.ReadUInt32(payload, EvbeFen.Endian.Big, 2 + index * 4);
      // The fourth byte of each 4-byte record is also the low byte of the 32-bit value read above.
      byte length1 = payload[2 + index * 4 + 3];
      codeArray[index] = new DiagnosticTroubleCode(checksum, format, length1);
    }
    return codeArray;
  }

  private DiagnosticTroubleCode[] ReadCodesMultiFrame(byte serviceId)
  {
    List<DiagnosticTroubleCode> codeList = new List<DiagnosticTroubleCode>();
    this.session.Send(new Request(serviceId));
    int readTimeout = this.session.ReadTimeout;
    // The per-frame read timeout is longer here, and the caller's value is restored even when
    // parsing throws.
    this.session.ReadTimeout = 1000;
    try
    {
      int num = 0;
      RegisterId registerId;
      Reply reply;
      // Frames keep arriving with the default code until the unit ends the reply; any other code
      // stops the loop.
      while ((registerId = this.session.ReceiveResponse(out reply)) == default (RegisterId))
      {
        ++num;
        // Each frame carries exactly three 16-bit codes; a zero slot is padding and is skipped
        // below.
        if (reply.Payload.Length != 6)
          throw new Exception(ResourceText.GetString(41295));
        ushort startAddress = EndianConverter.ReadUInt16(reply.Payload, EvbeFen.Endian.Big, 0);
        ushort endAddress = EndianConverter.ReadUInt16(reply.Payload, EvbeFen.Endian.Big, 2);
        ushort num1 = EndianConverter.ReadUInt16(reply.Payload, EvbeFen.Endian.Big, 4);
        if (startAddress != (ushort) 0)
          codeList.Add(new DiagnosticTroubleCode(startAddress, new byte?()));
        if (endAddress != (ushort) 0)
          codeList.Add(new DiagnosticTroubleCode(endAddress, new byte?()));
        if (num1 != (ushort) 0)
          codeList.Add(new DiagnosticTroubleCode(num1, new byte?()));
      }
      // Only Reg01 marks a normal end of the reply; any other terminating code becomes an error.
      if (registerId != RegisterId.Reg01)
        throw ProtocolSession.CreateError(registerId);
      // A reply that ends before any frame is treated as an error too, even though the terminating
      // code was Reg01.
      if (num == 0)
        throw ProtocolSession.CreateError(registerId);
    }
    finally
    {
      this.session.ReadTimeout = readTimeout;
    }
    return codeList.ToArray();
  }

  private DiagnosticTroubleCode[] ReadStoredObdCodes() => this.ReadCodesMultiFrame((byte) 3);

  private DiagnosticTroubleCode[] ReadPendingObdCodes() => this.ReadCodesMultiFrame((byte) 7);

  private DiagnosticTroubleCode[] ReadStoredCodes() => this.ParseCodes16(this.session.Exchange(new Request((byte) 3)).Payload);

  private DiagnosticTroubleCode[] ReadPendingCodes() => this.ParseCodes16(this.session.Exchange(new Request((byte) 7)).Payload);

  private DiagnosticTroubleCode[] ReadCodesByGroup(byte group) => this.ParseCodes16(this.session.Exchange(new Request((byte) 19, new byte[1]
  {
    group
  })).Payload);

  private DiagnosticTroubleCode[] ReadCodesByConfiguredGroup() => this.ReadCodesByGroup(this.definition.SegmentMap.KwpDtcGroup);

  private DiagnosticTroubleCode[] ReadStatusOfCodes(ushort group)
  {
    byte[] numArray = EndianConverter.UInt16ToBytes(group, EvbeFen.Endian.Big);
    return this.ParseCodesWithStatus(this.session.Exchange(new Request((byte) 23, numArray)).Payload);
  }

  private DiagnosticTroubleCode[] ReadStatusOfConfiguredCodes() => this.ReadStatusOfCodes(this.definition.SegmentMap.DtcStatusGroup);

  private DiagnosticTroubleCode[] ReadCodesByStatus(byte status, ushort group)
  {
    byte[] numArray = new byte[3];
    numArray[0] = status;
    EndianConverter.WriteUInt16(group, EvbeFen.Endian.Big, numArray, 1);
    return this.ParseCodesWithStatus(this.session.Exchange(new Request((byte) 24, numArray)).Payload);
  }

  private DiagnosticTroubleCode[] ReadCodesByConfiguredStatus()
  {
    byte dtcStatus = this.definition.SegmentMap.DtcStatus;
    ushort dtcGroup = this.definition.SegmentMap.DtcGroup;
    return this.ReadCodesByStatus(dtcStatus, dtcGroup);
  }

  private DiagnosticTroubleCode[] ReadCodesByStatusMask(byte statusMask)
  {
    byte num = this.definition.SegmentMap.DtcFormat;
    byte[] buffer = new byte[2];
    buffer[0] = (byte) 2;
    buffer[1] = statusMask;
    return this.ParseCodes32(this.session.Exchange(new Request((byte) 25, buffer)).Payload, num);
  }

  private DiagnosticTroubleCode[] ReadCodesByConfiguredMask()
  {
    byte dtcStatusMask = this.definition.SegmentMap.DtcStatusMask;
    return this.ReadCodesByStatusMask(dtcStatusMask);
  }

  private DiagnosticTroubleCode[] ReadCodesWithFallback()
  {
    try
    {
      // If the status request times out, the 32-bit status-mask request with all mask bits set is
      // tried instead.
      return this.ReadStatusOfCodes((ushort) 65280);
    }
    catch (TimeoutException)
    {
      return this.ReadCodesByStatusMask(byte.MaxValue);
    }
  }

  /// <summary>
  /// Group 129 is read first, then 130, and the results are concatenated in that order. Either read
  /// failing fails the whole call.
  /// </summary>
  private DiagnosticTroubleCode[] ReadCodesFromBothGroups()
  {
    DiagnosticTroubleCode[] codeArray1 = this.ReadCodesByGroup((byte) 129);
    DiagnosticTroubleCode[] codeArray2 = this.ReadCodesByGroup((byte) 130);
    DiagnosticTroubleCode[] destinationArray = new DiagnosticTroubleCode[codeArray1.Length + codeArray2.Length];
    Array.Copy(codeArray1, 0, destinationArray, 0, codeArray1.Length);
    Array.Copy(codeArray2, 0, destinationArray, codeArray1.Length, codeArray2.Length);
    return destinationArray;
  }

  private void SendClearRequest(Request request)
  {
    for (int attempt = 1; ; ++attempt)
    {
      RegisterId registerId = this.session.SendAndReceive(request, out Reply _);
      // The default code means the clear was accepted.
      if (registerId == default (RegisterId))
        break;
      // Only Reg09 and Reg11 are retried; any other code fails at once. Giving up after attempt 10
      // bounds the wait to about nine one-second pauses.
      if (registerId != RegisterId.Reg09 && registerId != RegisterId.Reg11 || attempt >= 10)
        throw ProtocolSession.CreateError(registerId);
      Thread.Sleep(1000);
    }
  }

  private void ClearObdCodes() => this.SendClearRequest(new Request((byte) 4));

  private void ClearCodesByGroup(bool clearAll, ushort group)
  {
    if (clearAll)
    {
      this.SendClearRequest(new Request((byte) 20));
    }
    else
    {
      byte[] numArray = EndianConverter.UInt16ToBytes(group, EvbeFen.Endian.Big);
      this.SendClearRequest(new Request((byte) 20, numArray));
    }
  }

  private void ClearCodesConfigured()
  {
    bool clearAll = this.definition.SegmentMap.ClearAll;
    ushort clearGroup = this.definition.SegmentMap.ClearGroup;
    this.ClearCodesByGroup(clearAll, clearGroup);
  }

  private void ClearCodesByFullGroup(uint group)
  {
    // The buffer has only 3 bytes while a 32-bit value is written at offset 0.
    byte[] numArray = new byte[3];
    EndianConverter.WriteUInt32(group, EvbeFen.Endian.Big, numArray, 0);
    this.SendClearRequest(new Request((byte) 20, numArray));
  }

  private void ClearCodesConfiguredFull()
  {
    uint clearGroupFull = this.definition.SegmentMap.ClearGroupFull;
    this.ClearCodesByFullGroup(clearGroupFull);
  }

  private void ClearCodesWithFallback()
  {
    try
    {
      this.ClearCodesConfigured();
    }
    catch (VersionMismatchException)
    {
      this.ClearCodesConfiguredFull();
    }
  }

  private void ClearCodesSpecialMode()
  {
    // This path requires the session to be an EcuSession; any other session type makes the cast
    // throw.
    EcuSession ecuSession = (EcuSession) this.session;
    ecuSession.ExchangeWith(TransferMode.Write);
    ecuSession.Exchange(new Request((byte) 62));
    ecuSession.Exchange(new Request((byte) 20));
    ecuSession.Exchange(new Request((byte) 130));
  }

  private bool CheckSpecialMode()
  {
    EcuSession ecuSession = (EcuSession) this.session;
    if (!ecuSession.TryExchangeWith(TransferMode.Write))
      return false;
    // The reply code is ignored; reaching this point after the write-mode exchange counts as
    // responding.
    ecuSession.SendAndReceive(new Request((byte) 130), out Reply _);
    return true;
  }

  private bool CheckTesterPresent()
  {
    Request request = new Request((byte) 62, new byte[1]);
    // Any code other than Reg01, including the default, counts as responding.
    return this.session.SendAndReceive(request, out Reply _) != RegisterId.Reg01;
  }
}
