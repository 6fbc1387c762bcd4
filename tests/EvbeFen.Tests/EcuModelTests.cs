using System.Collections.Generic;
using EvbeFen;
using Xunit;

public class EcuModelTests
{
    [Fact]
    public void DefinitionKeepsItsCanAddressingAndItsDefaultsFollowIt()
    {
        var definition = new AuxDefinitionD2();
        Assert.Equal((1939u, 1947u), (definition.MemoryLayout.Timeout, definition.MemoryLayout.MaxSize));
        Assert.Same(definition.MemoryLayout, definition.DefaultMemoryLayout);
        Assert.Same(definition.MemoryLayout, definition.FallbackMemoryLayout);
        Assert.Null(definition.ConnectionSettings);
        Assert.Same(definition.GetCachedLogParams("a"), definition.GetCachedLogParams("a"));
    }

    [Fact]
    public void TroubleCodeSettingsReachTheReadersUnderTheirNames()
    {
        Assert.Equal((176, true), (new TcmModule().SegmentMap.KwpDtcGroup, new AuxModuleOne2().SegmentMap.ClearAll));
        FrameConfig map = new TcmDefinitionWithExtraData().SegmentMap;
        Assert.Equal((0, 0, 0xFF00, 0xFFFFFFu), (map.DtcGroup, map.DtcStatus, map.ClearGroup, map.ClearGroupFull));
        Assert.Equal((176, 0xAF), (new StyleSettings { Opacity = 176 }.CodeGroup, new StyleSettings().ReportMask));
    }

    [Fact]
    public void AddressingRecordsMatchByValueWhateverNamesSetThem()
    {
        var range = new AddressRange2 { UseExtendedAddressing = true, RequestId = 1777u, ResponseId = 1554u, Priority = 18, Retries = 241 };
        var options = new TransferOptions { IsAuthenticated = true, Timeout = 1777u, MaxSize = 1554u, Priority = 18, Retries = 241 };
        Assert.True(range.Equals(options));
        options.Retries = 240;
        Assert.False(range.Equals(options));
        var kline = new AccessOptions { Channel = ChannelKind.Kline, UseFastInit = true, TargetAddress = 16, SourceAddress = 240 };
        Assert.Equal(new AccessOptions { Kind = TransferMode.Write, IsFinal = true, Version = 16, Flags = 240 }, kline);
        Assert.NotEqual(new AccessOptions { Kind = TransferMode.Write, Version = 16, Flags = 240 }, kline);
    }

    [Fact]
    public void ProfilesAnswerUnderTheNamesCallersReadWhicheverDialectTheyOverride()
    {
        EcuInfo2 tcm = new TcmProfileA();
        Assert.Equal((EcuType.Tcm, true, true), (tcm.TargetEcuType, tcm.SupportsRead, tcm.SupportsClear));
        Assert.Equal((ProfileCategory.Default, ProtocolType.Restricted), (tcm.AccessMode, tcm.ReadMode));
        Assert.Equal(2025u, tcm.GetAddressRange(ReadContext.Default).ResponseId);
        Assert.Null(tcm.GetAccessOptions(ReadContext.Default));

        EcuInfo2 tpms = new TpmsProfile();
        Assert.Equal((EcuType.Tpms, false, true), (tpms.TargetEcuType, tpms.SupportsReadout, tpms.SupportsRead));
        Assert.Equal((ProfileCategory.DrabetixGtrTpms, ProtocolType.DrabetixGtrTpms), (tpms.AccessMode, tpms.ReadMode));
        Assert.True(tpms.ChecksumSettings.IsVisible);

        EcuInfo2 aux = new AuxModuleProfile();
        Assert.Equal((false, ProtocolType.KLine, 10400), (aux.SupportsRead, aux.ReadMode, aux.GetAccessTarget(ReadContext.Default)));
        Assert.Equal(89, aux.GetAccessOptions(ReadContext.Default).Version);
        Assert.Null(aux.GetAddressRange(ReadContext.Default));
    }

    [Fact]
    public void VehicleProfileIsFoundByItsNameAndAnUnknownNameThrows()
    {
        string name = new DrareTo.Droid.GroupEight().ProfileName;
        Assert.Contains(name, EcuProfile.GetNames());
        Assert.IsType<DrareTo.Droid.GroupEight>(EcuProfile.Create(name));
        Assert.Throws<KeyNotFoundException>(() => EcuProfile.Create("none"));
    }

    [Fact]
    public void DefinitionReadsCodesInItsSessionByItsStatusAndGroupAndARefusedSessionThrows()
    {
        var session = new RecordingSession();
        session.Replies.Enqueue(new byte[] { 0x50, 146 });
        session.Replies.Enqueue(new byte[] { 88, 1, 0x01, 0x23, 0x08 });
        Assert.Single(new EcuDataReader2(session, new AbsDefinition2()).ReadRecords());
        Assert.Equal(new[] { new byte[] { 16, 146 }, new byte[] { 24, 0, 0xFF, 0 } }, session.Sent);
        session.Replies.Enqueue(new byte[] { 0x7F, 16, 0x22 });
        Assert.ThrowsAny<ProtocolException>(() => new AbsDefinition2().SegmentMap.EnterInterpreter.Interpret(session));
    }

    // Generation B's TCM part number read leaves session 0xC0 again (0x81), here after a refused read.
    [Fact]
    public void TcmPartNumberReadRestoresTheSession()
    {
        var session = new RecordingSession();
        session.Replies.Enqueue(new byte[] { 0x50, 0xC0 });
        session.Replies.Enqueue(new byte[] { 0x7F, 0x21, 0x31 });
        session.Replies.Enqueue(new byte[] { 0x50, 0x81 });
        Assert.Null(new CalibrationIdReader(session, EcuType.Tcm) { SuppressErrors = true }.GetAsString(CalibrationIdType.DrabetixPartNumber));
        Assert.Equal(new[] { new byte[] { 0x10, 0xC0 }, new byte[] { 0x21, 0x83 }, new byte[] { 0x10, 0x81 } }, session.Sent);
    }

    class RecordingSession : ProtocolSession
    {
        public readonly List<byte[]> Sent = new List<byte[]>();
        public readonly Queue<byte[]> Replies = new Queue<byte[]>();
        public RecordingSession() : base(null) { }
        public override bool IsConnected => true;
        protected override bool TryTransmit(byte[] frame) { Sent.Add(frame); return true; }
        protected override byte[] ReadFrame(int timeout) => Replies.Count > 0 ? Replies.Dequeue() : null;
        public override void Connect() { }
        public override void Disconnect() { }
    }
}
