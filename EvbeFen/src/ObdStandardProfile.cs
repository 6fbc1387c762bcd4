/// <summary>
/// This profile over BaseEcuProfile reports a calibration id and an OBD-standard VIN, and loads
/// logging parameters from one definition file using the inherited EcuType. It adds one extra name,
/// which is looked up once per instance at construction.
/// </summary>
internal class ObdStandardProfile : BaseEcuProfile {
	public override string DisplayName {
		get {
			return ResourceText.GetString(48081);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(48056);
		}
	}

	public override bool HasCalibrationId {
		get {
			return true;
		}
	}

	public override global::EvbeFen.VinType VinFormat {
		get {
			return global::EvbeFen.VinType.ObdStandard;
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(48037)).ToLogParams (EcuType, variant);
	}

	public override int RetryCount {
		get {
			return 1048576;
		}
	}

	public override string[] AdditionalNames {
		get {
			return additionalNames;
		}
	}

	private readonly string[] additionalNames = new string [1] {
		ResourceText.GetString(48013)
	};
}
