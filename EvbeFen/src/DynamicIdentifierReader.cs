/// <summary>
/// A BulkItemReader that answers to a single lookup name and enables bulk reading; every other
/// behaviour, including how requests are built, comes from the base class.
/// </summary>
internal class DynamicIdentifierReader : BulkItemReader {
    #region properties
    public override string[] LookupNames {
        get { return lookupNames; }
    }
    private readonly string[] lookupNames = new string[] { ParameterNames.NameFor12801 };

    protected override bool UseBulkRead {
        get { return useBulkRead; }
    }
    private readonly bool useBulkRead = true;
    #endregion

    public DynamicIdentifierReader(Session don)
        : base(don) {
    }
}
