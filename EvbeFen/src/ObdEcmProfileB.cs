/// <summary>
/// This merged-file ECM profile adds its names, a RetryCount of 2097152 and logging parameters. It
/// builds them by loading two definition files, merging them in the listed order and converting the
/// result for EcuType and the variant.
/// </summary>
internal class ObdEcmProfileB : MergedFileEcmProfileBase {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47808);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47794);
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		global::EvbeFen.XmlFiles.XmlLogParamsFile first = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47769));
		global::EvbeFen.XmlFiles.XmlLogParamsFile second = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47757));
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Merge (new global::EvbeFen.XmlFiles.XmlLogParamsFile[] { first, second }).ToLogParams (EcuType, variant);
	}

	public override int RetryCount {
		get {
			return 2097152;
		}
	}

	public ObdEcmProfileB ()
	{
	}
}
