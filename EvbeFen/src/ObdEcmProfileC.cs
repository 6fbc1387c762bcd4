/// <summary>
/// Third merged-file ECM profile. Shared settings come from MergedFileEcmProfileBase.
/// </summary>
internal class ObdEcmProfileC : MergedFileEcmProfileBase {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47108);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47606);
		}
	}

	/// <summary>
	/// Both definition files are loaded on every call and passed to Merge first and then second.
	/// The merged set is converted with the inherited EcuType, which MergedFileEcmProfileBase fixes
	/// as Ecm.
	/// </summary>
	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		global::EvbeFen.XmlFiles.XmlLogParamsFile first = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47581));
		global::EvbeFen.XmlFiles.XmlLogParamsFile second = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47553));
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Merge (new global::EvbeFen.XmlFiles.XmlLogParamsFile[] { first, second }).ToLogParams (EcuType, variant);
	}

	/// <summary>
	/// This constant differs per profile: 2621440 here, against 1572864 and 2097152 in the sibling
	/// merged-file profiles.
	/// </summary>
	public override int RetryCount {
		get {
			return 2621440;
		}
	}
}
