/// <summary>
/// This concrete profile over BmwCalPartNumberBase adds its own resource-table names. It builds
/// logging parameters from one definition file, converted with the inherited EcuType and the
/// caller's variant.
/// </summary>
internal class BmwCalPartNumberProfileA : BmwCalPartNumberBase {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47222);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47195);
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47191)).ToLogParams (EcuType, variant);
	}
}
