/// <summary>
/// ECM profile whose logging parameters come from two definition files merged into one set. Shared
/// settings live in MergedFileEcmProfileBase.
/// </summary>
internal class ObdEcmProfileA : MergedFileEcmProfileBase {
	public override string DisplayName {
		get {
			return ResourceText.GetString(46367);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(46337);
		}
	}

	/// <summary>
	/// Both files are loaded before merging, so a failed load of either stops the whole call. The
	/// merged result is then filtered by EcuType and the caller's variant.
	/// </summary>
	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		global::EvbeFen.XmlFiles.XmlLogParamsFile first = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47860));
		global::EvbeFen.XmlFiles.XmlLogParamsFile second = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47832));
		// Files are passed to Merge in this order. Swapping them may change which definition wins
		// when both define the same entry.
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Merge (new global::EvbeFen.XmlFiles.XmlLogParamsFile[] { first, second }).ToLogParams (EcuType, variant);
	}

	public override int RetryCount {
		get {
			return 1572864;
		}
	}

	public ObdEcmProfileA ()
	{
	}
}
