/*
 * Describes an engine controller profile that needs a seed key but neither flashes nor reads data,
 * using SSM calibration IDs and 4800 baud (0x12C0). Alias and additional names come from resource
 * strings fetched once when the instance is built; LoadLogParams reads its XML parameter file on
 * each call.
 */
using System;
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;

internal class SsmEcuProfile : EcuDefinition
{
    public override string DisplayName => ResourceText.GetString(45400);
    public override string ShortName => ResourceText.GetString(45385);

    public override EcuType EcuType => EcuType.Ecm;

    public override string FamilyName => ResourceText.GetString(45369);

    public override bool RequiresSeedKey => true;

    public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.SSM;

    /// <summary>
    /// Filled at construction, so this resource text is looked up once per instance, unlike the
    /// name properties, which call GetString on each read.
    /// </summary>
    private readonly string[] aliasNames = { ResourceText.GetString(45324) };
    public override string[] AliasNames => aliasNames;

    public override int BaudRate => 0x12C0;

    private readonly AccessOptions connectionSettings =
        new AccessOptions
        {
            Kind = TransferMode.Write,
            IsFinal = true,
            Version = 0x10,
            Flags = 0xF0
        };

    public override AccessOptions ConnectionSettings => connectionSettings;

    public override bool SupportsFlash => false;

    public override bool SupportsDataRead => false;

    public override string DefaultLabel => ResourceText.GetString(45374);

    public override LogParam[] LoadLogParams(string selector)
    {
        var xmlFile = XmlLogParamsFile.Load(ResourceText.GetString(45337));
        return xmlFile.ToLogParams(EcuType, selector);
    }

    private readonly string[] additionalNames = { ResourceText.GetString(46847) };
    public override string[] AdditionalNames => additionalNames;
}
