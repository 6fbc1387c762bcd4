/*
 * Identifies the engine or transmission calibration of a connected vehicle and turns it into a
 * catalog identifier. At construction it loads an ECU catalog from a compressed XML file. Each
 * read first probes the CAN bus to learn which controller family answers, opens a session on that
 * family's request and response ids, and tries a fixed sequence of calibration-id queries,
 * matching each raw id by prefix against the catalog. If that primary path yields nothing usable,
 * a secondary path tries three serial-line sessions in turn. A final ordered mapping turns matched
 * catalog ids, sometimes combined with a transmission id, into the returned string, and every step
 * shares the one IEcuSession passed in, connecting and disconnecting within itself so sessions
 * never overlap.
 */
#nullable disable
using EvbeFen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

internal class CalibrationReader
{
  /// <summary>
  /// Bit rate used for the probe and for every CAN session, including the transmission read.
  /// </summary>
  private const int VcuBaudRate = 500000;
  /// <summary>
  /// Bit rate of the first two serial stages in ReadLegacyIdentification; the transmission read
  /// uses VcuBaudRate, not this value.
  /// </summary>
  private const int TcuBaudRate = 10400;
  /// <summary>
  /// Bit rate of the last serial stage, the fast-init K-line session.
  /// </summary>
  private const int LegacyBaudRate = 4800;
  /// <summary>
  /// Shared low-level link: the probe drives it directly, while each reader wraps it in a session
  /// object for the length of one query sequence.
  /// </summary>
  private IEcuSession connectionParameters;
  /// <summary>
  /// Catalog loaded once in the constructor; CheckForPartNumber is the only code that reads it.
  /// </summary>
  private VehicleRecognition ecuIds;

  /// <summary>
  /// When false, the CAN probe and all its family readers are skipped.
  /// </summary>
  public bool EnableStandardQuery { get; set; } = true;

  /// <summary>
  /// When false, the three serial stages are skipped, so a failed primary read returns null at
  /// once.
  /// </summary>
  public bool EnableExtendedQuery { get; set; } = true;

  /// <summary>
  /// A null link throws ArgumentNullException before the catalog is loaded. Because the catalog is
  /// loaded here, a missing or malformed catalog file surfaces as an exception from the constructor
  /// rather than from a later read.
  /// </summary>
  public CalibrationReader(IEcuSession connectionParameters)
  {
    CalibrationReader calibrationReader = this;
    IEcuSession connectionParameters1 = connectionParameters;
    if (connectionParameters == null)
      throw new ArgumentNullException(StringTable.GetString(27377));
    calibrationReader.connectionParameters = connectionParameters1;
    this.ecuIds = this.GetEcuIds();
  }

  /// <summary>
  /// Runs the blocking read on the thread pool. The token is observed only at the checkpoints in
  /// TryReadCalibrationId and ReadEcmIdentification, so cancellation takes effect between queries,
  /// not during one.
  /// </summary>
  public async Task<string> ReadCalibrationIdAsync(CancellationToken token) => await Task.Run<string>((Func<string>) (() => this.ReadCalibrationIdWithToken(token)));

  public async Task<string> ReadCalibrationIdDefaultAsync() => await this.ReadCalibrationIdAsync(CancellationToken.None);

  public string ReadCalibrationId() => this.ReadCalibrationIdWithToken(CancellationToken.None);

  /// <summary>
  /// Tries the primary path, then the secondary one, and returns the first non-null result. Null
  /// means no enabled path produced a mapped id; with both flags false it returns null without
  /// touching the link.
  /// </summary>
  public string ReadCalibrationIdWithToken(CancellationToken token)
  {
    if (this.EnableStandardQuery)
    {
      string str = this.ReadPrimaryIdentification(token);
      if (str != null)
        return str;
    }
    if (this.EnableExtendedQuery)
    {
      string str = this.ReadSecondaryIdentification(token);
      if (str != null)
        return str;
    }
    return (string) null;
  }

  private string ReadPrimaryIdentification(CancellationToken token)
  {
    // The transmission is read only when the engine id is null or one of the values
    // IsIdentificationInvalid lists; otherwise idTcm stays null, and every idTcm-dependent branch
    // of ReformatForSpecialCases stays unmatched.
    string idEcm = this.ReadEcmIdentification(token);
    string idTcm = (string) null;
    if (this.IsIdentificationInvalid(idEcm))
      idTcm = this.ReadTcmIdentification(token);
    return this.ReformatForSpecialCases(idEcm, idTcm, CalibrationReader.CalibrationSource.Primary);
  }

  private string ReadSecondaryIdentification(CancellationToken token)
  {
    // The serial path never reads a transmission, so the mapping sees idTcm as null and takes the
    // Secondary output wherever the table has one.
    string idEcm = this.ReadLegacyIdentification(token);
    return this.ReformatForSpecialCases(idEcm, (string) null, CalibrationReader.CalibrationSource.Secondary);
  }

  private string ReadEcmIdentification(CancellationToken token)
  {
    (CalibrationReader.EcuFamily family, bool obdExpected) = this.ProbeEcuFamily();
    // Cancellation is checked after the probe, which has no checkpoint of its own, and before any
    // session is opened.
    token.ThrowIfCancellationRequested();
    switch (family)
    {
      case CalibrationReader.EcuFamily.None:
        return (string) null;
      case CalibrationReader.EcuFamily.DrabetixEcm:
        return this.ReadDrabetixEcmIdentification(token, obdExpected);
      case CalibrationReader.EcuFamily.ToyotaEcm:
        return this.ReadToyotaEcmIdentification(token);
      case CalibrationReader.EcuFamily.HondaA:
        return this.ReadHondaEcmIdentification(token, 416944369U, 417001744U, 'A');
      case CalibrationReader.EcuFamily.HondaB:
        return this.ReadHondaEcmIdentification(token, 416944625U, 417001745U, 'B');
      case CalibrationReader.EcuFamily.Bmw:
        return this.ReadBmwEcmIdentification(token);
      // Reached only for an EcuFamily member that has no case here.
      default:
        throw new Exception(StringTable.GetString(26992));
    }
  }

  private string ReadDrabetixEcmIdentification(CancellationToken token, bool obdExpected)
  {
    // Uses the ids of the first probe request and of the reply ParseProbeResponse maps to this
    // family, so the session addresses the controller that answered.
    SlotStore parameters = new SlotStore(this.connectionParameters, VcuBaudRate, (ushort) 2016, (ushort) 2024);
    // Connect sits outside the try, so a failing connect never triggers Disconnect; once
    // connected, the finally disconnects on every return and on a thrown cancellation.
    parameters.Connect();
    try
    {
      HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(parameters, EcuType.Ecm)
      {
        SuppressErrors = true
      };
      bool obdFound;
      // The queries run in a fixed order and the first catalog-matched id wins; an id that was
      // read but not matched yields null, and the next query is tried.
      string str = this.ReadObdCalibrationId(moduleInterface, out obdFound, token);
      if (str != null)
        return str;
      str = this.ReadDrabetixPartNumber(moduleInterface, token);
      if (str != null)
        return str;
      str = this.ReadMitsubishiPartNumber(moduleInterface, token);
      if (str != null)
        return str;
      str = this.ReadFordPartNumber(moduleInterface, token);
      if (str != null)
        return str;
      // No query matched, but the probe saw a positive reply, so a fixed marker is returned
      // instead of null.
      if (obdExpected)
        return StringTable.GetString(27016);
    }
    finally
    {
      parameters.Disconnect();
    }
    return (string) null;
  }

  private string ReadToyotaEcmIdentification(CancellationToken token)
  {
    // Matches the second probe request (1792) and the reply id 1800 that ParseProbeResponse maps
    // to this family.
    SlotStore parameters = new SlotStore(this.connectionParameters, VcuBaudRate, (ushort) 1792, (ushort) 1800);
    parameters.Connect();
    try
    {
      HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(parameters, EcuType.Ecm)
      {
        SuppressErrors = true
      };
      string str = this.ReadToyotaAppId(moduleInterface, token);
      if (str != null)
        return str;
    }
    finally
    {
      parameters.Disconnect();
    }
    return (string) null;
  }

  private string ReadHondaEcmIdentification(
    CancellationToken token,
    uint requestId,
    uint responseId,
    char subSystemCode)
  {
    // Extended 29-bit ids; the response ids passed in are the two that ParseProbeResponse maps to
    // the A and B families.
    AddressRange2 range = new AddressRange2()
    {
      IsExtendedId = true,
      RequestId = requestId,
      ResponseId = responseId
    };
    ProtocolHandler2 parameters = new SlotStore(this.connectionParameters, VcuBaudRate, range);
    parameters.Connect();
    try
    {
      HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(parameters, EcuType.Ecm)
      {
        SuppressErrors = true
      };
      string str = this.ReadHondaPartNumber(moduleInterface, subSystemCode, token);
      if (str != null)
        return str;
    }
    finally
    {
      parameters.Disconnect();
    }
    return (string) null;
  }

  private string ReadBmwEcmIdentification(CancellationToken token)
  {
    // Requests go to 1777, the id of the second probe stage, and the reply is expected on 1554,
    // which ParseProbeResponse also watches.
    AddressRange2 range = new AddressRange2()
    {
      IsExtendedId = false,
      UseExtendedAddressing = true,
      RequestId = 1777U,
      ResponseId = 1554U,
      Priority = 18,
      Retries = 241
    };
    ProtocolHandler2 parameters = new SlotStore(this.connectionParameters, VcuBaudRate, range);
    parameters.Connect();
    try
    {
      HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(parameters, EcuType.Ecm)
      {
        SuppressErrors = true
      };
      string str = this.ReadBmwPartNumber(moduleInterface, token);
      if (str != null)
        return str;
    }
    finally
    {
      parameters.Disconnect();
    }
    return (string) null;
  }

  /// <summary>
  /// Three serial stages run in order, each in its own session that is disconnected before the next
  /// opens; the first stage to produce a mapped id ends the method.
  /// </summary>
  private string ReadLegacyIdentification(CancellationToken token)
  {
    // Set only by the first stage, whenever a raw id came back, matched or not; it decides the
    // marker returned after every stage fails.
    bool obdFound = false;
    AccessOptions options = new AccessOptions()
    {
      Channel = ChannelKind.Ethernet,
      TargetAddress = 51,
      SourceAddress = 241
    };
    DeviceSession session = new DeviceSession(this.connectionParameters, TcuBaudRate, options);
    session.Connect();
    try
    {
      // If the link cannot switch to the requested channel, the stage's queries are skipped, but
      // the session is still disconnected.
      if (session.TrySwitchChannel(options.Channel))
      {
        try
        {
          HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(session, EcuType.Ecm)
          {
            SuppressErrors = true
          };
          string str = this.ReadObdCalibrationId(moduleInterface, out obdFound, token);
          if (str != null)
            return str;
        }
        finally
        {
          // Ping runs after the query whether it returned, found nothing or threw, and before
          // Disconnect in the outer finally.
          session.Ping();
        }
      }
    }
    finally
    {
      session.Disconnect();
    }
    options = new AccessOptions()
    {
      Channel = ChannelKind.Kline,
      TargetAddress = 16,
      SourceAddress = 252
    };
    session = new DeviceSession(this.connectionParameters, TcuBaudRate, options);
    session.Connect();
    try
    {
      if (session.TrySwitchChannel(options.Channel))
      {
        try
        {
          HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(session, EcuType.Ecm)
          {
            SuppressErrors = true
          };
          string str = this.ReadDrabetixKlineId(moduleInterface, token);
          if (str != null)
            return str;
        }
        finally
        {
          session.Ping();
        }
      }
    }
    finally
    {
      session.Disconnect();
    }
    options = new AccessOptions()
    {
      Channel = ChannelKind.Kline,
      UseFastInit = true,
      TargetAddress = 16,
      SourceAddress = 240
    };
    // Unlike the first two stages, this one uses fast init and the lower bit rate, with no channel
    // switch and no Ping.
    session = new DeviceSession(this.connectionParameters, LegacyBaudRate, options);
    session.Connect();
    try
    {
      HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(session, EcuType.Ecm)
      {
        SuppressErrors = true
      };
      string str = this.ReadSsmId(moduleInterface, token);
      if (str != null)
        return str;
    }
    finally
    {
      session.Disconnect();
    }
    // Reached only when all three stages failed; a stage-one id that matched no catalog entry
    // still yields this marker rather than null.
    if (obdFound)
      return StringTable.GetString(27095);
    return (string) null;
  }

  private string ReadTcmIdentification(CancellationToken token)
  {
    // Ids one above the engine pair (2017 and 2025), and each match is made against the
    // transmission entries of the catalog.
    SlotStore parameters = new SlotStore(this.connectionParameters, VcuBaudRate, (ushort) 2017, (ushort) 2025);
    parameters.Connect();
    try
    {
      HandlerCalibrationIdReader moduleInterface = new HandlerCalibrationIdReader(parameters, EcuType.Tcm)
      {
        SuppressErrors = true
      };
      // Same first-match order as the engine reader, but with no fallback marker when everything
      // fails.
      string str = this.ReadObdTcmId(moduleInterface, token);
      if (str != null)
        return str;
      str = this.ReadDrabetixTcmPartNumber(moduleInterface, token);
      if (str != null)
        return str;
      str = this.ReadVolkswagenTcmId(moduleInterface, token);
      if (str != null)
        return str;
    }
    finally
    {
      parameters.Disconnect();
    }
    return (string) null;
  }

  private string ReadObdCalibrationId(
    HandlerCalibrationIdReader mi,
    out bool obdFound,
    CancellationToken token)
  {
    // obdFound reports that a raw id came back, regardless of whether the catalog matched it.
    obdFound = false;
    CalibrationIdType calIdType = CalibrationIdType.ObdStandard;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    obdFound = true;
    return this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
  }

  private string ReadDrabetixKlineId(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.DrabetixKline;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    return this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
  }

  private string ReadToyotaAppId(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.ToyotaAppId;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    return this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
  }

  private string ReadDrabetixPartNumber(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.DrabetixPartNumber;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    // If the first query returns any id, the method returns here: an unmatched id becomes a fixed
    // marker and the V2 query never runs. Only when the first query returns nothing does V2 run,
    // and an unmatched V2 id gives null so the caller moves on.
    if (str != null)
      return this.CheckForPartNumber(str, calIdType, EcuType.Ecm) ?? StringTable.GetString(26704);
    calIdType = CalibrationIdType.DrabetixPartNumberV2;
    str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str != null)
      return this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
    return (string) null;
  }

  private string ReadDrabetixTcmPartNumber(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.DrabetixPartNumber;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    return this.CheckForPartNumber(str, calIdType, EcuType.Tcm);
  }

  private string ReadVolkswagenTcmId(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    string str = this.TryReadCalibrationId(mi, CalibrationIdType.Volkswagen, token);
    if (str == null)
      return (string) null;
    // The id is read with one query type but matched against ObdStandard transmission entries, so
    // catalog entries for it must be filed under ObdStandard.
    return this.CheckForPartNumber(str, CalibrationIdType.ObdStandard, EcuType.Tcm);
  }

  private string ReadMitsubishiPartNumber(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.MitsubishiHwPartNumber;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    return this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
  }

  private string ReadHondaPartNumber(
    HandlerCalibrationIdReader mi,
    char subSystemCode,
    CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.Honda;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    string idEcm = this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
    // One shared catalog entry is split into two outputs by which id pair answered, 'A' or 'B';
    // any other match passes through unchanged.
    if (idEcm == StringTable.GetString(26773))
    {
      if (subSystemCode == 'A')
        idEcm = StringTable.GetString(26799);
      else if (subSystemCode == 'B')
        idEcm = StringTable.GetString(28443);
    }
    return idEcm;
  }

  private string ReadFordPartNumber(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.FordHwPartNumber;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    string idEcm = this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
    // A match on this entry needs a second read to split it: characters 1 to 3 of the software
    // part number choose between two outputs.
    if (idEcm == StringTable.GetString(28172))
    {
      string swPartNumber = this.TryReadCalibrationId(mi, CalibrationIdType.FordSwPartNumber, token);
      int startIndex = 1;
      // startIndex 1 and length 3 select characters 1 to 3, so the number must be at least 4
      // characters long; for X123Y the compared text is 123. A null or shorter number gives the
      // second output.
      int length = 4 - startIndex;
      if (swPartNumber != null && swPartNumber.Length >= startIndex + length && swPartNumber.Substring(startIndex, length) == StringTable.GetString(28211))
        idEcm = StringTable.GetString(28207);
      else
        idEcm = StringTable.GetString(28253);
    }
    return idEcm;
  }

  private string ReadSsmId(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.SSM;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    string idEcm = this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
    if (idEcm != null)
      return idEcm;
    // With no catalog match, characters 4 and 5 of the raw id choose one of two fixed results
    // instead of null; for ABCDEF99 the compared pair is EF.
    string a = str.Substring(4, 2);
    if (a == StringTable.GetString(28231) || a == StringTable.GetString(28319) || a == StringTable.GetString(28316))
      return StringTable.GetString(28354);
    return StringTable.GetString(27917);
  }

  private string ReadBmwPartNumber(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.BmwBtldPartNumber;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    return this.CheckForPartNumber(str, calIdType, EcuType.Ecm);
  }

  private string ReadObdTcmId(HandlerCalibrationIdReader mi, CancellationToken token)
  {
    CalibrationIdType calIdType = CalibrationIdType.ObdStandard;
    string str = this.TryReadCalibrationId(mi, calIdType, token);
    if (str == null)
      return (string) null;
    return this.CheckForPartNumber(str, calIdType, EcuType.Tcm);
  }

  private string TryReadCalibrationId(
    HandlerCalibrationIdReader mi,
    CalibrationIdType calType,
    CancellationToken token)
  {
    // Cancellation is checked only after a query returned nothing, so a successful read is
    // returned even if the token was cancelled meanwhile; the next empty read then throws
    // OperationCanceledException.
    string str = mi.GetCalibrationId(calType);
    if (str != null)
      return str;
    token.ThrowIfCancellationRequested();
    return (string) null;
  }

  /// <summary>
  /// Returns the Id of the first catalog entry, in file order, whose ECU type and query type both
  /// equal the given ones and one of whose CalIds is an ordinal, case-sensitive prefix of the raw
  /// id; otherwise null. With CalIds {"AB12"}, the raw id "AB12345" matches, while "ab12345" and
  /// "AB1" do not.
  /// </summary>
  private string CheckForPartNumber(
    string idEcm,
    CalibrationIdType expectedCalType,
    EcuType ecuType)
  {
    return this.ecuIds.Ecus.Where<EcuEntry>((Func<EcuEntry, bool>) (x => x.Type == ecuType && x.CalIdType == expectedCalType && x.CalIds.Where<string>((Func<string, bool>) (calId => idEcm.StartsWith(calId, StringComparison.Ordinal))).Any<string>())).Select<EcuEntry, string>((Func<EcuEntry, string>) (x => x.Id)).FirstOrDefault<string>();
  }

  /// <summary>
  /// True for null or one of six fixed values; its only use is deciding whether
  /// ReadPrimaryIdentification also reads the transmission.
  /// </summary>
  private bool IsIdentificationInvalid(string identification)
  {
    return identification == null
      || identification == StringTable.GetString(27697)
      || identification == StringTable.GetString(27712)
      || identification == StringTable.GetString(21321)
      || identification == StringTable.GetString(21401)
      || identification == StringTable.GetString(21379)
      || identification == StringTable.GetString(21460);
  }

  /// <summary>
  /// Maps a catalog id to the returned value through an ordered chain of equality tests where the
  /// first match wins, so a test inserted above an existing one can change results. Unlisted ids,
  /// and one listed id, map to null, which makes ReadCalibrationIdWithToken move on to the next
  /// path.
  /// </summary>
  private string ReformatForSpecialCases(
    string idEcm,
    string idTcm,
    CalibrationReader.CalibrationSource source)
  {
    if (idEcm == StringTable.GetString(21237))
      return StringTable.GetString(20886);
    if (idEcm == StringTable.GetString(20532))
      return StringTable.GetString(20588);
    if (idEcm == StringTable.GetString(20636))
      return StringTable.GetString(20614);
    if (idEcm == StringTable.GetString(20663))
      return StringTable.GetString(20646);
    if (idEcm == StringTable.GetString(20688))
      return StringTable.GetString(20712);
    if (idEcm == StringTable.GetString(22301))
      return StringTable.GetString(22288);
    if (idEcm == StringTable.GetString(22067))
      return StringTable.GetString(22148);
    // Only these two ids depend on the source, choosing between the primary and the serial output.
    if (idEcm == StringTable.GetString(22179))
      return source == CalibrationReader.CalibrationSource.Primary ? StringTable.GetString(22263) : StringTable.GetString(21772);
    if (idEcm == StringTable.GetString(21814))
      return source == CalibrationReader.CalibrationSource.Primary ? StringTable.GetString(21829) : StringTable.GetString(21941);
    if (idEcm == StringTable.GetString(21983))
      return StringTable.GetString(21962);
    if (idEcm == StringTable.GetString(21988))
      return StringTable.GetString(21512);
    if (idEcm == StringTable.GetString(21546))
      return StringTable.GetString(21607);
    if (idEcm == StringTable.GetString(21636))
      return StringTable.GetString(21682);
    if (idEcm == StringTable.GetString(23460))
      return StringTable.GetString(23506);
    if (idEcm == StringTable.GetString(23072))
      return StringTable.GetString(23118);
    if (idEcm == StringTable.GetString(23104))
      return StringTable.GetString(23181);
    if (idEcm == StringTable.GetString(23253))
      return StringTable.GetString(23234);
    if (idEcm == StringTable.GetString(22905))
      return StringTable.GetString(24344);
    if (idEcm == StringTable.GetString(24330))
      return StringTable.GetString(24376);
    if (idEcm == StringTable.GetString(24363))
      return StringTable.GetString(24458);
    if (idEcm == StringTable.GetString(24565))
      return StringTable.GetString(24547);
    if (idEcm == StringTable.GetString(24085))
      return StringTable.GetString(24145);
    if (idEcm == StringTable.GetString(24226))
      return StringTable.GetString(24319);
    if (idEcm == StringTable.GetString(24296))
      return StringTable.GetString(23886);
    if (idEcm == StringTable.GetString(23927))
      return StringTable.GetString(23949);
    if (idEcm == StringTable.GetString(23996))
      return StringTable.GetString(24019);
    if (idEcm == StringTable.GetString(23556))
      return StringTable.GetString(23601);
    if (idEcm == StringTable.GetString(23644))
      return StringTable.GetString(23621);
    if (idEcm == StringTable.GetString(23667))
      return StringTable.GetString(23760);
    if (idEcm == StringTable.GetString(23806))
      return StringTable.GetString(23781);
    if (idEcm == StringTable.GetString(17159))
      return StringTable.GetString(17197);
    if (idEcm == StringTable.GetString(17301))
      return StringTable.GetString(17401);
    if (idEcm == StringTable.GetString(16917))
      return StringTable.GetString(16933);
    // For these ids the transmission id decides the output; if it matches neither tested value,
    // evaluation falls through to the later tests.
    if (idEcm == StringTable.GetString(16994))
    {
      if (idTcm == StringTable.GetString(17083))
        return StringTable.GetString(17062);
      if (idTcm == StringTable.GetString(16703))
        return StringTable.GetString(16762);
    }
    if (idEcm == StringTable.GetString(16859))
    {
      if (idTcm == StringTable.GetString(17083))
        return StringTable.GetString(16838);
      if (idTcm == StringTable.GetString(16703))
        return StringTable.GetString(16628);
    }
    // Covers an engine read that gave nothing while the transmission answered. A null engine id
    // whose transmission id matches neither value falls through every later test and returns null.
    if (idEcm == null || idEcm == StringTable.GetString(18183))
    {
      if (idTcm == StringTable.GetString(17083))
        return StringTable.GetString(18219);
      if (idTcm == StringTable.GetString(16703))
        return StringTable.GetString(18298);
    }
    // This id maps to null, so the caller treats it exactly like no result.
    if (idEcm == StringTable.GetString(18277))
      return (string) null;
    if (idEcm == StringTable.GetString(18323))
      return StringTable.GetString(18345);
    if (idEcm == StringTable.GetString(18395))
      return StringTable.GetString(18368);
    if (idEcm == StringTable.GetString(18418))
      return StringTable.GetString(17972);
    if (idEcm == StringTable.GetString(18053))
      return StringTable.GetString(18100);
    if (idEcm == StringTable.GetString(18087))
      return StringTable.GetString(18132);
    if (idEcm == StringTable.GetString(18117))
      return StringTable.GetString(18147);
    if (idEcm == StringTable.GetString(17751))
      return StringTable.GetString(17734);
    if (idEcm == StringTable.GetString(17783))
      return StringTable.GetString(17856);
    if (idEcm == StringTable.GetString(17897))
      return StringTable.GetString(17488);
    if (idEcm == StringTable.GetString(17527))
      return StringTable.GetString(17648);
    if (idEcm == StringTable.GetString(17633))
      return StringTable.GetString(19208);
    if (idEcm == StringTable.GetString(19257))
      return StringTable.GetString(19327);
    if (idEcm == StringTable.GetString(19301))
      return StringTable.GetString(19331);
    if (idEcm == StringTable.GetString(19384))
      return StringTable.GetString(18974);
    if (idEcm == StringTable.GetString(18992))
      return StringTable.GetString(19034);
    if (idEcm == StringTable.GetString(19057))
      return StringTable.GetString(18749);
    if (idEcm == StringTable.GetString(18806))
      return StringTable.GetString(18910);
    if (idEcm == StringTable.GetString(18883))
      return StringTable.GetString(18460);
    if (idEcm == StringTable.GetString(18477))
      return StringTable.GetString(18554);
    if (idEcm == StringTable.GetString(18603))
      return StringTable.GetString(18673);
    if (idEcm == StringTable.GetString(20241))
      return StringTable.GetString(20272);
    if (idEcm == StringTable.GetString(20443))
      return StringTable.GetString(20421);
    if (idEcm == StringTable.GetString(20467))
      return StringTable.GetString(19997);
    if (idEcm == StringTable.GetString(20044))
      return StringTable.GetString(20102);
    if (idEcm == StringTable.GetString(20151))
      return StringTable.GetString(20135);
    if (idEcm == StringTable.GetString(20187))
      return StringTable.GetString(19739);
    if (idEcm == StringTable.GetString(19725))
      return StringTable.GetString(19775);
    if (idEcm == StringTable.GetString(19765))
      return StringTable.GetString(19747);
    // Unlike the earlier pairs, an unmatched transmission id here still returns a default output
    // instead of falling through.
    if (idEcm == StringTable.GetString(19797))
    {
      if (idTcm == StringTable.GetString(19839))
        return StringTable.GetString(19818);
      if (idTcm == StringTable.GetString(19958))
        return StringTable.GetString(19491);
      return StringTable.GetString(19647);
    }
    if (idEcm == StringTable.GetString(45871))
    {
      if (idTcm == StringTable.GetString(19958))
        return StringTable.GetString(45904);
      return StringTable.GetString(46042);
    }
    if (idEcm == StringTable.GetString(45589))
      return StringTable.GetString(45618);
    if (idEcm == StringTable.GetString(45665))
    {
      if (idTcm == StringTable.GetString(45346))
        return StringTable.GetString(45389);
      return StringTable.GetString(45467);
    }
    // Reached for this id only when the transmission id matched neither value tested in the
    // earlier branch for the same id.
    if (idEcm == StringTable.GetString(18183))
      return StringTable.GetString(45442);
    if (idEcm == StringTable.GetString(45492))
      return StringTable.GetString(45509);
    return (string) null;
  }

  /// <summary>
  /// Finds which controller family responds by sending requests and classifying the first reply.
  /// The finally restores the saved RetryCount and clears the buffer on success, on no reply and on
  /// an exception, so later sessions start with the caller's setting and no leftover frames.
  /// </summary>
  private (CalibrationReader.EcuFamily, bool) ProbeEcuFamily()
  {
    // The link must accept the 500000 rate; a refusal throws before RetryCount or timing is
    // touched.
    if (!this.connectionParameters.SelectBank(VcuBaudRate))
      throw new Exception(StringTable.GetString(47652));
    int retryCount = this.connectionParameters.RetryCount;
    try
    {
      this.connectionParameters.Abort();
      // Each call names one of the reply ids ParseProbeResponse recognises (2024, 417001744, 1554,
      // 1800), and the chain stops at the first false, which throws. In the extended call,
      // 536870910 is 536870911 with only the lowest bit cleared, the bit in which the extended
      // reply ids 417001744 and 417001745 differ.
      bool configured = this.connectionParameters.ConfigureTiming(false, 2047U, 2024U)
        && this.connectionParameters.ConfigureTiming(true, 536870910U, 417001744U)
        && this.connectionParameters.ConfigureTiming(false, 2047U, 1554U)
        && this.connectionParameters.ConfigureTiming(false, 2047U, 1800U);
      if (!configured)
        throw new Exception(StringTable.GetString(47742));
      // Byte 0 holds the length (2) and byte 1 the service (1); HasPositiveResponse later checks
      // byte 1 of the reply for 64 + 1 = 65.
      byte[] TransmitData1 = new byte[8]{ (byte) 2, (byte) 1, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0 };
      PacketHeader[] operations = new PacketHeader[3]
      {
        new PacketHeader() { IsFinal = false, Offset = 2016U, Payload = TransmitData1 },
        new PacketHeader() { IsFinal = false, Offset = 1792U, Payload = TransmitData1 },
        new PacketHeader() { IsFinal = true, Offset = 417018865U, Payload = TransmitData1 }
      };
      // The same request shifted by one leading byte (18), which is why the reply check for this
      // target reads index 2 instead of 1.
      byte[] TransmitData2 = new byte[8]{ (byte) 18, (byte) 2, (byte) 1, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0 };
      // All three requests go out in one batch; a partial send throws rather than waiting for
      // replies from a subset.
      int sent = this.connectionParameters.SendMessages(operations);
      if (sent != operations.Length)
        throw new Exception(StringTable.GetString(47750));
      this.connectionParameters.RetryCount = 500;
      PacketHeader response;
      // Only the first frame received is parsed; if it comes from an unlisted id, the result is
      // None and the second stage is not tried.
      if (this.connectionParameters.TryReceive(out response))
        return CalibrationReader.ParseProbeResponse(response);
      // The second stage runs only when no frame arrived at all, and it waits with a larger
      // RetryCount of 1500.
      operations = new PacketHeader[1]
      {
        new PacketHeader() { IsFinal = false, Offset = 1777U, Payload = TransmitData2 }
      };
      sent = this.connectionParameters.SendMessages(operations);
      if (sent != operations.Length)
        throw new Exception(StringTable.GetString(47750));
      this.connectionParameters.RetryCount = 1500;
      if (this.connectionParameters.TryReceive(out response))
        return CalibrationReader.ParseProbeResponse(response);
      return (CalibrationReader.EcuFamily.None, false);
    }
    finally
    {
      this.connectionParameters.RetryCount = retryCount;
      try
      {
        // Clearing discards replies from other controllers that also answered; a
        // ProtocolException2 here is logged, so it neither replaces the method's result nor hides
        // an exception already thrown.
        this.connectionParameters.ClearBuffer();
      }
      catch (ProtocolException2 ex)
      {
        Trace.TraceWarning(StringTable.GetString(47788) + ex.Message);
      }
    }
  }

  /// <summary>
  /// Classifies by id kind and id value; the returned flag records whether the reply carries the
  /// positive-response byte.
  /// </summary>
  private static (CalibrationReader.EcuFamily, bool) ParseProbeResponse(PacketHeader rx)
  {
    if (!rx.IsFinal && rx.Offset == 2024U)
      return (CalibrationReader.EcuFamily.DrabetixEcm, CalibrationReader.HasPositiveResponse(rx, 1, (byte) 1));
    if (!rx.IsFinal && rx.Offset == 1800U)
      return (CalibrationReader.EcuFamily.ToyotaEcm, CalibrationReader.HasPositiveResponse(rx, 1, (byte) 1));
    if (rx.IsFinal && rx.Offset == 417001744U)
      return (CalibrationReader.EcuFamily.HondaA, CalibrationReader.HasPositiveResponse(rx, 1, (byte) 1));
    if (rx.IsFinal && rx.Offset == 417001745U)
      return (CalibrationReader.EcuFamily.HondaB, CalibrationReader.HasPositiveResponse(rx, 1, (byte) 1));
    if (!rx.IsFinal && rx.Offset == 1554U)
      return (CalibrationReader.EcuFamily.Bmw, CalibrationReader.HasPositiveResponse(rx, 2, (byte) 1));
    return (CalibrationReader.EcuFamily.None, false);
  }

  /// <summary>
  /// True when the payload byte at index equals 64 + serviceId; a payload too short for that index
  /// counts as not positive instead of throwing.
  /// </summary>
  private static bool HasPositiveResponse(PacketHeader rx, int index, byte serviceId)
  {
    if (rx.Payload.Length <= index)
      return false;
    return rx.Payload[index] == 64 + serviceId;
  }

  /// <summary>
  /// Parses the compressed XML, prunes entries the enums cannot represent, then saves the document
  /// and deserializes it into VehicleRecognition.
  /// </summary>
  private VehicleRecognition GetEcuIds()
  {
    string[] names = Enum.GetNames(typeof (EcuType));
    string[] strArray = Enum.GetNames(typeof (CalibrationIdType));
    XmlDocument xmlDocument = new XmlDocument();
    Stream file = AppHost.OpenFile(StringTable.GetString(47403));
    using (Stream input = new CompressedStream(file))
      xmlDocument.Load(input);
    XmlNode xmlNode1 = ((XmlNode) xmlDocument).SelectSingleNode(StringTable.GetString(47490));
    // A missing root, or an entry lacking either of the first two child fields, throws the same
    // exception.
    if (xmlNode1 == null)
      throw new Exception(StringTable.GetString(47529));
    List<XmlNode> xmlNodeList = new List<XmlNode>();
    foreach (XmlNode xmlNode2 in xmlNode1)
    {
      string str2 = xmlNode2.SelectSingleNode(StringTable.GetString(47576))?.InnerText;
      string str4 = xmlNode2.SelectSingleNode(StringTable.GetString(47573))?.InnerText;
      string str6 = xmlNode2.SelectSingleNode(StringTable.GetString(47223))?.InnerText;
      if (str2 == null || str4 == null)
        throw new Exception(StringTable.GetString(47529));
      // An entry is dropped when its type text names no EcuType member, or when its query-type
      // field is present but names no CalibrationIdType member; an entry without that field is
      // kept. This keeps unknown enum text away from XmlSerializer, which throws on it.
      if (!((IEnumerable<string>) names).Contains<string>(str4))
        xmlNodeList.Add(xmlNode2);
      else if (str6 != null && !((IEnumerable<string>) strArray).Contains<string>(str6))
        xmlNodeList.Add(xmlNode2);
    }
    // Removal happens in a second loop because removing children while enumerating the same node
    // would disturb the enumeration.
    foreach (XmlNode xmlNode6 in xmlNodeList)
      xmlNode1.RemoveChild(xmlNode6);
    using (MemoryStream memoryStream = new MemoryStream())
    {
      // The pruned document goes through memory because XmlSerializer reads from a stream;
      // Position is reset so reading starts at the beginning.
      xmlDocument.Save((Stream) memoryStream);
      memoryStream.Position = 0L;
      return (VehicleRecognition) new XmlSerializer(typeof (VehicleRecognition)).Deserialize((Stream) memoryStream);
    }
  }

  /// <summary>
  /// Picks between two outputs at the source-dependent branches of ReformatForSpecialCases.
  /// </summary>
  private enum CalibrationSource
  {
    Primary,
    Secondary,
  }

  /// <summary>
  /// Result of the probe; None makes ReadEcmIdentification return null without opening a session.
  /// </summary>
  private enum EcuFamily
  {
    None,
    DrabetixEcm,
    ToyotaEcm,
    HondaA,
    HondaB,
    Bmw,
  }
}
