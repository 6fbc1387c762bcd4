/*
 * Defines vehicle providers, each holding an ordered list of EcuInfo2 entries plus display,
 * summary and lookup strings fetched from StringTable by number. Each subclass fills its list in
 * its constructor through AddEntry. Callers read the list back through Entries or its aliases, or
 * pick one entry by ECU type. Create hands a name to TypeFactory to get an instance, and GetNames
 * lists the names it knows.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Abstract base class for ECU providers.
/// </summary>
internal abstract class EcuProvider
{
    public abstract string DisplayName { get; }
    public abstract string Summary { get; }
    public abstract string LookupKey { get; }

    private readonly List<EcuInfo2> entries = new List<EcuInfo2>();
    /// <summary>
    /// ToArray copies the list on every read, so callers cannot change a provider's entries, and
    /// each access allocates a new array.
    /// </summary>
    public EcuInfo2[] Entries => entries.ToArray();
    // The names the flash screens read the entries by.
    public EcuInfo2[] Ecus => Entries;
    public EcuInfo2[] EcuInfos => Entries;
    // The names the screens read the vehicle's name and ECM by.
    public string Name => DisplayName;
    public EcuInfo2? EcuInfo => EcmEntry;
    /// <summary>
    /// Whether the vehicle's product page is replaced by a choice among its variants; no vehicle in
    /// the code says it is.
    /// </summary>
    public virtual bool RequiresSelection => false;
    /// <summary>
    /// Both lookups scan the list on every call rather than caching a result; each gives null when
    /// no entry has that type.
    /// </summary>
    public EcuInfo2? EcmEntry => FindByEcuType(EvbeFen.EcuType.Ecm);
    public EcuInfo2? TcmEntry => FindByEcuType(EvbeFen.EcuType.Tcm);
    public virtual Type? ItemType => null;
    public virtual SessionTask? Options => null;
    /// <summary>
    /// Defaults to false; among the providers here, only EcuBinaryProvider and EcuRomProvider
    /// override it to true.
    /// </summary>
    public virtual bool IsSupported => false;

    protected EcuProvider() { }

    // Gets the entry that matches a specified ECU type.
    public EcuInfo2? FindByEcuType(EvbeFen.EcuType type)
    {
        // The scan runs in insertion order, so when two entries share a type the one added first
        // is returned.
        foreach (var entry in entries)
            if (entry.TargetEcuType == type) return entry;
        return null;
    }
    /// <summary>
    /// Protected so that only subclasses add entries, which they do from their constructors;
    /// nothing here removes one.
    /// </summary>
    protected void AddEntry(EcuInfo2 entry) => entries.Add(entry);

    // Instantiates a provider by name.
    public static EcuProvider Create(string? dbName)
    {
        // A null name fails here with ArgumentNullException, whose parameter name comes from
        // StringTable, before TypeFactory is consulted.
        if (dbName == null)
            throw new ArgumentNullException(StringTable.GetString(17800));
        return TypeFactory.Create(dbName);
    }

    // Returns the names of all known providers.
    public static string[] GetNames() => TypeFactory.GetRegisteredNames();
}

/// <summary>
/// Each provider below fixes its strings by StringTable number and adds its entries at
/// construction; this one is supported and holds a single ObdStandardEcmProfile.
/// </summary>
internal class EcuBinaryProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(17846);
    public override string Summary => StringTable.GetString(17825);
    public override string LookupKey => StringTable.GetString(17905);
    public override bool IsSupported => true;

    public EcuBinaryProvider()
    {
        AddEntry(new ObdStandardEcmProfile());
    }
}

internal class EcuRomProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(17432);
    public override string Summary => StringTable.GetString(17619);
    public override string LookupKey => StringTable.GetString(19216);
    public override bool IsSupported => true;

    public EcuRomProvider()
    {
        AddEntry(new ObdStandardEcmTimedProfile());
    }
}

/// <summary>
/// Not supported, since it keeps the base IsSupported of false, and holds one HondaProfileOne
/// entry.
/// </summary>
internal class EcuFlashProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(19279);
    public override string Summary => StringTable.GetString(19350);
    public override string LookupKey => StringTable.GetString(19421);

    public EcuFlashProvider()
    {
        AddEntry(new HondaProfileOne());
    }
}

internal class EcuLogProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(19409);
    public override string Summary => StringTable.GetString(19393);
    public override string LookupKey => StringTable.GetString(19434);

    public EcuLogProvider()
    {
        AddEntry(new HondaProfileTwo());
    }
}

internal class EcuToolProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(19087);
    public override string Summary => StringTable.GetString(19178);
    public override string LookupKey => StringTable.GetString(18714);

    public EcuToolProvider()
    {
        // Six entries in this order; FindByEcuType returns the earliest match, so reordering them
        // can change which entry EcmEntry or TcmEntry yields.
        AddEntry(new EcmToolProfile());
        AddEntry(new AbsEcuProfile());
        AddEntry(new AuxProfileB());
        AddEntry(new AuxProfileE());
        AddEntry(new AuxProfileG());
        AddEntry(new AuxProfileF());
    }
}

internal class EcuCalibrationProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(18788);
    public override string Summary => StringTable.GetString(18876);
    public override string LookupKey => StringTable.GetString(18859);

    public EcuCalibrationProvider()
    {
        AddEntry(new EcmSecureLogProfile());
    }
}

internal class EcuDiagnosticsProvider : EcuProvider
{
    public override string DisplayName => StringTable.GetString(18492);
    public override string Summary => StringTable.GetString(18520);
    public override string LookupKey => StringTable.GetString(18503);

    public EcuDiagnosticsProvider()
    {
        AddEntry(new EcmLogProfileB());
    }
}
