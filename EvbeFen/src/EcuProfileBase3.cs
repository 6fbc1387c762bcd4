/*
 * Abstract base for the non-engine module profiles (Abs, Aux, Tcm). It turns on download and
 * upload, selects the Extended protocol and the Auxiliary checksum category, and supplies a
 * visible style and SecondaryStringTable. Subclasses override some of these, as AbsEcuProfile2 and
 * TcmProfile2 do.
 */
using EvbeFen;
using EvbeFen.Logging;
using System;
using System.Runtime.CompilerServices;

internal abstract class EcuProfileBase3 : EcuInfo2
{
    public override bool SupportsDownload
    {
        get
        {
            return true;
        }
    }

    public override ProfileCategory ChecksumMethod
    {
        get
        {
            return ProfileCategory.Auxiliary;
        }
    }

    public override bool SupportsUpload
    {
        get
        {
            return true;
        }
    }

    public override ProtocolType ProtocolKind
    {
        get
        {
            return ProtocolType.Extended;
        }
    }

    public override StyleSettings AddressSettings
    {
        get
        {
            return this.addressSettings;
        }
    }

    public override Type ModuleType
    {
        get
        {
            return typeof(SecondaryStringTable);
        }
    }

    /// <summary>
    /// Only IsVisible is set; the object is per-instance and returned by reference.
    /// </summary>
    private readonly StyleSettings addressSettings = new StyleSettings
    {
        IsVisible = true
    };
}
