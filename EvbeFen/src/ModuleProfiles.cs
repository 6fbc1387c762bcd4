// Profiles the vehicles add under another name than the unregistered class that holds them:
global using SmallImageProfile = DrabetixProfileSmall;
global using LargeImageProfile = DrabetixProfileLarge;
global using AuxBlockSupplement = AuxBlock2005;
global using DrabetixEcmCalibration = DrabetixEcmProfile;
global using EcmDrabetixCalibration = DrabetixEcmProfile;

/// <summary>
/// The single module profiles the vehicles add (AddEntry) and that the code does not hold, with
/// the bases the ECU profiles' families miss (FordSwProfileBase, BmwProfileBase). Each is on the
/// base its existing siblings use and states only what its name states: the module type (Ecm for
/// an ECM), the byte order (LittleEndian..., BigEndian...), the Ford software part number of
/// FordSwProfileBase. No address, command or parameter of a real module is in the code.
/// </summary>
internal abstract class FordSwProfileBase : EcmProfileBase4
{
    public override EvbeFen.CalibrationIdType CalibrationIdKind => EvbeFen.CalibrationIdType.FordSwPartNumber;
}

internal abstract class BmwProfileBase : EcuInfo2
{
}

internal class BigEndianProfileAlt : BmwProfileBase
{
    public override EvbeFen.Endian ByteOrder => EvbeFen.Endian.Big;
}

internal class EcmProfileWithSegment : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
    public virtual string Identifier => null;
}

internal class EcmSegmentProfileWideDual : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
}

internal class EcmToolProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
}

internal class EcmToyotaCalibration : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
}

internal class ObdStandardEcmProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
}

internal class ObdStandardEcmTimedProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
}

internal class LittleEndianEcmProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
    public override EvbeFen.Endian ByteOrder => EvbeFen.Endian.Little;
}

internal class LittleEndianAltEcmProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
    public override EvbeFen.Endian ByteOrder => EvbeFen.Endian.Little;
}

internal class LittleEndianRecord : EcuInfo2
{
    public override EvbeFen.Endian ByteOrder => EvbeFen.Endian.Little;
}

internal class BoschEcmProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Ecm;
    public override EvbeFen.VinType VinKind => EvbeFen.VinType.Bosch;
}

internal class CombinedProfile : EcuInfo2
{
}

internal class EcuImageProfile : EcuInfo2
{
}

internal class GenericObdProfile : EcuInfo2
{
}

internal class HondaProfileOne : EcuInfo2
{
}

internal class HondaProfileTwo : EcuInfo2
{
}

internal class LogParamReadProfile : EcuInfo2
{
}

internal class LogRecordDefinition : EcuInfo2
{
}

internal class VolkswagenProfile : EcuInfo2
{
}

internal class EcuProfile1943 : EcuInfo2
{
}

internal class EcuProfile2000 : EcuInfo2
{
}

internal class EcuProfile2005 : EcuInfo2
{
    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int ComputeOffset(int code)
    {
        switch (code)
        {
            case 138: return -30;
            case 143: return 27;
            case 147: return 29;
            default: return -1;
        }
    }
}

internal class EcuProfile2020 : EcuInfo2
{
    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int ComputeMask(int code)
    {
        switch (code)
        {
            case 171: return -49;
            default: return -1;
        }
    }
}

internal class BufferLimits : EcuInfo2
{
}
