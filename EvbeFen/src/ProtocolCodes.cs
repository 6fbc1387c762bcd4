/// <summary>
/// The negative reply code table of ProtocolConstants.ResultCodes as ProtocolSession reads it, in
/// RegisterId (the same numbers).
/// </summary>
internal static class ProtocolCodes
{
    public static readonly RegisterId[] ResultCodes = System.Array.ConvertAll(ProtocolConstants.ResultCodes, code => (RegisterId)code);
}
