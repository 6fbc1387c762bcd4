using EvbeFen.Telemetry;
using EvbeFen.Telemetry.Internal;

/// <summary>
/// Event that provides information on what is happening in the application.
/// </summary>
internal class RawEventBuilder : RawEventSource
{
    /// <summary>
    /// This event is specific to this app.
    /// </summary>
    public bool IsDrareToEvent
    {
        // Defaults to false, so an unset builder produces the second event type.
        get;
        set;
    }

    /// <summary>
    /// Vin number, if known.
    /// </summary>
    public string Vin
    {
        // Copied as is into the event; null is passed through when the VIN is not known.
        get;set;
    }
    /// <summary>
    /// Raceram version of the log.
    /// </summary>
    public int? RaceromVersion
    {
        // Nullable so that an unknown version stays null rather than being sent as zero.
        get;
        set;
    }
    /// <summary>
    /// Previous raceram version of the log.
    /// </summary>
    public int? PreviousRaceromVersion
    {
        get;
        set;
    }
    /// <summary>
    /// Rom hash.
    /// </summary>
    public string RomHash
    {
        get;
        set;
    }
    /// <summary>
    /// Licenses used just now.
    /// Should never be negative.
    /// </summary>
    public int? LicensesUsed
    {
        // No range check is made here or in CreateEvent; a negative value is copied through
        // unchanged.
        get;
        set;
    }
    /// <summary>
    /// Licences registered in ECU BEFORE an license attempt.
    /// Can be negative if never obtained licenses or retrieved.
    /// </summary>
    public int? LicensesBefore
    {
        // Negative values are allowed and copied through, unlike the other licence counts.
        get;
        set;
    }
    /// <summary>
    /// Registered licenses AFTER a license attempt.
    /// Should never be negative.
    /// </summary>
    public int? LicensesAfter
    {
        get;
        set;
    }
    /// <summary>
    /// Calibration ID.
    /// </summary>
    public string CalId
    {
        get;
        set;
    }
    /// <summary>
    /// Calibration ID before the event.
    /// </summary>
    public string PreviousCalId
    {
        get;
        set;
    }
    /// <summary>
    /// Class name for model.
    /// </summary>
    public string ClassName
    {
        get;
        set;
    }
    /// <summary>
    /// Softgroup.
    /// </summary>
    public string SoftGroup
    {
        get;
        set;
    }
    /// <summary>
    /// General purpose message.
    /// </summary>
    public string Message
    {
        get;
        set;
    }
    /// <summary>
    /// Filename to be used.
    /// </summary>
    public string Filename
    {
        get;
        set;
    }
    /// <summary>
    /// ECU Name, e.g. ZP210S.
    /// </summary>
    public string EcuName
    {
        get;
        set;
    }
    /// <summary>
    /// Vehicle Name, e.g. Porsche 911 (G-Series) 
    /// </summary>
    public string VehicleName
    {
        get;
        set;
    }
    /// <summary>
    /// Information on the vehicle interface.
    /// </summary>
    public EvbeFen.Telemetry.VehicleInterfaceInfo VehicleInterface
    {
        // The same instance is assigned to the event, not a copy, so later changes to it show up
        // in the built event.
        get; set;
    }

    /// <summary>
    /// Create a raw event based on this application-specific event.
    /// </summary>
    /// <returns></returns>
    public override RawEvent CreateEvent()
    {
        // IsDrareToEvent only picks between two event type strings from the resource table; every
        // other field is copied the same way in both cases.
        var eventType = IsDrareToEvent ? ResourceText.GetString(5699) : ResourceText.GetString(5707);
        // Each call builds a new RawEvent and RawAppEvent, so the result can be changed without
        // touching this builder.
        return new RawEvent(eventType)
        {
            ApplicationEvent = new RawAppEvent
            {
                Vin = Vin,
                RaceromVersion = RaceromVersion,
                PreviousRaceromVersion = PreviousRaceromVersion,
                RomHash = RomHash,
                LicensesUsed = LicensesUsed,
                LicensesBefore = LicensesBefore,
                LicensesAfter = LicensesAfter,
                CalId = CalId,
                PreviousCalId = PreviousCalId,
                ClassName = ClassName,
                SoftGroup = SoftGroup,
                Message = Message,
                Filename = Filename, 
                EcuName = EcuName,
                VehicleName = VehicleName
            },
            VehicleInterface = VehicleInterface
        };
    }
}
