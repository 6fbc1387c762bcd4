internal class VolkswagenEcmProfileA : EcuInfo2
{
    private readonly byte[] requestBytesA = { 0x3E, 0x3F };
    private readonly byte[] requestBytesB = { 0x3E, 0x3E };
    private readonly byte[] requestBytesC = { 0x3E, 0x41 };
    private readonly byte[] requestBytesD = { 0x3E, 0x70 };

    private readonly StyleSettings checksumSettings = new()
    {
        PrimaryBrush = new PayloadReplayer(new byte[] { 3 }),
        Shade = 0xA8,
        Tint = 1,
    };

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(79442);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(79460);
        }
    }

    public override EvbeFen.EcuType TargetEcuType
    {
        get
        {
            return EvbeFen.EcuType.Ecm;
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79520);
        }
    }

    public override bool SupportsReadout
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.CalibrationIdType CalibrationIdKind
    {
        get
        {
            return EvbeFen.CalibrationIdType.Volkswagen;
        }
    }

    public override bool SupportsCalibrationId
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.VinType VinKind
    {
        get
        {
            return EvbeFen.VinType.Bosch;
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        if (context == ReadContext.Standard)
        {
            return new AddressRange2
            {
                IsCompressed = false,
                IsBanked = false,
                StartAddress = 1792,
                EndAddress = 2024,
            };
        }

        return new AddressRange2
        {
            IsCompressed = false,
            IsBanked = false,
            StartAddress = 2016,
            EndAddress = 2024,
        };
    }

    public override bool SupportsExtendedRead
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.Endian ByteOrder
    {
        get
        {
            return EvbeFen.Endian.Little;
        }
    }

    public override byte[] RequestBytesA
    {
        get
        {
            return requestBytesA;
        }
    }

    public override byte[] RequestBytesB
    {
        get
        {
            return requestBytesB;
        }
    }

    public override byte[] RequestBytesC
    {
        get
        {
            return requestBytesC;
        }
    }

    public override byte[] RequestBytesD
    {
        get
        {
            return requestBytesD;
        }
    }

    public override bool SupportsLiveData
    {
        get
        {
            return true;
        }
    }

    public override ProfileCategory AccessMode
    {
        get
        {
            return ProfileCategory.Default;
        }
    }

    public override bool SupportsWrite
    {
        get
        {
            return true;
        }
    }

    public override ProtocolType ReadMode
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    public override StyleSettings ChecksumSettings
    {
        get
        {
            return checksumSettings;
        }
    }

    public override System.Type DecoderType
    {
        get
        {
            return typeof(LookupTable);
        }
    }

    public override EvbeFen.Logging.LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile
            .Load(StringTable.GetString(79598))
            .ToLogParams(TargetEcuType, variant);
    }

    public override ProtocolSettings Descriptor
    {
        get
        {
            return new ProtocolSettings { Validator = new SecureChannelCommand() };
        }
    }

    public override int BufferSize
    {
        get
        {
            return 0x400000;
        }
    }
}

internal class VolkswagenEcmProfileB : EcuInfo2
{
    private readonly byte[] requestBytesA = { 0x3E, 0x3F };
    private readonly byte[] requestBytesB = { 0x3E, 0x3E };
    private readonly byte[] requestBytesC = { 0x3E, 0x41 };
    private readonly byte[] requestBytesD = { 0x3E, 0x70 };

    private readonly StyleSettings checksumSettings = new()
    {
        PrimaryBrush = new PayloadReplayer(new byte[] { 3 }),
        Shade = 0xA8,
        Tint = 1,
    };

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(79124);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(79165);
        }
    }

    public override EvbeFen.EcuType TargetEcuType
    {
        get
        {
            return EvbeFen.EcuType.Ecm;
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79199);
        }
    }

    public override bool SupportsReadout
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.CalibrationIdType CalibrationIdKind
    {
        get
        {
            return EvbeFen.CalibrationIdType.Volkswagen;
        }
    }

    public override bool SupportsCalibrationId
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.VinType VinKind
    {
        get
        {
            return EvbeFen.VinType.Bosch;
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        if (context == ReadContext.Standard)
        {
            return new AddressRange2
            {
                IsCompressed = false,
                IsBanked = false,
                StartAddress = 1792,
                EndAddress = 2024,
            };
        }

        return new AddressRange2
        {
            IsCompressed = false,
            IsBanked = false,
            StartAddress = 2016,
            EndAddress = 2024,
        };
    }

    public override bool SupportsExtendedRead
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.Endian ByteOrder
    {
        get
        {
            return EvbeFen.Endian.Little;
        }
    }

    public override byte[] RequestBytesA
    {
        get
        {
            return requestBytesA;
        }
    }

    public override byte[] RequestBytesB
    {
        get
        {
            return requestBytesB;
        }
    }

    public override byte[] RequestBytesC
    {
        get
        {
            return requestBytesC;
        }
    }

    public override byte[] RequestBytesD
    {
        get
        {
            return requestBytesD;
        }
    }

    public override bool SupportsLiveData
    {
        get
        {
            return true;
        }
    }

    public override ProfileCategory AccessMode
    {
        get
        {
            return ProfileCategory.Default;
        }
    }

    public override bool SupportsWrite
    {
        get
        {
            return true;
        }
    }

    public override ProtocolType ReadMode
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    public override StyleSettings ChecksumSettings
    {
        get
        {
            return checksumSettings;
        }
    }

    public override System.Type DecoderType
    {
        get
        {
            return typeof(LookupTable);
        }
    }

    public override EvbeFen.Logging.LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile
            .Load(StringTable.GetString(79192))
            .ToLogParams(TargetEcuType, variant);
    }

    public override ProtocolSettings Descriptor
    {
        get
        {
            return new ProtocolSettings { Validator = new SecureChannelCommand() };
        }
    }

    public override System.Type ParserType
    {
        get
        {
            return typeof(BlockDecoderA);
        }
    }

    public override int BufferSize
    {
        get
        {
            return 0x400000;
        }
    }
}

internal class BigEndianProfile : BmwProfileBase
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(79206);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(79294);
        }
    }

    public override EvbeFen.Logging.LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile
            .Load(StringTable.GetString(79352))
            .ToLogParams(TargetEcuType, variant);
    }

    public override EvbeFen.Endian ByteOrder
    {
        get
        {
            return EvbeFen.Endian.Big;
        }
    }

    public override int BufferSize
    {
        get
        {
            return 0x780000;
        }
    }

    public override System.Type ParserType
    {
        get
        {
            return typeof(ProgramFlashTertiary);
        }
    }
}

internal class DrabetixEcmCalibrationVariant : DrabetixEcmCalibration
{
    public override string Name
    {
        get
        {
            return StringTable.GetString(78928);
        }
    }

    public override string Title
    {
        get
        {
            return StringTable.GetString(78971);
        }
    }

    public override System.Type RecordType { get { return typeof(ConfigurationError); } }

    public override int MaxSize { get { return 0x400000; } }
}

internal class ObdEcmProfile : EcuInfo2
{
    private readonly byte[] requestBytesA = { 0x22, 0xB8, 0x3F };
    private readonly byte[] requestBytesB = { 0x22, 0xB8, 0x3E };
    private readonly byte[] requestBytesC = { 0x22, 0xB8, 0x41 };
    private readonly byte[] requestBytesD = { 0x22, 0xB8, 0x70 };

    private readonly StyleSettings checksumSettings = new()
    {
        Shade = 0xAF,
        Tint = 0,
    };

    private readonly ProtocolSettings descriptor = new()
    {
        Validator = new FrameValidator(new byte[] { 3 }),
    };

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(52998);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(53135);
        }
    }

    public override EvbeFen.EcuType TargetEcuType
    {
        get
        {
            return EvbeFen.EcuType.Ecm;
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(53120);
        }
    }

    public override bool SupportsReadout
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.CalibrationIdType CalibrationIdKind
    {
        get
        {
            return EvbeFen.CalibrationIdType.ObdStandard;
        }
    }

    public override bool SupportsCalibrationId
    {
        get
        {
            return true;
        }
    }

    public override EvbeFen.VinType VinKind
    {
        get
        {
            return EvbeFen.VinType.Bosch;
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        if (context == ReadContext.Initial || context == ReadContext.Standard || context == ReadContext.ObdReadiness)
        {
            return new AddressRange2
            {
                IsCompressed = false,
                IsBanked = false,
                StartAddress = 2016,
                EndAddress = 2024,
            };
        }

        return new AddressRange2
        {
            IsCompressed = false,
            IsBanked = false,
            StartAddress = 1954,
            EndAddress = 1962,
        };
    }

    public override bool SupportsExtendedRead
    {
        get
        {
            return true;
        }
    }

    public override byte[] RequestBytesA
    {
        get
        {
            return requestBytesA;
        }
    }

    public override byte[] RequestBytesB
    {
        get
        {
            return requestBytesB;
        }
    }

    public override byte[] RequestBytesC
    {
        get
        {
            return requestBytesC;
        }
    }

    public override byte[] RequestBytesD
    {
        get
        {
            return requestBytesD;
        }
    }

    public override bool SupportsLiveData
    {
        get
        {
            return true;
        }
    }

    public override ProfileCategory AccessMode
    {
        get
        {
            return ProfileCategory.Default;
        }
    }

    public override bool SupportsWrite
    {
        get
        {
            return true;
        }
    }

    public override ProtocolType ReadMode
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    public override System.Type DecoderType
    {
        get
        {
            return typeof(KeyValueStore);
        }
    }

    public override StyleSettings ChecksumSettings
    {
        get
        {
            return checksumSettings;
        }
    }

    public override ProtocolSettings Descriptor
    {
        get
        {
            return descriptor;
        }
    }

    public override EvbeFen.Logging.LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile
            .Load(StringTable.GetString(53177))
            .ToLogParams(TargetEcuType, variant);
    }

    public override int BufferSize
    {
        get
        {
            return 0x3E4000;
        }
    }

    public override System.Type ParserType
    {
        get
        {
            return typeof(FrameRequest);
        }
    }
}
