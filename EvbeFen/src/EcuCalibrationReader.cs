/*
 * Identifies a vehicle by reading calibration identifiers from its control modules over one shared
 * connection and mapping them to a descriptive string. The CAN path first probes the bus to decide
 * which addressing scheme answers. It then opens a matching session, tries several identifier
 * kinds in a fixed order, optionally reads the transmission module, and feeds the results to a
 * long mapping chain. The K-line path tries two serial sessions and maps the engine result alone.
 * Raw identifiers become module ids by prefix lookup in recognition data deserialized once in the
 * constructor, and a null at any stage lets the next fallback run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EvbeFen;
using EvbeFen.XmlFiles;

internal class EcuCalibrationReader
{
    /// <summary>
    /// Rate passed to every CAN session and to the bus status check in DetectIdSource.
    /// </summary>
    private const int CanBaudRate = 500000;

    /// <summary>
    /// Rate for the first K-line session in ReadKLineEcmId.
    /// </summary>
    private const int KLineBaudRate = 10400;

    /// <summary>
    /// Rate for the second K-line session, which is tried only after the first yields no match.
    /// </summary>
    private const int SlowBaudRate = 4800;

    /// <summary>
    /// Shared by every session and by DetectIdSource, which changes its timeout and filters. Each
    /// session is disconnected in a finally block before the next one opens, so sessions within a
    /// lookup never overlap.
    /// </summary>
    private IEcuConnection connection;

    /// <summary>
    /// Loaded once in the constructor; FindEcuId scans its Ecus list for every raw identifier read.
    /// </summary>
    private XmlVehicleRecognition recognition;

    /// <summary>
    /// When true, LookupCalibrationIdCore tries the CAN path first.
    /// </summary>
    private bool cacheEnabled = true;

    /// <summary>
    /// When true, LookupCalibrationIdCore tries the K-line path after the CAN path yields nothing.
    /// </summary>
    private bool fallbackEnabled = true;

    public bool CacheEnabled
    {
        get
        {
            return this.cacheEnabled;
        }
        set
        {
            this.cacheEnabled = value;
        }
    }

    public bool FallbackEnabled
    {
        get
        {
            return this.fallbackEnabled;
        }
        set
        {
            this.fallbackEnabled = value;
        }
    }

    /// <summary>
    /// Throws on a null connection before anything else is done. It then reads the recognition
    /// resource through ByteStream and deserializes it, so a failure reading or parsing that data
    /// surfaces here rather than in a later lookup.
    /// </summary>
    public EcuCalibrationReader(IEcuConnection connection)
    {
        bool flag = connection == null;
        if (flag)
        {
            throw new ArgumentNullException(ResourceText.GetString(11852));
        }
        this.connection = connection;
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlVehicleRecognition));
        Stream stream = new ByteStream(Dispatcher.OpenRead(ResourceText.GetString(11841)));
        this.recognition = (XmlVehicleRecognition)xmlSerializer.Deserialize(stream);
    }

    /// <summary>
    /// Runs the blocking lookup on a thread-pool thread and returns the value the lambda assigned.
    /// Exceptions from the lookup, including OperationCanceledException from its cancellation
    /// checks, surface through the awaited task.
    /// </summary>
    public async Task<string> ResolveCalibrationIdAsync(CancellationToken ct)
    {
        string result = null;
        await Task.Run<string>(() => result = this.LookupCalibrationIdCore(ct));
        return result;
    }

    /// <summary>
    /// Same as ResolveCalibrationIdAsync but with no way to cancel.
    /// </summary>
    public async Task<string> LookupCalibrationIdAsync()
    {
        return await this.ResolveCalibrationIdAsync(CancellationToken.None);
    }

    /// <summary>
    /// Blocks the caller for the whole bus probe and for every session the lookup opens.
    /// </summary>
    public string LookupCalibrationId()
    {
        return this.LookupCalibrationIdCore(CancellationToken.None);
    }

    /// <summary>
    /// Returns the first non-null result, from the CAN path when CacheEnabled is set and then from
    /// the K-line path when FallbackEnabled is set. It returns null if both switches are off or
    /// both paths yield null. An exception in the CAN path, such as from bus detection or
    /// cancellation, leaves this method without trying the K-line path.
    /// </summary>
    public string LookupCalibrationIdCore(CancellationToken ct)
    {
        bool flag = this.CacheEnabled;
        if (flag)
        {
            string text = this.IdentifyByCan(ct);
            if (text != null)
            {
                return text;
            }
        }
        bool flag2 = this.FallbackEnabled;
        if (flag2)
        {
            string text = this.IdentifyByKLine(ct);
            if (text != null)
            {
                return text;
            }
        }
        return null;
    }

    private string IdentifyByCan(CancellationToken ct)
    {
        // The engine module is read first because its result decides whether the transmission
        // module is read at all.
        string ecm = this.ReadEcmId(ct);
        string tcm = null;
        // A null engine id, or one of the few ids listed in RequiresTcmCheck, triggers a
        // transmission read so DescribeVehicle has a tcm value to check.
        bool flag = this.RequiresTcmCheck(ecm);
        if (flag)
        {
            tcm = this.ReadTcmId(ct);
        }
        // Standard mode selects the CAN-path result for the two engine ids whose description
        // depends on the path.
        return this.DescribeVehicle(ecm, tcm, EcuCalibrationReader.LookupMode.Standard);
    }

    private string IdentifyByKLine(CancellationToken ct)
    {
        string text = this.ReadKLineEcmId(ct);
        // Only the engine module is read on this path, so every tcm-dependent entry in
        // DescribeVehicle sees null here.
        return this.DescribeVehicle(text, null, EcuCalibrationReader.LookupMode.Fallback);
    }

    private string ReadEcmId(CancellationToken ct)
    {
        // Detection runs before any session opens. Its second value records whether the answering
        // module replied positively, which ReadStandardEcmId uses when no identifier matches.
        ValueTuple<EcuCalibrationReader.IdSource, bool> tuple = this.DetectIdSource();
        EcuCalibrationReader.IdSource item = tuple.Item1;
        bool item2 = tuple.Item2;
        // Checked after detection so that a cancellation during the probe stops the lookup before
        // a session is opened.
        ct.ThrowIfCancellationRequested();
        switch (item)
        {
            case EcuCalibrationReader.IdSource.Standard:
                return this.ReadStandardEcmId(ct, item2);
            // The two Ford sources differ only in the id pair handed to the session and the letter
            // passed on to ReadFordEngineId. The second id of each pair is the Offset that
            // ClassifyResponse matched.
            case EcuCalibrationReader.IdSource.FordA:
                return this.ReadFordEcmId(ct, 416944369u, 417001744u, 'A');
            case EcuCalibrationReader.IdSource.FordB:
                return this.ReadFordEcmId(ct, 416944625u, 417001745u, 'B');
            case EcuCalibrationReader.IdSource.Special:
                return this.ReadSpecialEcmId(ct);
            case EcuCalibrationReader.IdSource.None:
                return null;
            // Reached only if IdSource gains a value that this switch does not handle.
            default:
                throw new Exception(ResourceText.GetString(11817));
        }
    }

    /// <summary>
    /// Tries identifier kinds in a fixed order and returns the first that yields a result.
    /// ReadEcmHwPartNumber substitutes a fixed id for an unmatched value. So the software-version
    /// and Ford checks run only when the hardware part number could not be read at all.
    /// </summary>
    private string ReadStandardEcmId(CancellationToken ct, bool responded)
    {
        string text;
        // 2016 and 2024 are the same values that DetectIdSource sent to and classified as
        // Standard.
        ChannelTransport transport = new ChannelTransport(this.connection, CanBaudRate, 2016, 2024);
        transport.Connect();
        try
        {
            CalibrationIdReader reader = new CalibrationIdReader(transport, EcuType.Ecm) { SuppressErrors = true };
            bool found;
            text = this.ReadObdEcmId(reader, out found, ct);
            if (text != null)
            {
                return text;
            }
            text = this.ReadEcmHwPartNumber(reader, ct);
            if (text != null)
            {
                return text;
            }
            text = this.ReadEcmSwVersion(reader, ct);
            if (text != null)
            {
                return text;
            }
            text = this.ReadFordHwId(reader, ct);
            if (text != null)
            {
                return text;
            }
            // When detection saw a positive reply but no identifier matched, a fixed marker is
            // returned instead of null. DescribeVehicle then receives that marker, and
            // RequiresTcmCheck sees a non-null engine id.
            if (responded)
            {
                return ResourceText.GetString(11798);
            }
        }
        finally
        {
            // Disconnect runs on every exit, including the early returns above and a cancellation
            // exception.
            transport.Disconnect();
        }
        return null;
    }

    /// <summary>
    /// requestId and responseId are carried in the Timeout and MaxSize fields of the options the
    /// session is built from. generation only affects which result ReadFordEngineId substitutes.
    /// </summary>
    private string ReadFordEcmId(CancellationToken ct, uint requestId, uint responseId, char generation)
    {
        TransferOptions options = new TransferOptions();
        options.IsEnabled = true;
        options.Timeout = requestId;
        options.MaxSize = responseId;
        ProtocolSession session = new ChannelTransport(this.connection, CanBaudRate, options);
        session.Connect();
        try
        {
            CalibrationIdReader reader = new CalibrationIdReader(session, EcuType.Ecm);
            reader.SuppressErrors = true;
            string text = this.ReadFordEngineId(reader, generation, ct);
            if (text != null)
            {
                return text;
            }
        }
        finally
        {
            session.Disconnect();
        }
        return null;
    }

    /// <summary>
    /// Builds the session from fixed options. MaxSize 1554 is the Offset that ClassifyResponse
    /// recognises as Special, and Timeout 1777 is the Offset that DetectIdSource sent its second
    /// probe to.
    /// </summary>
    private string ReadSpecialEcmId(CancellationToken ct)
    {
        TransferOptions options = new TransferOptions();
        options.IsEnabled = false;
        options.IsAuthenticated = true;
        options.Timeout = 1777u;
        options.MaxSize = 1554u;
        options.Priority = 18;
        options.Retries = 241;
        ProtocolSession session = new ChannelTransport(this.connection, CanBaudRate, options);
        session.Connect();
        try
        {
            CalibrationIdReader reader = new CalibrationIdReader(session, EcuType.Ecm);
            reader.SuppressErrors = true;
            string text = this.ReadDrabetixPartNumber(reader, ct);
            if (text != null)
            {
                return text;
            }
        }
        finally
        {
            session.Disconnect();
        }
        return null;
    }

    /// <summary>
    /// Tries two serial sessions in turn. The first uses a read-write header and reads only when
    /// TryExchange succeeds; the second uses a final write header at the slower rate and reads the
    /// Idek code. found becomes true only if the first session read a raw OBD value, so the closing
    /// marker means an engine answered but neither read matched.
    /// </summary>
    private string ReadKLineEcmId(CancellationToken ct)
    {
        bool found = false;
        AccessOptions header = new AccessOptions
        {
            Kind = TransferMode.ReadWrite,
            Version = 51,
            Flags = 241
        };
        EcuSession session = new EcuSession(this.connection, KLineBaudRate, header);
        session.Connect();
        try
        {
            byte b;
            byte b2;
            // Without a successful exchange, the first session is disconnected without reading,
            // found stays false, and the second session is still tried.
            if (session.TryExchange(header.Kind, out b, out b2))
            {
                try
                {
                    CalibrationIdReader reader = new CalibrationIdReader(session, EcuType.Ecm) { SuppressErrors = true };
                    string text = this.ReadObdEcmId(reader, out found, ct);
                    if (text != null)
                    {
                        return text;
                    }
                }
                finally
                {
                    // Ping runs after the read whether it returned, found nothing or threw, and
                    // always before the outer Disconnect.
                    session.Ping();
                }
            }
        }
        finally
        {
            session.Disconnect();
        }
        // The first session is already disconnected by the finally above when these are
        // reassigned, so the two sessions never overlap.
        header = new AccessOptions
        {
            Kind = TransferMode.Write,
            IsFinal = true,
            Version = 16,
            Flags = 240
        };
        session = new EcuSession(this.connection, SlowBaudRate, header);
        session.Connect();
        try
        {
            CalibrationIdReader reader2 = new CalibrationIdReader(session, EcuType.Ecm) { SuppressErrors = true };
            string text2 = this.ReadKLineIdekCode(reader2, ct);
            if (text2 != null)
            {
                return text2;
            }
        }
        finally
        {
            session.Disconnect();
        }
        // Checked only after the second session, so a matching Idek code takes precedence over
        // this marker.
        if (found)
        {
            return ResourceText.GetString(12282);
        }
        return null;
    }

    /// <summary>
    /// Uses the id pair 2017 and 2025, one above each value of the engine pair. The software number
    /// is tried before the hardware part number.
    /// </summary>
    private string ReadTcmId(CancellationToken ct)
    {
        ChannelTransport transport = new ChannelTransport(this.connection, CanBaudRate, 2017, 2025);
        transport.Connect();
        try
        {
            CalibrationIdReader reader = new CalibrationIdReader(transport, EcuType.Tcm) { SuppressErrors = true };
            string text = this.ReadTcmSoftwareNumber(reader, ct);
            if (text != null)
            {
                return text;
            }
            text = this.ReadTcmHwPartNumber(reader, ct);
            if (text != null)
            {
                return text;
            }
        }
        finally
        {
            transport.Disconnect();
        }
        return null;
    }

    /// <summary>
    /// foundEcu becomes true as soon as a raw value is read, even when FindEcuId then finds no
    /// match and null is returned. ReadKLineEcmId relies on that distinction.
    /// </summary>
    private string ReadObdEcmId(CalibrationIdReader reader, out bool foundEcu, CancellationToken ct)
    {
        foundEcu = false;
        CalibrationIdType calibrationIdType = CalibrationIdType.ObdStandard;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        foundEcu = true;
        return this.FindEcuId(text, calibrationIdType, EcuType.Ecm);
    }

    /// <summary>
    /// Unlike the other readers, a raw value with no matching entry still yields a fixed fallback
    /// id rather than null, so any successful read ends ReadStandardEcmId's chain here.
    /// </summary>
    private string ReadEcmHwPartNumber(CalibrationIdReader reader, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.HondaHwPartNumber;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        string text2 = this.FindEcuId(text, calibrationIdType, EcuType.Ecm);
        if (text2 == null)
        {
            text2 = ResourceText.GetString(12256);
        }
        return text2;
    }

    /// <summary>
    /// Uses the same identifier kind as the engine read but is matched against transmission entries
    /// and has no fallback id. An unmatched value therefore returns null, and ReadTcmId ends with
    /// null.
    /// </summary>
    private string ReadTcmHwPartNumber(CalibrationIdReader reader, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.HondaHwPartNumber;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        return this.FindEcuId(text, calibrationIdType, EcuType.Tcm);
    }

    private string ReadEcmSwVersion(CalibrationIdReader reader, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.HondaSwVersion;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        return this.FindEcuId(text, calibrationIdType, EcuType.Ecm);
    }

    /// <summary>
    /// When the match equals one particular id, it is replaced by a generation-specific id chosen
    /// by cal; any other letter keeps the shared id. Example: cal 'B' with that shared match
    /// returns the second replacement.
    /// </summary>
    private string ReadFordEngineId(CalibrationIdReader reader, char cal, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.FordEcuPartNumber;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        string result = this.FindEcuId(text, calibrationIdType, EcuType.Ecm);
        bool flag2 = result == ResourceText.GetString(12242);
        if (flag2)
        {
            if (cal == 'A')
            {
                result = ResourceText.GetString(12230);
            }
            else if (cal == 'B')
            {
                result = ResourceText.GetString(12204);
            }
        }
        return result;
    }

    /// <summary>
    /// Does not consult the recognition data. The raw value must be at least 12 characters long,
    /// and its characters at index 4 through 11 must equal a fixed string. Its first four
    /// characters then choose between two specific results, and any other prefix gets a third
    /// default result.
    /// </summary>
    private string ReadFordHwId(CalibrationIdReader reader, CancellationToken ct)
    {
        string text = this.ReadCalibrationId(reader, CalibrationIdType.FordHwPartNumber, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        // This length check keeps both Substring calls below within range.
        int length = text.Length;
        if (length < 12)
        {
            return null;
        }
        bool flag2 = text.Substring(4, 8) == ResourceText.GetString(12178);
        if (!flag2)
        {
            return null;
        }
        string text2 = text.Substring(0, 4);
        if (text2 == ResourceText.GetString(12173))
        {
            return ResourceText.GetString(12167);
        }
        if (text2 == ResourceText.GetString(12160))
        {
            return ResourceText.GetString(12137);
        }
        return ResourceText.GetString(12120);
    }

    /// <summary>
    /// A prefix found in the recognition data wins. Otherwise the characters at index 4 and 5 are
    /// compared with three fixed codes that share one result, and every other value gets a default,
    /// so any raw read produces one of the fixed ids.
    /// </summary>
    private string ReadKLineIdekCode(CalibrationIdReader reader, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.FordIdekCode;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        string result = this.FindEcuId(text, calibrationIdType, EcuType.Ecm);
        if (result != null)
        {
            return result;
        }
        string text2 = text.Substring(4, 2);
        if (text2 == ResourceText.GetString(12107) || text2 == ResourceText.GetString(12108) || text2 == ResourceText.GetString(12097))
        {
            return ResourceText.GetString(12098);
        }
        return ResourceText.GetString(12073);
    }

    private string ReadDrabetixPartNumber(CalibrationIdReader reader, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.DrabetixStdPartNumber;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        return this.FindEcuId(text, calibrationIdType, EcuType.Ecm);
    }

    private string ReadTcmSoftwareNumber(CalibrationIdReader reader, CancellationToken ct)
    {
        CalibrationIdType calibrationIdType = CalibrationIdType.SoftwareNumber;
        string text = this.ReadCalibrationId(reader, calibrationIdType, ct);
        bool flag = text == null;
        if (flag)
        {
            return null;
        }
        return this.FindEcuId(text, calibrationIdType, EcuType.Tcm);
    }

    /// <summary>
    /// Returns the raw value as soon as the reader yields one. Cancellation is checked only after a
    /// failed read. A successful read therefore still goes through on a cancelled token, while a
    /// null read on a cancelled token throws instead of letting the caller try the next kind.
    /// </summary>
    private string ReadCalibrationId(CalibrationIdReader reader, CalibrationIdType calibrationIdType, CancellationToken ct)
    {
        string text = reader.GetAsString(calibrationIdType);
        if (text != null)
        {
            return text;
        }
        ct.ThrowIfCancellationRequested();
        return null;
    }

    /// <summary>
    /// Picks the first entry, in document order, whose module type and identifier kind match and
    /// for which any listed id is an ordinal, case-sensitive prefix of calId. Example: raw value
    /// ABC123 matches an entry listing ABC but not one listing abc or ABD. Returns null when
    /// nothing matches; every caller checks calId for null first.
    /// </summary>
    private string FindEcuId(string calId, CalibrationIdType calIdType, EcuType ecuType)
    {
        return this.recognition.Ecus
            .Where((XmlVehicleRecognitionEcu ecu) => ecu.Type == ecuType && ecu.CalIdType == calIdType && ecu.CalIds.Any((string id) => calId.StartsWith(id, StringComparison.Ordinal)))
            .Select((XmlVehicleRecognitionEcu ecu) => ecu.Id)
            .FirstOrDefault<string>();
    }

    /// <summary>
    /// A null engine id means no engine identifier could be read, so the transmission is read to
    /// give DescribeVehicle a tcm value. Otherwise only the five listed ids trigger that read.
    /// </summary>
    private bool RequiresTcmCheck(string ecmId)
    {
        if (ecmId == null)
        {
            return true;
        }
        return ecmId == ResourceText.GetString(12060)
            || ecmId == ResourceText.GetString(12032)
            || ecmId == ResourceText.GetString(11504)
            || ecmId == ResourceText.GetString(11495)
            || ecmId == ResourceText.GetString(11469);
    }

    /// <summary>
    /// Compares the engine id with a fixed list in order and returns the result of the first
    /// matching entry. The exceptions are the tcm-dependent entries, which fall through to later
    /// checks when tcm matches neither listed value. mode changes the result for only two engine
    /// ids, and a null engine id resolves only through the tcm branch further down.
    /// </summary>
    private string DescribeVehicle(string ecm, string tcm, EcuCalibrationReader.LookupMode mode)
    {
        if (ecm == ResourceText.GetString(11442))
        {
            return ResourceText.GetString(11431);
        }
        if (ecm == ResourceText.GetString(11410))
        {
            return ResourceText.GetString(11399);
        }
        if (ecm == ResourceText.GetString(11378))
        {
            return ResourceText.GetString(11365);
        }
        if (ecm == ResourceText.GetString(11358))
        {
            return ResourceText.GetString(11329);
        }
        if (ecm == ResourceText.GetString(11322))
        {
            return ResourceText.GetString(11305);
        }
        if (ecm == ResourceText.GetString(11296))
        {
            return ResourceText.GetString(11281);
        }
        if (ecm == ResourceText.GetString(11274))
        {
            // Standard comes from the CAN path and Fallback from the K-line path, so this engine
            // id maps to a different result depending on the path.
            if (mode == EcuCalibrationReader.LookupMode.Standard)
            {
                return ResourceText.GetString(11761);
            }
            return ResourceText.GetString(11749);
        }
        if (ecm == ResourceText.GetString(11723))
        {
            if (mode == EcuCalibrationReader.LookupMode.Standard)
            {
                return ResourceText.GetString(11710);
            }
            return ResourceText.GetString(11682);
        }
        if (ecm == ResourceText.GetString(11656))
        {
            return ResourceText.GetString(11647);
        }
        if (ecm == ResourceText.GetString(11630))
        {
            return ResourceText.GetString(11612);
        }
        if (ecm == ResourceText.GetString(11606))
        {
            return ResourceText.GetString(11576);
        }
        if (ecm == ResourceText.GetString(11574))
        {
            return ResourceText.GetString(11544);
        }
        if (ecm == ResourceText.GetString(11540))
        {
            return ResourceText.GetString(11526);
        }
        if (ecm == ResourceText.GetString(21236))
        {
            return ResourceText.GetString(21222);
        }
        if (ecm == ResourceText.GetString(21194))
        {
            return ResourceText.GetString(21183);
        }
        if (ecm == ResourceText.GetString(21165))
        {
            return ResourceText.GetString(21150);
        }
        if (ecm == ResourceText.GetString(21132))
        {
            return ResourceText.GetString(21118);
        }
        if (ecm == ResourceText.GetString(21101))
        {
            return ResourceText.GetString(21086);
        }
        if (ecm == ResourceText.GetString(21068))
        {
            return ResourceText.GetString(21054);
        }
        if (ecm == ResourceText.GetString(21036))
        {
            return ResourceText.GetString(21009);
        }
        if (ecm == ResourceText.GetString(21006))
        {
            return ResourceText.GetString(21491);
        }
        if (ecm == ResourceText.GetString(21472))
        {
            return ResourceText.GetString(21461);
        }
        if (ecm == ResourceText.GetString(21442))
        {
            return ResourceText.GetString(21417);
        }
        if (ecm == ResourceText.GetString(21400))
        {
            return ResourceText.GetString(21377);
        }
        if (ecm == ResourceText.GetString(21362))
        {
            return ResourceText.GetString(21351);
        }
        if (ecm == ResourceText.GetString(21332))
        {
            return ResourceText.GetString(21309);
        }
        if (ecm == ResourceText.GetString(21295))
        {
            return ResourceText.GetString(21268);
        }
        if (ecm == ResourceText.GetString(21254))
        {
            return ResourceText.GetString(20719);
        }
        if (ecm == ResourceText.GetString(20689))
        {
            return ResourceText.GetString(20667);
        }
        if (ecm == ResourceText.GetString(20654))
        {
            return ResourceText.GetString(20616);
        }
        // If tcm matches neither value, control falls through to the remaining checks instead of
        // returning here.
        if (ecm == ResourceText.GetString(20607))
        {
            if (tcm == ResourceText.GetString(20591))
            {
                return ResourceText.GetString(20575);
            }
            if (tcm == ResourceText.GetString(20556))
            {
                return ResourceText.GetString(20540);
            }
        }
        if (ecm == ResourceText.GetString(20525))
        {
            if (tcm == ResourceText.GetString(20591))
            {
                return ResourceText.GetString(20496);
            }
            if (tcm == ResourceText.GetString(20556))
            {
                return ResourceText.GetString(20481);
            }
        }
        // A null engine id reaches this branch when no engine read succeeded on the CAN path, and
        // it still resolves if tcm is recognised. The other id in this condition appears again
        // further down with a tcm-independent result.
        if (ecm == null || ecm == ResourceText.GetString(20990))
        {
            if (tcm == ResourceText.GetString(20591))
            {
                return ResourceText.GetString(20962);
            }
            if (tcm == ResourceText.GetString(20556))
            {
                return ResourceText.GetString(20937);
            }
        }
        // This engine id returns null explicitly, so LookupCalibrationIdCore treats it as
        // unidentified and may go on to the K-line path.
        if (ecm == ResourceText.GetString(20924))
        {
            return null;
        }
        if (ecm == ResourceText.GetString(20910))
        {
            return ResourceText.GetString(20885);
        }
        if (ecm == ResourceText.GetString(20867))
        {
            return ResourceText.GetString(20851);
        }
        if (ecm == ResourceText.GetString(20833))
        {
            return ResourceText.GetString(20830);
        }
        if (ecm == ResourceText.GetString(20811))
        {
            return ResourceText.GetString(20794);
        }
        if (ecm == ResourceText.GetString(20777))
        {
            return ResourceText.GetString(20762);
        }
        if (ecm == ResourceText.GetString(20747))
        {
            return ResourceText.GetString(22266);
        }
        if (ecm == ResourceText.GetString(22249))
        {
            return ResourceText.GetString(22232);
        }
        if (ecm == ResourceText.GetString(22217))
        {
            return ResourceText.GetString(22200);
        }
        if (ecm == ResourceText.GetString(22185))
        {
            return ResourceText.GetString(22168);
        }
        if (ecm == ResourceText.GetString(22153))
        {
            return ResourceText.GetString(22143);
        }
        if (ecm == ResourceText.GetString(22127))
        {
            return ResourceText.GetString(22101);
        }
        if (ecm == ResourceText.GetString(22085))
        {
            return ResourceText.GetString(22068);
        }
        if (ecm == ResourceText.GetString(22051))
        {
            return ResourceText.GetString(22037);
        }
        if (ecm == ResourceText.GetString(22019))
        {
            return ResourceText.GetString(22514);
        }
        if (ecm == ResourceText.GetString(22497))
        {
            return ResourceText.GetString(22495);
        }
        // Here tcm picks between two results, but any other tcm, including null on the K-line
        // path, returns the second. This entry therefore never falls through.
        if (ecm == ResourceText.GetString(22473))
        {
            if (tcm == ResourceText.GetString(22463))
            {
                return ResourceText.GetString(22437);
            }
            return ResourceText.GetString(22408);
        }
        if (ecm == ResourceText.GetString(22384))
        {
            if (tcm == ResourceText.GetString(22361))
            {
                return ResourceText.GetString(22350);
            }
            return ResourceText.GetString(22324);
        }
        // Reached for this id only when the tcm branch above matched neither value.
        if (ecm == ResourceText.GetString(20990))
        {
            return ResourceText.GetString(22303);
        }
        if (ecm == ResourceText.GetString(22285))
        {
            return ResourceText.GetString(21747);
        }
        return null;
    }

    /// <summary>
    /// Probes the bus by first checking the connection at the CAN rate and opening three receive
    /// ranges. It then sends one payload to two targets and waits briefly, and if nothing answers
    /// it sends a second payload to a third target and waits longer. The first reply is classified,
    /// and no reply means None. The saved timeout is restored and Start is called on every exit.
    /// </summary>
    private ValueTuple<EcuCalibrationReader.IdSource, bool> DetectIdSource()
    {
        bool flag = !this.connection.CheckStatus(CanBaudRate);
        if (flag)
        {
            throw new Exception(ResourceText.GetString(21731));
        }
        // Saved so that the shorter probe timeouts below do not carry over into later sessions.
        int timeout = this.connection.Timeout;
        ValueTuple<EcuCalibrationReader.IdSource, bool> result;
        try
        {
            this.connection.ClearBuffers();
            // The second value of each range is an Offset that ClassifyResponse later recognises.
            // The short-circuiting && stops at the first range the connection rejects.
            bool flag2 = this.connection.TrySetRange(false, 2047u, 2024u)
                && this.connection.TrySetRange(true, 536870910u, 417001744u)
                && this.connection.TrySetRange(false, 2047u, 1554u);
            if (!flag2)
            {
                throw new Exception(ResourceText.GetString(21708));
            }
            // request goes to both the 2016 and 417018865 targets in the first round; request2 is
            // kept for the second round.
            byte[] request = new byte[] { 2, 1, 0, 0, 0, 0, 0, 0 };
            byte[] request2 = new byte[] { 18, 2, 1, 0, 0, 0, 0, 0 };
            Segment[] frames = new Segment[]
            {
                new Segment
                {
                    IsComplete = false,
                    Offset = 2016u,
                    Payload = request
                },
                new Segment
                {
                    IsComplete = true,
                    Offset = 417018865u,
                    Payload = request
                }
            };
            // A partial send counts as failure: if fewer frames are accepted than were given, the
            // probe throws.
            bool flag3 = this.connection.SendFrames(frames) != frames.Length;
            if (flag3)
            {
                throw new Exception(ResourceText.GetString(21687));
            }
            // The first round gets a 500 wait; the second round, with a 1500 wait, is sent only if
            // nothing answered in time.
            this.connection.Timeout = 500;
            Segment response;
            if (this.connection.TryDequeueFrame(out response))
            {
                // Returning here still runs the finally block, so the timeout is restored before
                // the caller sees the result.
                return EcuCalibrationReader.ClassifyResponse(response);
            }
            frames = new Segment[]
            {
                new Segment
                {
                    IsComplete = false,
                    Offset = 1777u,
                    Payload = request2
                }
            };
            bool flag4 = this.connection.SendFrames(frames) != frames.Length;
            if (flag4)
            {
                throw new Exception(ResourceText.GetString(21687));
            }
            this.connection.Timeout = 1500;
            if (this.connection.TryDequeueFrame(out response))
            {
                result = EcuCalibrationReader.ClassifyResponse(response);
            }
            else
            {
                result = new ValueTuple<EcuCalibrationReader.IdSource, bool>(EcuCalibrationReader.IdSource.None, false);
            }
        }
        finally
        {
            this.connection.Timeout = timeout;
            try
            {
                // Start runs after the timeout is restored. A TransportException from it is only
                // traced, so it does not replace the detection result or an exception already
                // thrown.
                this.connection.Start();
            }
            catch (TransportException ex)
            {
                Trace.TraceWarning(ResourceText.GetString(21649) + ex.Message);
            }
        }
        return result;
    }

    /// <summary>
    /// Matches the reply against four fixed response values using its IsComplete flag and Offset.
    /// An unmatched reply counts as None, the same as no reply. The bool reports whether the reply
    /// was positive.
    /// </summary>
    private static ValueTuple<EcuCalibrationReader.IdSource, bool> ClassifyResponse(Segment frame)
    {
        if (!frame.IsComplete && frame.Offset == 2024u)
        {
            return new ValueTuple<EcuCalibrationReader.IdSource, bool>(EcuCalibrationReader.IdSource.Standard, EcuCalibrationReader.IsPositiveResponse(frame, 0, 1));
        }
        if (frame.IsComplete && frame.Offset == 417001744u)
        {
            return new ValueTuple<EcuCalibrationReader.IdSource, bool>(EcuCalibrationReader.IdSource.FordA, EcuCalibrationReader.IsPositiveResponse(frame, 0, 1));
        }
        if (frame.IsComplete && frame.Offset == 417001745u)
        {
            return new ValueTuple<EcuCalibrationReader.IdSource, bool>(EcuCalibrationReader.IdSource.FordB, EcuCalibrationReader.IsPositiveResponse(frame, 0, 1));
        }
        if (!frame.IsComplete && frame.Offset == 1554u)
        {
            // This source has its length byte at index 1, not 0, so its payload layout is offset
            // by one against the other three.
            return new ValueTuple<EcuCalibrationReader.IdSource, bool>(EcuCalibrationReader.IdSource.Special, EcuCalibrationReader.IsPositiveResponse(frame, 1, 1));
        }
        return new ValueTuple<EcuCalibrationReader.IdSource, bool>(EcuCalibrationReader.IdSource.None, false);
    }

    /// <summary>
    /// A reply counts as positive when the byte after the length byte at startIndex equals 64 plus
    /// count. For count 1 that byte must be 65. A payload too short to hold that index is negative
    /// rather than an index error.
    /// </summary>
    private static bool IsPositiveResponse(Segment frame, int startIndex, byte count)
    {
        // Example for the Special source: startIndex 1 needs at least three payload bytes and
        // Payload[2] equal to 65, so a two-byte payload is negative.
        bool flag = frame.Payload.Length <= startIndex + 1;
        return !flag && frame.Payload[startIndex + 1] == 64 + count;
    }

    /// <summary>
    /// Passed to DescribeVehicle to tell the CAN path from the K-line path.
    /// </summary>
    private enum LookupMode
    {
        Standard,
        Fallback
    }

    /// <summary>
    /// Result of DetectIdSource; None makes ReadEcmId return null without opening a session.
    /// </summary>
    private enum IdSource
    {
        None,
        Standard,
        FordA,
        FordB,
        Special
    }
}
