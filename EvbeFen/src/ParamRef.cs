/*
 * A JSON-stored reference to a log parameter by ECU type, name and display unit. Matches requires
 * all three to be equal using ordinal string comparison, and ToString adds the unit between
 * delimiters from the string table only when the unit is not blank.
 */
#nullable disable
using EvbeFen;
using EvbeFen.Logging;

using Newtonsoft.Json;

class ParamRef
{
    [JsonProperty("Name")]
    public string Name { get; set; } = "";

    [JsonProperty("Unit")]
    public string Unit { get; set; } = "";

    [JsonProperty("EcuType")]
    public EcuType EcuType { get; set; }

    public bool Matches(LogParam param)
    {
        if (param.EcuType != EcuType)
            return false;
        if (param.Name != Name)
            return false;
        if (param.DisplayUnitString != Unit)
            return false;
        return true;
    }

    public override string ToString()
    {
        if (string.IsNullOrWhiteSpace(Unit))
            return Name;

        return Name + StringTable.GetString(63818) + Unit + StringTable.GetString(63953);
    }
}
