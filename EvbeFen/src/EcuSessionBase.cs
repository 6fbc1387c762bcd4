global using RomTool = EvbeFen.XmlFiles.XmlProgDefFile;
global using RomInfo = EvbeFen.XmlFiles.XmlProgDefRom;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Endian = EvbeFen.Endian;

internal abstract class EcuSessionBase
{
    private readonly IEcuSession _vehicleInterface;
    private readonly EcuProvider _sessionContext;

    private RomTool _romTool = null;
    private SecureChannelBase _transport = null;

    private readonly SynchronizationContext _syncContext = null;

    protected abstract byte XorKey { get; }

    public abstract void ExecuteTransfer(string calId, LogMessageHandler progress);

    protected IEcuSession VehicleInterface => _vehicleInterface;
    protected EcuProvider SessionContext => _sessionContext;
    protected RomTool RomDatabase
    {
        get => _romTool;
        private set => _romTool = value;
    }
    public SecureChannelBase Transport
    {
        get => _transport;
        set => _transport = value;
    }

    public virtual bool SupportsWriteVariableCodingValues => false;

    public event EventHandler<DiagnosticInfo> DiagnosticMessage;
    public event EventHandler<PromptDialog> RequestCompleted;

    protected EcuSessionBase(IEcuSession vehicleInterface, EcuProvider sessionContext)
    {
        _vehicleInterface = vehicleInterface;
        _sessionContext = sessionContext;

        RomDatabase = new RomTool();

        SynchronizationContext current = SynchronizationContext.Current;
        if (current is null)
            throw new Exception(StringTable.GetString(14588));

        _syncContext = current;
    }

    public virtual string[] GetKnownCalIds(string calId)
    {
        EnsureRomsLoaded();

        if (calId == null)
        {
            // Without a CAL ID, all known CAL IDs are returned.
            return RomDatabase.KnownRoms.Select(x => x.CalId).ToArray();
        }

        RomInfo romInfo = RomDatabase.KnownRoms.SingleOrDefault(x => x.CalId.Equals(calId, StringComparison.Ordinal));
        if (romInfo is null)
        {
            return Array.Empty<string>();
        }

        return RomDatabase.KnownRoms
            .Where(x => x.ProgGroup == romInfo.ProgGroup)
            .Select(x => x.CalId)
            .ToArray();
    }

    protected void ReadRegAndLicenseLocations(string calId, out uint romStart, out uint romEnd)
    {
        if (!TryGetLocations(calId, out romStart, out romEnd))
            throw new Exception(StringTable.GetString(16243));
    }

    protected bool TryGetLocations(string calId, out uint romStart, out uint romEnd)
    {
        romStart = 0;
        romEnd = 0;

        EnsureRomsLoaded();

        RomInfo romInfo = RomDatabase.KnownRoms.SingleOrDefault(x => x.CalId == calId);
        if (romInfo == null)
        {
            return false;
        }

        if (0 == romInfo.RegLoc || 0 == romInfo.LicLoc)
        {
            throw new Exception(StringTable.GetString(16378));
        }

        romStart = romInfo.RegLoc;
        romEnd = romInfo.LicLoc;

        return true;
    }

    private uint GetStdSum(string calId)
    {
        EnsureRomsLoaded();

        RomInfo romInfo = RomDatabase.KnownRoms.SingleOrDefault(x => x.CalId == calId);
        if (romInfo == null) throw new Exception(StringTable.GetString(15894));

        return romInfo.StdSum;
    }

    public virtual void ExecuteRoutine(string calId, LogMessageHandler progress)
    {
        throw new NotSupportedException();
    }

    public async Task ExecuteTransferAsync(string calId, IProgress<NameIndexPair> progress)
    {
        await Task.Run(() => ExecuteTransfer(calId, (msg, per) => progress.Report(new NameIndexPair(msg, per))));
    }

    public async Task ExecuteRoutineAsync(string calId, IProgress<NameIndexPair> progress)
    {
        await Task.Run(() => ExecuteRoutine(calId, (msg, per) => progress.Report(new NameIndexPair(msg, per))));
    }

    protected PackageArchive BuildRequest(string path)
    {
        return PackageArchive.OpenFileVerified(path, StringTable.GetString(15954), 0, true);
    }

    protected PackageArchive BuildRequestWithLength(string path)
    {
        return PackageArchive.CreateFile(path, 3, StringTable.GetString(16011), 0);
    }

    protected void VerifyChecksum(PackageArchive archive)
    {
        if (archive.TryGetBytes(StringTable.GetString(16083), out byte[] bytes))
        {
            uint expected = EndianBitConverter.ToUInt32(bytes, Endian.Little, 0);
            uint counter = VehicleInterface.GetCounter();
            if (expected != counter)
                throw new Exception(StringTable.GetString(15628));
        }
    }

    protected bool IsSupportedRequest(PackageArchive archive)
    {
        return HasPrimaryMarker(archive) || HasUnrestrictedMarker(archive);
    }

    protected string ReadStringField(EcuInfo2 ecu, ProtocolHandler2 handler)
    {
        if (!ecu.SupportsVinRead)
            throw new Exception(StringTable.GetString(15793));

        VinDecoder decoder = new VinDecoder(handler) { SuppressErrors = true };
        return decoder.ReadVin(ecu.VinType);
    }

    protected string ReadRequiredString(EcuInfo2 ecu, ProtocolHandler2 handler)
    {
        string value = ReadStringField(ecu, handler);
        if (value == null)
            throw new Exception(StringTable.GetString(15422));

        return value;
    }

    protected void ValidateCalId(PackageArchive archive, string vin)
    {
        if (vin == null)
            throw new Exception(StringTable.GetString(15403));

        if (!IsValidVin(vin))
            throw new Exception(StringTable.GetString(15477));

        if (archive.TryGetText(StringTable.GetString(8978), out string packageVin) && vin != packageVin)
            throw new Exception(StringTable.GetString(8994));

        string label = VehicleInterface.GetLabel();
        if (label != "" && vin != label)
            throw new Exception(StringTable.GetString(9107));

        if (label == "" && HasUnrestrictedMarker(archive))
            VehicleInterface.SetLabel(vin);
    }

    protected bool TryApplyMask(ref byte value, PackageArchive archive)
    {
        if (HasUnrestrictedMarker(archive))
            return false;

        if (TryVerifySignature(archive, out TargetKind target))
        {
            if (IsTargetBitSet(value, target))
                return false;

            value = SetTargetBit(value, target);
            return true;
        }

        throw new Exception(StringTable.GetString(8759));
    }

    protected void SendCommandBytes(EcuInfo2 ecu)
    {
        VehicleInterface.SetRevision(ecu.Revision);
    }

    private bool IsTargetBitSet(byte value, TargetKind target)
    {
        byte mask = (byte)(1 << (int)target);
        value ^= XorKey;
        return (value & mask) != 0;
    }

    private byte SetTargetBit(byte value, TargetKind target)
    {
        byte mask = (byte)(1 << (int)target);
        value ^= XorKey;
        value |= mask;
        value ^= XorKey;
        return value;
    }

    protected void BeginTransaction(EcuInfo2 ecu, ProtocolHandler2 handler)
    {
        handler.Connect();
        try
        {
            ecu.StartSequence?.Replay(handler);
        }
        catch
        {
            handler.Disconnect();
            throw;
        }
    }

    protected void EndTransaction(EcuInfo2 ecu, ProtocolHandler2 handler)
    {
        try
        {
            ecu.EndSequence?.Replay(handler);
        }
        finally
        {
            handler.Disconnect();
        }
    }

    protected ProtocolHandler2 CreateDefaultSession(EcuInfo2 ecu)
    {
        return CreateSessionForMode(ecu, ReadContext.Default);
    }

    protected ProtocolHandler2 CreateSessionForMode(EcuInfo2 ecu, ReadContext mode)
    {
        ProtocolHandler2 handler = null;

        AddressRange2 range = ecu.GetAddressRange(mode);
        AccessOptions options = ecu.GetAccessOptions(mode);

        if (range != null)
        {
            handler = new SlotStore(VehicleInterface, ecu.SlotAddress, range);
        }
        else if (options != null)
        {
            handler = new DeviceSession(VehicleInterface, ecu.GetDeviceAddress(mode), options);
        }

        if (handler == null)
            throw new Exception(string.Format(StringTable.GetString(8777), ecu.Name));

        return handler;
    }

    protected void SetRomDatabase(string path)
    {
        if (path == null)
            throw new ArgumentNullException(StringTable.GetString(8878));

        if (path == "")
            throw new ArgumentException(StringTable.GetString(8953), StringTable.GetString(8878));

        RomDatabase = RomTool.Load(path);
    }

    private void EnsureRomsLoaded()
    {
        if (RomDatabase.KnownRoms.Length == 0)
            throw new InvalidOperationException(StringTable.GetString(8538));
    }

    protected byte[] LoadResourceBytes(string name)
    {
        if (name == null)
            throw new ArgumentNullException(StringTable.GetString(8658));

        if (name == "")
            throw new ArgumentException(StringTable.GetString(8697), StringTable.GetString(8658));

        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (Stream stream = AppHost.OpenFile(Path.Combine(StringTable.GetString(8227), name)))
            {
                stream.CopyTo(memoryStream);
            }

            return memoryStream.ToArray();
        }
    }

    protected Stream LoadResourceStream(string name)
    {
        if (name == null)
            throw new ArgumentNullException(StringTable.GetString(8279));

        if (name == "")
            throw new ArgumentException(StringTable.GetString(8302), StringTable.GetString(8279));

        MemoryStream memoryStream = new MemoryStream();
        using (Stream stream = AppHost.OpenFile(Path.Combine(StringTable.GetString(8332), name)))
        {
            stream.CopyTo(memoryStream);
        }

        return memoryStream;
    }

    protected bool HasCalId(string calId)
    {
        EnsureRomsLoaded();

        foreach (RomInfo romInfo in RomDatabase.KnownRoms)
        {
            if (romInfo.CalId == calId)
                return true;
        }

        return false;
    }

    protected static void ValidatePayload(byte[] payload)
    {
    }

    protected static byte[] GetBytesField(PackageArchive archive)
    {
        return archive.GetBytes(StringTable.GetString(8396));
    }

    protected static byte[] GetBytesWithLength(PackageArchive archive, out uint length)
    {
        return archive.GetEntryData(StringTable.GetString(10157), out length);
    }

    protected static byte[] GetRawBytes(PackageArchive archive)
    {
        return archive.GetBytes(StringTable.GetString(10152));
    }

    protected static SegmentedBuffer GetPrimaryBlock(PackageArchive archive)
    {
        return ReadSegments(archive, StringTable.GetString(10146));
    }

    protected static SegmentedBuffer GetSecondaryBlock(PackageArchive archive)
    {
        return ReadSegments(archive, StringTable.GetString(10204));
    }

    protected static SegmentedBuffer[] GetPrimaryBlocks(PackageArchive archive)
    {
        return ReadSegmentSets(archive, StringTable.GetString(10199));
    }

    protected static SegmentedBuffer[] GetSecondaryBlocks(PackageArchive archive)
    {
        return ReadSegmentSets(archive, StringTable.GetString(10195));
    }

    private static SegmentedBuffer[] ReadSegmentSets(PackageArchive archive, string prefix)
    {
        var bufferList = new List<SegmentedBuffer>();

        var i = 0;
        while (true)
        {
            var setName = string.Format(StringTable.GetString(10190), i, prefix);

            var buffer = ReadSegments(archive, setName);
            if (buffer.Segments.Count == 0) break;

            bufferList.Add(buffer);

            i++;
        }

        return bufferList.ToArray();
    }

    private static SegmentedBuffer ReadSegments(PackageArchive archive, string prefix)
    {
        var buffer = new SegmentedBuffer();

        var i = 0;
        while (true)
        {
            var entryName = string.Format(StringTable.GetString(10218), prefix, i);

            if (!archive.TryReadEntry(entryName, out byte[] bytes, out uint address)) break;

            buffer.AppendChunk(bytes, address);

            i++;
        }

        return buffer;
    }

    protected static string GetCalId(PackageArchive archive)
    {
        return archive.GetText(StringTable.GetString(9876));
    }

    protected static string GetPartNumber(PackageArchive archive)
    {
        return archive.GetText(StringTable.GetString(9905));
    }

    protected static string GetProgramGroup(PackageArchive archive)
    {
        return archive.GetText(StringTable.GetString(9508));
    }

    protected static uint GetBigEndianUInt(PackageArchive archive)
    {
        return EndianBitConverter.ToUInt24(archive.GetBytes(StringTable.GetString(9631)), Endian.Big, 0);
    }

    protected static int? GetOptionalInt(PackageArchive archive)
    {
        if (archive.TryGetBytes(StringTable.GetString(9625), out byte[] bytes))
            return EndianBitConverter.ToInt32(bytes, Endian.Little, 0);

        return null;
    }

    protected uint ReadChecksum(PackageArchive archive)
    {
        uint checksum = EndianBitConverter.ToUInt32(archive.GetBytes(StringTable.GetString(9672)), Endian.Little, 0);

        string calId = GetCalId(archive);
        if (checksum != GetStdSum(calId))
            throw new Exception(StringTable.GetString(9227));

        return checksum;
    }

    protected static bool HasFlag(PackageArchive archive)
    {
        return archive.EntryNames.Contains(StringTable.GetString(9370));
    }

    private static bool HasPrimaryMarker(PackageArchive archive)
    {
        return archive.EntryNames.Contains(StringTable.GetString(11169));
    }

    private static bool HasUnrestrictedMarker(PackageArchive archive)
    {
        return archive.EntryNames.Contains(StringTable.GetString(11216));
    }

    private static bool TryVerifySignature(PackageArchive archive, out TargetKind target)
    {
        target = TargetKind.Secondary;

        if (!archive.TryGetText(StringTable.GetString(10757), out string signer))
            return false;

        if (!archive.TryReadEntry(StringTable.GetString(10815), out byte[] signatureEntry, out uint version))
            return false;

        string calId = GetCalId(archive);

        byte[] signature;
        string signedText;
        TargetKind kind;

        if (version == 0)
        {
            if (signatureEntry.Length != 128)
                return false;

            kind = TargetKind.Tuner;
            signature = signatureEntry;
            signedText = signer + StringTable.GetString(10804) + calId;
        }
        else if (version == 1)
        {
            if (signatureEntry.Length != 129)
                return false;

            byte kindByte = signatureEntry[0];
            if (kindByte > 7)
                return false;

            kind = (TargetKind)kindByte;
            signature = signatureEntry[1..];
            signedText = string.Format(StringTable.GetString(10822), kindByte, signer, calId);
        }
        else
        {
            return false;
        }

        byte[] data = Encoding.UTF8.GetBytes(signedText);

        SHA256Managed sha = new SHA256Managed();
        byte[] hash = sha.ComputeHash(data);

        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
        RSAParameters parameters = new RSAParameters
        {
            Modulus = RsaKeyData.Modulus,
            Exponent = RsaKeyData.Exponent
        };
        rsa.ImportParameters(parameters);

        RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter();
        deformatter.SetKey(rsa);
        deformatter.SetHashAlgorithm(StringTable.GetString(10874));

        if (!deformatter.VerifySignature(hash, signature))
            return false;

        target = kind;
        return true;
    }

    protected static ArchiveEntry CreateRecord(ArchiveEntry previous, PackageArchive archive)
    {
        ushort sequence = (ushort)(previous != null ? previous.Kind + 1 : 1);
        DateTime now = DateTime.Now;
        string programGroup = GetProgramGroup(archive);
        uint version = GetBigEndianUInt(archive);

        return new ArchiveEntry(sequence, now, version, programGroup);
    }

    private void RaiseDiagnosticMessage(DiagnosticInfo info)
    {
        EventHandler<DiagnosticInfo> handler = DiagnosticMessage;
        if (handler == null)
            return;

        _syncContext.Send(_ => handler.Invoke(this, info), null);
    }

    private static string FormatVersion(PackageArchive archive)
    {
        uint version = GetBigEndianUInt(archive);

        byte major = (byte)(version >> 16);
        byte minor = (byte)(version >> 8);
        byte build = (byte)version;

        return string.Format(StringTable.GetString(10916), major, minor, build);
    }

    protected void LogDiagnostic(EcuInfo2 ecu, PackageArchive archive, string message, bool isEnabled)
    {
        DiagnosticInfo info = new DiagnosticInfo
        {
            Author = message,
            Password = GetCalId(archive),
            TimeoutSeconds = GetOptionalInt(archive),
            IsEnabled = isEnabled,
            Host = SessionContext.Summary,
            UserName = ecu.Name,
            Comment = GetProgramGroup(archive),
            Title = FormatVersion(archive)
        };

        RaiseDiagnosticMessage(info);
    }

    protected bool SendRequestAndWait(string title, string message)
    {
        EventHandler<PromptDialog> handler = RequestCompleted;
        if (handler == null)
            return true;

        PromptDialog args = new PromptDialog(title, message);
        _syncContext.Send(_ => handler.Invoke(this, args), null);

        return args.Answer.Result;
    }

    protected void PollUntil(ProtocolHandler2 handler, int holdMilliseconds, Func<ProtocolHandler2, bool> isWaiting, LogMessageHandler progress)
    {
        int oldTimeout = handler.ReadTimeout;
        handler.ReadTimeout = 500;

        try
        {
            bool stable;
            do
            {
                progress?.Invoke(StringTable.GetString(10527), -1);

                while (isWaiting(handler))
                    Thread.Sleep(250);

                progress?.Invoke(StringTable.GetString(10498), -1);

                DateTime start = DateTime.Now;
                stable = false;

                while (true)
                {
                    if (DateTime.Now.Subtract(start) >= TimeSpan.FromMilliseconds(holdMilliseconds))
                    {
                        stable = true;
                        break;
                    }

                    if (isWaiting(handler))
                        break;
                }
            }
            while (!stable);

            progress?.Invoke(StringTable.GetString(10528), -1);

            while (!isWaiting(handler))
            {
                if (!VehicleInterface.IsAlive())
                    throw new Exception(StringTable.GetString(10687));
            }
        }
        finally
        {
            handler.ReadTimeout = oldTimeout;
        }
    }

    protected void RunWithRetry(ProtocolHandler2 handler, int holdMilliseconds, Request request, LogMessageHandler progress)
    {
        PollUntil(handler, holdMilliseconds, h => h.TryExchange(request, out Response _) != FaultCode.Ok, progress);
    }

    protected static void CheckMinVoltage(ProtocolHandler2 handler)
    {
        FaultCode result = handler.TryExchangeByteCommand(1, 66, out byte[] data);
        if (result != FaultCode.Ok)
            return;

        if (data.Length != 2)
            throw new UnexpectedResponseException();

        decimal voltage = EndianBitConverter.ToUInt16(data, Endian.Big, 0) * 0.001m;
        if (voltage < 11.5m)
            throw new Exception(StringTable.GetString(10726));
    }

    protected static void CheckNonZeroVoltage(ProtocolHandler2 handler)
    {
        FaultCode result = handler.TryExchangeByteCommand(1, 12, out byte[] data);
        if (result != FaultCode.Ok)
            return;

        if (data.Length != 2)
            throw new UnexpectedResponseException();

        decimal value = EndianBitConverter.ToUInt16(data, Endian.Big, 0) * 0.25m;
        if (value == 0m)
            throw new Exception(StringTable.GetString(10314));
    }

    public static bool IsValidVin(string vin)
    {
        if (vin.Length == 17)
            return vin.All(ch => char.IsDigit(ch) || char.IsUpper(ch));

        return false;
    }

    protected void LoadModules(LogMessageHandler progress)
    {
        Type procedureType = SessionContext.ItemType;
        if (procedureType != null)
        {
            progress?.Invoke(StringTable.GetString(10406), -1);

            ProcedureBase procedure = (ProcedureBase)Activator.CreateInstance(procedureType, new object[] { VehicleInterface });
            if (procedure == null)
                throw new Exception(StringTable.GetString(10453));

            procedure.Execute();

            progress?.Invoke(StringTable.GetString(10406), 100);
        }
        else
        {
            EcuInfo2[] modules = SessionContext.Entries.Where(x => x.SupportsWrite).ToArray();

            progress?.Invoke(StringTable.GetString(10406), 0);

            for (int i = 0; i < modules.Length; i++)
            {
                RunModule(modules[i]);

                progress?.Invoke(StringTable.GetString(10406), 100 * (1 + i) / modules.Length);
            }
        }
    }

    private void RunModule(EcuInfo2 ecu)
    {
        Type procedureType = ecu.ProcedureType;
        if (procedureType != null)
        {
            try
            {
                ProcedureBase procedure = (ProcedureBase)Activator.CreateInstance(procedureType, new object[] { VehicleInterface });
                if (procedure == null)
                    throw new Exception(StringTable.GetString(12129));

                procedure.Execute();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(StringTable.GetString(12249) + ecu.Name + StringTable.GetString(12276) + ex.Message);
            }
        }
        else
        {
            ProtocolHandler2 handler = CreateSessionForMode(ecu, ReadContext.Standard);

            try
            {
                BeginTransaction(ecu, handler);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(StringTable.GetString(11827) + ecu.Name + StringTable.GetString(12276) + ex.Message);
                return;
            }

            try
            {
                EcuClient client = new EcuClient(handler, ecu);
                client.RunActuatorTest();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(StringTable.GetString(12249) + ecu.Name + StringTable.GetString(12276) + ex.Message);
            }

            try
            {
                EndTransaction(ecu, handler);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(StringTable.GetString(11855) + ecu.Name + StringTable.GetString(12276) + ex.Message);
            }
        }
    }

    protected void WriteDataBlock(string vin, string blockName, byte[] data)
    {
        if (vin == null)
            throw new ArgumentNullException(StringTable.GetString(11873));

        if (blockName == null)
            throw new ArgumentNullException(StringTable.GetString(11933));

        if (data == null)
            throw new ArgumentNullException(StringTable.GetString(12027));

        if (!IsValidVin(vin))
            throw new ArgumentException(StringTable.GetString(12016), StringTable.GetString(11873));

        if (!IsKnownBlockName(blockName))
            throw new ArgumentException(StringTable.GetString(11524), StringTable.GetString(11933));

        if (Transport == null)
            throw new InvalidOperationException(StringTable.GetString(11571));

        Transport.WriteBlob(vin, blockName, data);
    }

    protected byte[] ReadDataBlockBytes(string vin, string blockName)
    {
        if (vin == null)
            throw new ArgumentNullException(StringTable.GetString(11682));

        if (blockName == null)
            throw new ArgumentNullException(StringTable.GetString(11713));

        if (!IsValidVin(vin))
            throw new ArgumentException(StringTable.GetString(11758), StringTable.GetString(11682));

        if (!IsKnownBlockName(blockName))
            throw new ArgumentException(StringTable.GetString(11746), StringTable.GetString(11713));

        if (Transport == null)
            throw new InvalidOperationException(StringTable.GetString(11274));

        return Transport.ReadBlob(vin, blockName);
    }

    protected static byte[] ComputeChecksumDefault(string text)
    {
        return ComputeChecksumWithSeed(text, 0u);
    }

    protected static byte[] ComputeChecksumWithSeed(string text, uint seed)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text ?? "");

        MD5 md5 = MD5.Create();
        byte[] hash = md5.ComputeHash(bytes);

        uint sum = 0u;
        for (int i = 0; i < hash.Length / 4; i++)
        {
            sum += EndianBitConverter.ToUInt32(hash, Endian.Big, i * 4);
        }

        sum ^= seed;

        return EndianBitConverter.GetBytes(sum, Endian.Big);
    }

    private static bool IsKnownBlockName(string blockName)
    {
        return blockName == StringTable.GetString(11309) || blockName == StringTable.GetString(11390);
    }

    public struct RomEntry
    {
        private readonly string _calId;
        private readonly ArchiveEntry _record;
        private readonly int _offset;

        public string CalId => _calId;
        public ArchiveEntry Record => _record;
        public int Offset => _offset;

        public RomEntry(string calId, ArchiveEntry record, int offset)
        {
            _calId = calId;
            _record = record;
            _offset = offset;
        }
    }

    private static class RsaKeyData
    {
        public static readonly byte[] Modulus = new byte[128];
        public static readonly byte[] Exponent = new byte[] { 1, 0, 1 };
    }

    private enum TargetKind
    {
        Tuner = 0,
        Primary = 1,
        Secondary = 2,
    }
}
