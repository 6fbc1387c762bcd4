using System;
using EvbeFen.Logging;

internal class TcmBaseProfile : AuxBase
{
    /// <summary>
    /// One StyleSettings instance is created per profile and returned from Style on every access,
    /// so every caller shares it. A change made through Style changes this profile for all later
    /// readers.
    /// </summary>
    private readonly StyleSettings style = new StyleSettings { Spacing = 0 };

    public override string Name => StringTable.GetString(55769);

    public override string Description => StringTable.GetString(55795);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Tcm;

    public override string ModuleName => StringTable.GetString(57208);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        // The response ID is the request ID plus 8 (2017 → 2025). The ECM profiles use the same
        // pairing (2016 → 2024), so ECM and TCM addresses stay one apart in both directions.
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2017u, ResponseId = 2025u };
    }

    public override bool SupportsRead => true;

    public override ProfileCategory Category => ProfileCategory.General;

    public override ProtocolType Protocol => ProtocolType.Extended;

    public override StyleSettings Style => style;
}

/// <summary>
/// Inherits ECM type, addressing, VIN and calibration handling from EcmProfileBase, so this entry
/// talks on the ECM request/response pair (2016/2024), not the TCM pair used by the other TCM
/// profiles.
/// </summary>
internal class TcmSecondaryProfile : EcmProfileBase
{
    public override string Name => StringTable.GetString(57287);

    public override string Description => StringTable.GetString(56921);

    public override ProfileCategory Category => ProfileCategory.General;

    public override ProtocolType Protocol => ProtocolType.Standard;
}

internal class EcmPrimaryProfile : EcmProfileBase
{
    public override string Name => StringTable.GetString(57010);

    public override string Description => StringTable.GetString(57028);

    public override ProfileCategory Category => ProfileCategory.Primary;

    public override ProtocolType Protocol => ProtocolType.Standard;
}

internal class EcmAltProfile : EcmProfileBase
{
    public override string Name => StringTable.GetString(56596);

    public override string Description => StringTable.GetString(56645);

    public override ProfileCategory Category => ProfileCategory.Primary;

    public override ProtocolType Protocol => ProtocolType.Standard;
}

/// <summary>
/// Shared base for the ECM entries that use Mitsubishi hardware/software part numbers. Subclasses
/// supply only the display texts, category and protocol; everything else here is common to them.
/// </summary>
internal abstract class EcmProfileBase : EcuInfo2
{
    /// <summary>
    /// Built once per profile instance and handed out by ProtocolConfig, so all users of one
    /// profile share the same validator.
    /// </summary>
    private readonly ProtocolSettings protocolSettings = new ProtocolSettings { Validator = new FrameValidator(new byte[] { 129 }) };

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Ecm;

    public override string ModuleName => StringTable.GetString(56327);

    public override bool IsPrimary => true;

    public override EvbeFen.CalibrationIdType CalIdType => EvbeFen.CalibrationIdType.MitsubishiHwSwPartNumber;

    public override bool ReadsVin => true;

    public override EvbeFen.VinType VinKind => EvbeFen.VinType.VehicleManufacturerEcuSoftwareNumber;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2016u, ResponseId = 2024u };
    }

    public override bool SupportsRead => true;

    public override bool SupportsWrite => true;

    public override Type MapType => typeof(ExtendedMap);

    public override ProtocolSettings ProtocolConfig => protocolSettings;

    /// <summary>
    /// The log parameter set is picked from the resource named by the string table entry, filtered
    /// by this profile's EcuType and the caller's variant. A subclass that overrides EcuType
    /// changes which parameters come back.
    /// </summary>
    public override LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(56371)).ToLogParams(EcuType, variant);
    }
}

internal class AbsProfileA : DrabetixEcmProfileBase
{
    public override string Name => StringTable.GetString(56410);

    public override string Description => StringTable.GetString(56420);
}

internal class AbsProfileB : DrabetixEcmProfileBase
{
    public override string Name => StringTable.GetString(56505);

    public override string Description => StringTable.GetString(56529);
}

/// <summary>
/// Stand-alone ABS entry that does not derive from AuxProfileSet, though it uses the same ABS
/// request/response pair (1924/1925) as AbsProfileD. Changing the address in one does not update
/// the other.
/// </summary>
internal class AbsProfileC : EcuInfo2
{
    private readonly StyleSettings style = new StyleSettings { PrimaryBrush = new PayloadReplayer(new byte[] { 146 }) };

    public override string Name => StringTable.GetString(56566);

    public override string Description => StringTable.GetString(49927);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Abs;

    public override string ModuleName => StringTable.GetString(50013);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1924u, ResponseId = 1925u };
    }

    public override bool SupportsRead => true;

    public override ProfileCategory Category => ProfileCategory.General;

    public override bool SupportsWrite => true;

    public override ProtocolType Protocol => ProtocolType.Extended;

    public override StyleSettings Style => style;
}

/// <summary>
/// Base for OBD-standard ECMs that expose module commands. The four command arrays share their
/// first two bytes and differ only in the last byte.
/// </summary>
internal abstract class DrabetixEcmProfileBase : EcuInfo2
{
    /// <summary>
    /// All four margins are 1. The node is created once and shared by every caller of Node.
    /// </summary>
    private readonly ConfigNode node = new ConfigNode { Left = 1, Top = 1, Right = 1, Bottom = 1 };
    /// <summary>
    /// These arrays are returned directly by the command properties, not copied. A caller that
    /// writes into one changes the command for every later use of this profile instance.
    /// </summary>
    private readonly byte[] firstCommand = new byte[] { 62, 236, 63 };
    private readonly byte[] secondCommand = new byte[] { 62, 236, 62 };
    private readonly byte[] thirdCommand = new byte[] { 62, 236, 65 };
    private readonly byte[] fourthCommand = new byte[] { 62, 236, 112 };

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Ecm;

    public override string ModuleName => StringTable.GetString(55133);

    public override bool IsPrimary => true;

    public override EvbeFen.CalibrationIdType CalIdType => EvbeFen.CalibrationIdType.ObdStandard;

    public override bool ReadsVin => true;

    public override EvbeFen.VinType VinKind => EvbeFen.VinType.ObdStandard;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2016u, ResponseId = 2024u };
    }

    public override bool HasCommands => true;

    public override ConfigNode Node => node;

    public override byte[] FirstCommand => firstCommand;

    public override byte[] SecondCommand => secondCommand;

    public override byte[] ThirdCommand => thirdCommand;

    public override byte[] FourthCommand => fourthCommand;

    public override bool SupportsRead => true;

    public override ProfileCategory Category => ProfileCategory.General;

    public override bool SupportsWrite => true;

    public override ProtocolType Protocol => ProtocolType.Standard;

    public override Type MapType => typeof(ExtendedMap);

    public override LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(55246)).ToLogParams(EcuType, variant);
    }
}

internal class TcmProfileA2 : EcuInfo2
{
    public override string Name => StringTable.GetString(54926);

    public override string Description => StringTable.GetString(54548);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Tcm;

    public override string ModuleName => StringTable.GetString(54686);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2017u, ResponseId = 2025u };
    }

    public override bool SupportsRead => true;

    public override ProfileCategory Category => ProfileCategory.General;

    public override bool SupportsWrite => true;

    public override ProtocolType Protocol => ProtocolType.Standard;

    public override Type MapType => typeof(ExtraMap);
}

/// <summary>
/// Unlike its siblings, this profile's response ID (1284) is lower than its request ID (1568). The
/// two IDs here do not follow the fixed +8 offset the ECM/TCM pairs use.
/// </summary>
internal class AuxProfileLowerResponseId : AuxProfileSet
{
    public override string Name => StringTable.GetString(54703);

    public override string Description => StringTable.GetString(54349);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(54368);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1568u, ResponseId = 1284u };
    }
}

/// <summary>
/// Common read/write, category, protocol and style settings for the auxiliary-style entries. It
/// sets no EcuType, ModuleName, IsPrimary or address, so each subclass must provide them.
/// </summary>
internal abstract class AuxProfileSet : EcuInfo2
{
    /// <summary>
    /// The two brushes share their first byte, and the secondary brush holds only that byte. Both
    /// objects are created once and shared through Style.
    /// </summary>
    private readonly StyleSettings style = new StyleSettings
    {
        PrimaryBrush = new PayloadReplayer(new byte[] { 129, 146 }),
        SecondaryBrush = new PayloadReplayer(new byte[] { 129 })
    };

    public override bool SupportsRead => true;

    public override ProfileCategory Category => ProfileCategory.General;

    public override bool SupportsWrite => true;

    public override ProtocolType Protocol => ProtocolType.Extended;

    public override StyleSettings Style => style;
}

internal class AbsProfileD : AuxProfileSet
{
    public override string Name => StringTable.GetString(54440);

    public override string Description => StringTable.GetString(54485);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Abs;

    public override string ModuleName => StringTable.GetString(56184);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1924u, ResponseId = 1925u };
    }
}

internal class AuxProfileE2 : AuxProfileSet
{
    public override string Name => StringTable.GetString(56294);

    public override string Description => StringTable.GetString(55572);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(55615);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1915u, ResponseId = 1914u };
    }
}

internal class AuxProfileF2 : AuxProfileSet
{
    public override string Name => StringTable.GetString(55611);

    public override string Description => StringTable.GetString(55592);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(55635);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1960u, ResponseId = 1333u };
    }
}

internal class AuxProfileG2 : AuxProfileSet
{
    public override string Name => StringTable.GetString(55617);

    public override string Description => StringTable.GetString(55662);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(55705);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1973u, ResponseId = 1972u };
    }
}

/// <summary>
/// An ECM entry placed on AuxProfileSet. It therefore takes the Extended protocol and the shared
/// aux style, while the EcmProfileBase entries use Standard and carry a ProtocolConfig that this
/// one lacks.
/// </summary>
internal class EcmProfileH : AuxProfileSet
{
    public override string Name => StringTable.GetString(55701);

    public override string Description => StringTable.GetString(55726);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Ecm;

    public override string ModuleName => StringTable.GetString(55343);

    public override bool IsPrimary => true;

    public override EvbeFen.CalibrationIdType CalIdType => EvbeFen.CalibrationIdType.MitsubishiHwSwPartNumber;

    public override bool ReadsVin => true;

    public override EvbeFen.VinType VinKind => EvbeFen.VinType.VehicleManufacturerEcuSoftwareNumber;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2016u, ResponseId = 2024u };
    }

    public override Type MapType => typeof(ExtendedMap);

    public override LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(55336)).ToLogParams(EcuType, variant);
    }
}

internal class AuxProfileI2 : AuxProfileSet
{
    public override string Name => StringTable.GetString(57111);

    public override string Description => StringTable.GetString(57224);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(57267);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2040u, ResponseId = 1343u };
    }
}

internal class AuxProfileJ : AuxProfileSet
{
    public override string Name => StringTable.GetString(57263);

    public override string Description => StringTable.GetString(57328);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(56930);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1536u, ResponseId = 1280u };
    }
}

internal class AuxProfileK : AuxProfileSet
{
    public override string Name => StringTable.GetString(56990);

    public override string Description => StringTable.GetString(56969);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(56637);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1696u, ResponseId = 1300u };
    }
}

internal class AuxProfileL : AuxProfileSet
{
    public override string Name => StringTable.GetString(56631);

    public override string Description => StringTable.GetString(56610);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;

    public override string ModuleName => StringTable.GetString(56651);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 1928u, ResponseId = 1929u };
    }
}

/// <summary>
/// TCM entry on the standard TCM pair (2017/2025) that uses ExtraMap, like TcmProfileA2. It differs
/// from that profile in protocol (Extended from the base) and style.
/// </summary>
internal class TcmProfileB : AuxProfileSet
{
    public override string Name => StringTable.GetString(56766);

    public override string Description => StringTable.GetString(56809);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Tcm;

    public override string ModuleName => StringTable.GetString(56340);

    public override bool IsPrimary => false;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2017u, ResponseId = 2025u };
    }

    public override Type MapType => typeof(ExtraMap);
}

/// <summary>
/// Base for the Drabetix ECM entries. Subclasses supply Name and RomSize; everything else, including
/// the command set and the VIN handling, is shared.
/// </summary>
internal abstract class DrabetixProfileBase : EcuInfo2
{
    /// <summary>
    /// The string table is read when the profile is constructed, not on each access. The same array
    /// is returned every time.
    /// </summary>
    private readonly string[] softwareNumbers = new string[] { StringTable.GetString(50063), StringTable.GetString(50140) };
    /// <summary>
    /// The Info payload, the style brush and the frame validator below all use the same single
    /// byte. Changing one of them without the others makes them disagree.
    /// </summary>
    private readonly ConfigNode node = new ConfigNode { Info = new PayloadReplayer(new byte[] { 192 }), Left = 1, Top = 1, Right = 1, Bottom = 1 };
    /// <summary>
    /// Two-byte form of the module commands. The DrabetixEcmProfileBase commands use a three-byte
    /// form that ends in the same last bytes.
    /// </summary>
    private readonly byte[] firstCommand = new byte[] { 33, 63 };
    private readonly byte[] secondCommand = new byte[] { 33, 62 };
    private readonly byte[] thirdCommand = new byte[] { 33, 65 };
    private readonly byte[] fourthCommand = new byte[] { 33, 112 };
    private readonly StyleSettings style = new StyleSettings { PrimaryBrush = new PayloadReplayer(new byte[] { 192 }) };
    private readonly ProtocolSettings protocolSettings = new ProtocolSettings { Validator = new FrameValidator(new byte[] { 192 }) };

    public override string Description => StringTable.GetString(56457);

    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Ecm;

    public override string ModuleName => StringTable.GetString(56543);

    public override bool IsPrimary => true;

    public override EvbeFen.CalibrationIdType CalIdType => EvbeFen.CalibrationIdType.DrabetixPartNumber;

    public override bool ReadsVin => true;

    public override EvbeFen.VinType VinKind => EvbeFen.VinType.Drabetix;

    public override AddressRange2 GetAddressRange(ReadContext context)
    {
        return new AddressRange2 { IsExtended = false, IsFunctional = false, RequestId = 2016u, ResponseId = 2024u };
    }

    public override string[] SoftwareNumbers => softwareNumbers;

    /// <summary>
    /// Unlike the fields above, this property creates a new PayloadReplayer on every access.
    /// Callers must not rely on getting the same instance back twice.
    /// </summary>
    public override PayloadReplayer MatchBytes => new PayloadReplayer(new byte[] { 129 });

    public override bool HasCommands => true;

    public override ConfigNode Node => node;

    public override byte[] FirstCommand => firstCommand;

    public override byte[] SecondCommand => secondCommand;

    public override byte[] ThirdCommand => thirdCommand;

    public override byte[] FourthCommand => fourthCommand;

    public override bool SupportsRead => true;

    public override ProfileCategory Category => ProfileCategory.Extended;

    public override bool SupportsWrite => true;

    public override ProtocolType Protocol => ProtocolType.Extended;

    public override Type MapType => typeof(ShortMap);

    public override StyleSettings Style => style;

    public override ProtocolSettings ProtocolConfig => protocolSettings;

    public override LogParam[] GetLogParams(string variant)
    {
        return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(50038)).ToLogParams(EcuType, variant);
    }

    /// <summary>
    /// VIN data is handled through the SeedKeyAccess type instead of the default VIN reader.
    /// </summary>
    public override Type VinDataType => typeof(SeedKeyAccess);

    /// <summary>
    /// This is a fixed length shared by both Drabetix ROM sizes.
    /// </summary>
    public override int VinLength => 225;
}

internal class DrabetixProfileSmall : DrabetixProfileBase
{
    public override string Name => StringTable.GetString(49712);

    /// <summary>
    /// 1048576 bytes is 1024 × 1024, which is 1 MiB.
    /// </summary>
    public override int RomSize => 1048576;
}

internal class DrabetixProfileLarge : DrabetixProfileBase
{
    public override string Name => StringTable.GetString(49825);

    /// <summary>
    /// 1572864 bytes is 1.5 × 1048576, which is 1536 KiB. That is half again the size of
    /// DrabetixProfileSmall.
    /// </summary>
    public override int RomSize => 1572864;
}
