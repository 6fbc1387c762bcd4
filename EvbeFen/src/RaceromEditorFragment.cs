/*
 * Turns a flat set of values about one vehicle operation into the nested EventMessage graph, whose
 * JSON keys are fixed by JsonProperty attributes. Build picks the event type text from the string
 * table according to IsFailure, copies the application fields into an ApplicationEventInfo, wraps
 * DongleId in a DongleInfo and attaches the VehicleInterfaceInfo. Envelope fields such as Token,
 * Date, ClientId and SequenceNumber are not set by Build and stay null until other code fills
 * them.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Properties can be set in any order before Build; each Build call creates a fresh message from
/// the current values.
/// </summary>
internal class VehicleEventFactory : EventBuilder {
    public bool IsFailure { get; set; }
    public string Vin { get; set; }
    /// <summary>
    /// Nullable versions and license counts let an unknown value stay null instead of being
    /// reported as zero.
    /// </summary>
    public int? RaceromVersion { get; set; }
    public int? PreviousRaceromVersion { get; set; }
    public string RomHash { get; set; }
    public int? LicensesUsed { get; set; }
    public int? LicensesBefore { get; set; }
    public int? LicensesAfter { get; set; }
    public string CalId { get; set; }
    public string PreviousCalId { get; set; }
    public string ClassName { get; set; }
    public string SoftGroup { get; set; }
    public string Message { get; set; }
    public string FileName { get; set; }
    public string EcuName { get; set; }
    public string VehicleName { get; set; }
    public string DongleId { get; set; }
    public VehicleInterfaceInfo VehicleInterface { get; set; }

    public override EventMessage Build() {
        // The failure flag only selects which string-table entry becomes the event type; every
        // other field is copied the same way. A DongleInfo is created even when DongleId is null,
        // and the VehicleInterfaceInfo instance is shared, not copied, so changes to it after
        // Build show in the message.
        return new EventMessage(IsFailure ? StringTable.GetString(14316) : StringTable.GetString(14283)) {
            ApplicationEvent = new ApplicationEventInfo() {
                Vin = this.Vin,
                RaceromVersion = this.RaceromVersion,
                PreviousRaceromVersion = this.PreviousRaceromVersion,
                RomHash = this.RomHash,
                LicensesUsed = this.LicensesUsed,
                LicensesBefore = this.LicensesBefore,
                LicensesAfter = this.LicensesAfter,
                CalId = this.CalId,
                PreviousCalId = this.PreviousCalId,
                ClassName = this.ClassName,
                SoftGroup = this.SoftGroup,
                Message = this.Message,
                FileName = this.FileName,
                EcuName = this.EcuName,
                VehicleName = this.VehicleName,
            },
            Dongle = new DongleInfo() {
                Id = this.DongleId,
            },
            VehicleInterface = VehicleInterface
        };
    }
}

/// <summary>
/// Describes the vehicle interface hardware; every value is kept as the string supplied.
/// </summary>
internal class VehicleInterfaceInfo
{
    /// <summary>
    /// Explicit JSON names keep the serialized keys stable if a C# property is renamed.
    /// </summary>
    [JsonProperty("SerialNumber")]
    public string SerialNumber { get; set; }
    [JsonProperty("Version")]
    public string Version { get; set; }
    [JsonProperty("BootVersion")]
    public string BootVersion { get; set; }
    [JsonProperty("BluetoothVersion")]
    public string BluetoothVersion { get; set; }
    [JsonProperty("Description")]
    public string Description { get; set; }
}

internal class EventMessage
{
    /// <summary>
    /// Only the event type is required at construction; the other properties start null.
    /// </summary>
    public EventMessage(string eventType) {
        this.EventType = eventType;
    }

    [JsonProperty("Token")]
    public string Token { get; set; }
    [JsonProperty("EventType")]
    public string EventType { get; set; }
    [JsonProperty("Source")]
    public string Source { get; set; }
    /// <summary>
    /// Nullable so an unset sequence number stays distinct from 0.
    /// </summary>
    [JsonProperty("SequenceNumber")]
    public int? SequenceNumber { get; set; }
    [JsonProperty("ClientId")]
    public string ClientId { get; set; }
    [JsonProperty("Date")]
    public DateTime? Date { get; set; }
    [JsonProperty("SourceApplication")]
    public string SourceApplication { get; set; }
    [JsonProperty("SourceVersion")]
    public string SourceVersion { get; set; }
    [JsonProperty("ApplicationEvent")]
    public ApplicationEventInfo ApplicationEvent { get; set; }
    [JsonProperty("Dongle")]
    public DongleInfo Dongle { get; set; }
    [JsonProperty("VehicleInterface")]
    public VehicleInterfaceInfo VehicleInterface { get; set; }
}

/// <summary>
/// Application payload whose fields mirror VehicleEventFactory one to one, so a new field must be
/// added here, there and in Build.
/// </summary>
internal class ApplicationEventInfo
{
    [JsonProperty("Vin")]
    public string Vin { get; set; }
    [JsonProperty("RaceromVersion")]
    public int? RaceromVersion { get; set; }
    [JsonProperty("PreviousRaceromVersion")]
    public int? PreviousRaceromVersion { get; set; }
    [JsonProperty("RomHash")]
    public string RomHash { get; set; }
    [JsonProperty("LicensesUsed")]
    public int? LicensesUsed { get; set; }
    [JsonProperty("LicensesBefore")]
    public int? LicensesBefore { get; set; }
    [JsonProperty("LicensesAfter")]
    public int? LicensesAfter { get; set; }
    [JsonProperty("CalId")]
    public string CalId { get; set; }
    [JsonProperty("PreviousCalId")]
    public string PreviousCalId { get; set; }
    [JsonProperty("ClassName")]
    public string ClassName { get; set; }
    [JsonProperty("SoftGroup")]
    public string SoftGroup { get; set; }
    [JsonProperty("Message")]
    public string Message { get; set; }
    [JsonProperty("FileName")]
    public string FileName { get; set; }
    [JsonProperty("EcuName")]
    public string EcuName { get; set; }
    [JsonProperty("VehicleName")]
    public string VehicleName { get; set; }
}

/// <summary>
/// Wraps the dongle identifier in its own object so it is nested under the Dongle key.
/// </summary>
internal class DongleInfo
{
    [JsonProperty("Id")]
    public string Id { get; set; }
}
