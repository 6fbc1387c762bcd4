/// <summary>
/// Log stream that reuses LogStreamBase behaviour, supplying a header offset of one, fixed transmit
/// and receive identifiers, and a single lookup name.
/// </summary>
internal class ExtendedLogSession : LogStreamBase
{
  protected override int HeaderOffset => 1;
  protected override uint TxIdentifier => 0x7FF;
  protected override uint RxIdentifier => 0x5E8;

  private readonly string[] _lookupNames = new[] {ParameterNames.NameFor21248};

  public override string[] LookupNames
  {
    get { return _lookupNames; }
  }

  public ExtendedLogSession(Session session)
    : base(session)
  {
  }
}
