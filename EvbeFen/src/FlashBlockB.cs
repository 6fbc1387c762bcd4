/// <summary>
/// Specializes the base flash session only by supplying its image name, looked up from the string
/// table on each read.
/// </summary>
internal class FlashBlockB : FlashSessionBase
{
    public FlashBlockB(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected override string ImageName
    {
        get
        {
            return StringTable.GetString(8988);
        }
    }
}
