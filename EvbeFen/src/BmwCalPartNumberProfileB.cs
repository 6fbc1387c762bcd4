/// <summary>
/// This second concrete profile over BmwCalPartNumberBase differs from the first only in its
/// resource ids for names and for the definition file it loads logging parameters from.
/// </summary>
internal class BmwCalPartNumberProfileB : BmwCalPartNumberBase {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47167);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47136);
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47132)).ToLogParams (EcuType, variant);
	}
}
