namespace EvbeFen
{
    /// <summary>
    /// Kind of control unit. Ecm is zero and therefore the default: ECU type extras default to 0
    /// and the log-block probe runs only for type 0. The value is passed as an int in intents.
    /// </summary>
    public enum EcuType : int
    {
        Ecm = 0,
        Tcm = 1,
        Abs = 2,
        Aux = 3,
        Tpms = 4,
        Ecu = 5,
    }
}
