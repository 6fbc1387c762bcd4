internal class GenericProfile : EcmProfileWithSegment
{
	public override string Label => StringTable.GetString(55437);

	public override string Identifier => StringTable.GetString(57135);
}
