using System;
using EvbeFen.Logging;

internal class EcuProfileAlpha: FordSwProfileBase
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(81102);
        }
    }

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(74593);
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(UploadCommand);
        }
    }
    public override int Capabilities
    {
        get
        {
            return 0x400000;
        }
    }

}
internal class EcuProfileBravo: FordSwProfileBase
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(74316);
        }
    }

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(74339);
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(DownloadCommand);
        }
    }
    public override int Capabilities
    {
        get
        {
            return 0x400000;
        }
    }

}
internal class EcuProfileCharlie: FordSwProfileBase
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(74413);
        }
    }

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(74459);
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(ResetCommand);
        }
    }
    public override int Capabilities
    {
        get
        {
            return 0x400000;
        }
    }

}
internal class EcuProfileDelta: FordSwProfileBase
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(73985);
        }
    }

    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(74033);
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(SecurityAccessService);
        }
    }
    public override int Capabilities
    {
        get
        {
            return 0x400000;
        }
    }

}
internal abstract class EcmProfileBase4: EcuInfo2
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(74181);
        }
    }

    public override EvbeFen.EcuType Family
    {
        get
        {
            return EvbeFen.EcuType.Ecm;
        }
    }

    public override string Label
    {
        get
        {
            return StringTable.GetString(74215);
        }
    }

    public override bool SupportsReadout
    {
        get
        {
            return true;
        }
    }
    public override bool SupportsWrite
    {
        get
        {
            return true;
        }
    }
    public override bool SupportsLive
    {
        get
        {
            return true;
        }
    }

    public override bool SupportsSecurity
    {
        get
        {
            return true;
        }
    }
    public override bool SupportsReset
    {
        get
        {
            return true;
        }
    }

    public override Type ProfileType
    {
        get
        {
            return typeof(ShortMap);
        }
    }
}
internal abstract class DrabetixKlineProfile: EcmProfileBase4
{
    public override EvbeFen.CalibrationIdType CalibrationIdKind
    {
        get
        {
            return EvbeFen.CalibrationIdType.DrabetixKline;
        }
    }

    public override EvbeFen.VinType VinKind
    {
        get
        {
            return EvbeFen.VinType.DrabetixKline;
        }
    }

    public override int GetRequestId(ReadContext context)
    {
        return 0x28A0;
    }
    public override AccessOptions GetAccessOptions(ReadContext context)
    {
        return new AccessOptions
        {
            Channel = ChannelKind.Kline,
            TargetAddress = 0x10,
            SourceAddress = 0xFC
        };
    }

    public override PayloadReplayer ResponseMask
    {
        get
        {
            return new ResetOperation();
        }
    }

    private readonly ConfigNode layout = new ConfigNode
    {
        Left = 0x1,
        Top = 0x1,
        Right = 0x1,
        Bottom = 0x1
    };
    public override ConfigNode Layout
    {
        get
        {
            return layout;
        }
    }

    private readonly byte[] readCommand = { 0x3E, 0x3F };
    public override byte[] ReadCommand
    {
        get
        {
            return readCommand;
        }
    }

    private readonly byte[] writeCommand = { 0x3E, 0x3E };
    public override byte[] WriteCommand
    {
        get
        {
            return writeCommand;
        }
    }

    private readonly byte[] eraseCommand = { 0x3E, 0x41 };
    public override byte[] EraseCommand
    {
        get
        {
            return eraseCommand;
        }
    }

    private readonly byte[] resetCommand = { 0x3E, 0x70 };
    public override byte[] ResetCommand
    {
        get
        {
            return resetCommand;
        }
    }


    public override ProfileCategory Category
    {
        get
        {
            return ProfileCategory.DrabetixKline;
        }
    }

    public override ProtocolType Addressing
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    private readonly StyleSettings extraOptions = new StyleSettings
    {
        IsVisible = true
    };
    public override StyleSettings ExtraOptions
    {
        get
        {
            return extraOptions;
        }
    }

    public override LogParam[] GetLogParams(string name)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(73869)).ToLogParams(Family, name);
    }
}
internal abstract class DrabetixPartNumberProfile: EcmProfileBase4
{
    public override EvbeFen.CalibrationIdType CalibrationIdKind
    {
        get
        {
            return EvbeFen.CalibrationIdType.DrabetixPartNumber;
        }
    }

    public override EvbeFen.VinType VinKind
    {
        get
        {
            return EvbeFen.VinType.Drabetix;
        }
    }

    public override AddressRange2 GetSupportedYears(ReadContext context)
    {
        return new AddressRange2
        {
            IsExtended = false,
            IsFunctional = false,
            RequestId = 0x7E0,
            ResponseId = 0x7E8
        };
    }

    public override PayloadReplayer ResponseMask
    {
        get
        {
            return new PayloadReplayer(new byte[] { 0x81 });
        }
    }

    private readonly ConfigNode layout = new ConfigNode
    {
        Info = new PayloadReplayer(new byte[] { 0xC0 }),
        Left = 0x1,
        Top = 0x1,
        Right = 0x1,
        Bottom = 0x1
    };
    public override ConfigNode Layout
    {
        get
        {
            return layout;
        }
    }

    private readonly byte[] readCommand = { 0x21, 0x3F };
    public override byte[] ReadCommand
    {
        get
        {
            return readCommand; 
        }
    }

    private readonly byte[] writeCommand = { 0x21, 0x3E };
    public override byte[] WriteCommand
    {
        get
        {
            return writeCommand; 
        }
    }

    private readonly byte[] eraseCommand = { 0x21, 0x41 };
    public override byte[] EraseCommand
    {
        get
        {
            return eraseCommand; 
        }
    }

    private readonly byte[] resetCommand = { 0x21, 0x70 };
    public override byte[] ResetCommand
    {
        get
        {
            return resetCommand; 
        }
    }


    public override ProfileCategory Category
    {
        get
        {
            return ProfileCategory.DrabetixCan;
        }
    }

    public override ProtocolType Addressing
    {
        get
        {
            return ProtocolType.Standard;
        }
    }

    private readonly StyleSettings extraOptions = new StyleSettings
    {
        PrimaryBrush = new PayloadReplayer(new byte[] { 0xC0 })
    };
    public override StyleSettings ExtraOptions
    {
        get
        {
            return extraOptions;
        }
    }

    private readonly ProtocolSettings extendedOptions = new ProtocolSettings
    {
        Validator = new FrameValidator(new byte[] { 0xC0 })
    };
    public override ProtocolSettings ExtendedOptions
    {
        get
        {
            return extendedOptions;
        }
    }

    public override LogParam[] GetLogParams(string name)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(73945)).ToLogParams(Family, name);
    }
}
internal class DrabetixKlineEcuProfile: DrabetixKlineProfile
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(75548);
        }
    }

    public override int Capabilities
    {
        get
        {
            return 0x80000;
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(ForwardTransform);
        }
    }
}
internal class DrabetixKlineLargeEcuProfile: DrabetixKlineProfile
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(75531);
        }
    }
    public override int Capabilities
    {
        get
        {
            return 0x100000;
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(InverseTransform);
        }
    }
}
internal class DrabetixPartNumberEcuProfile: DrabetixPartNumberProfile
{
    public override string ModelName
    {
        get
        {
            return StringTable.GetString(75694);
        }
    }

    public override int Capabilities
    {
        get
        {
            return 0x100000;
        }
    }

    public override Type ParserType
    {
        get
        {
            return typeof(PaddingTransform);
        }
    }

}
