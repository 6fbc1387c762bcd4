/// <summary>
/// Log stream with transmit identifier 0x7FE and receive identifier 0x6A0, exposing one lookup
/// name; the session goes straight to the base.
/// </summary>
sealed  class SecondaryCanSource:LogStreamBase{public override string[] LookupNames=>names;protected override uint TxIdentifier=>0x7fe;protected override uint RxIdentifier=>0x6a0;readonly string[] names=new[]{ParameterNames.NameFor29440};public SecondaryCanSource(Session session):base(session){}}
