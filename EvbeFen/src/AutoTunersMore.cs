internal abstract class AuxBlockBase : EcuInfo2
{
    public override string DisplayName
    {
        get
        {
            return null;
        }
    }

    public override bool SupportsReadout
    {
        get
        {
            return false;
        }
    }

    public override EvbeFen.EcuType TargetEcuType
    {
        get
        {
            return EvbeFen.EcuType.Aux;
        }
    }

    public override bool SupportsLiveData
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

    public override StyleSettings ChecksumSettings
    {
        get
        {
            return checksumSettings;
        }
    }

    protected static AddressRange2 CreateRange(uint start)
    {
        return new AddressRange2 { IsCompressed = false, IsBanked = false, StartAddress = start, EndAddress = start + 8, };
    }

    protected static AddressRange2 CreateFlaggedRange(uint start, byte bank)
    {
        return new AddressRange2 { IsCompressed = false, IsBanked = true, StartAddress = start, EndAddress = start + 8, StartBank = bank, EndBank = bank, };
    }

    private readonly StyleSettings checksumSettings = new()
    {
        PrimaryBrush = new PayloadReplayer(new byte[] { 3 }),
        Tint = 1,
    };
}

internal abstract class AuxBlockKindA : AuxBlockBase
{
    public override ProfileCategory AccessMode
    {
        get
        {
            return ProfileCategory.Default;
        }
    }

    public override ProtocolType ReadMode
    {
        get
        {
            return ProtocolType.Restricted;
        }
    }

    public override StyleSettings ChecksumSettings
    {
        get
        {
            return checksumSettings;
        }
    }

    private readonly StyleSettings checksumSettings = new()
    {
        Shade = 175,
        Tint = 0,
    };
}

internal abstract class AuxBlockKindB : AuxBlockBase
{
    public override ProfileCategory AccessMode
    {
        get
        {
            return ProfileCategory.Auxiliary;
        }
    }

    public override ProtocolType ReadMode
    {
        get
        {
            return ProtocolType.Extended;
        }
    }

    public override StyleSettings ChecksumSettings
    {
        get
        {
            return checksumSettings;
        }
    }

    private readonly StyleSettings checksumSettings = new()
    {
        IsVisible = true,
    };
}

internal class AuxBlock1955 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(53235);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(52799);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1955);
    }
}

internal class AuxBlock2017 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(52771);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(52600);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(2017);
    }
}

internal class AuxBlock1968 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(52587);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(52615);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1968);
    }
}

internal class AuxBlock1872Flagged : AuxBlockKindB
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(52261);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(52293);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateFlaggedRange(1872, 42);
    }
}

internal class AuxBlock1874 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(52343);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(52323);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1874);
    }
}

internal class AuxBlock1878 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(52473);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78608);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1878);
    }
}

internal class AuxBlock1920 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78769);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78798);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1920);
    }
}

internal class AuxBlock1953 : AuxBlockKindB
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78387);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78433);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1953);
    }
}

internal class AuxBlock1971 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78469);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78511);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1971);
    }
}

internal class AuxBlock1988 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78575);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78091);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1988);
    }
}

internal class AuxBlock1985 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78206);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78217);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1985);
    }
}

internal class AuxBlock1972 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78245);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(77850);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1972);
    }
}

internal class AuxBlock1927 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(77889);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(77944);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1927);
    }
}

internal class AuxBlock1829 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(77971);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(77985);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1829);
    }
}

internal class AuxBlock1923 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(78032);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(78078);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1923);
    }
}

internal class AuxBlock2005 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(79640);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79729);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(2005);
    }
}

internal class AuxBlock1863 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(79781);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79826);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1863);
    }
}

internal class AuxBlock1872FlaggedB : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(79871);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79859);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateFlaggedRange(1872, 193);
    }
}

internal class AuxBlock1859 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(79421);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79484);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1859);
    }
}

internal class AuxBlock1858 : AuxBlockKindA
{
    public override string Description
    {
        get
        {
            return StringTable.GetString(79499);
        }
    }

    public override string ModelName
    {
        get
        {
            return StringTable.GetString(79558);
        }
    }

    public override AddressRange2 GetMemoryRange(ReadContext context)
    {
        return CreateRange(1858);
    }
}
