/// <summary>
/// Reader that uses the legacy layout and exposes one lookup name; the session goes straight to the
/// base class.
/// </summary>
sealed  class PassiveLinkSource:ParameterReader{protected override bool UseLegacyLayout=>true;public override string[] LookupNames=>names;readonly string[] names=new[]{ParameterNames.NameFor8706};public PassiveLinkSource(Session session):base(session){}}
