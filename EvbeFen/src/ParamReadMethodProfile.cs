/// <summary>
/// This profile over EcmExtendedBase loads logging parameters from one file, then rewrites one
/// read-method name before returning them.
/// </summary>
internal class ParamReadMethodProfile : EcmExtendedBase {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47986);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47967);
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		global::EvbeFen.Logging.LogParam[] logParams = global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47930)).ToLogParams (EcuType, variant);
		// Each entry whose ReadMethod equals NameFor16900 is assigned NameFor257, and other
		// entries are left alone. The same array is returned, and an empty one comes back
		// unchanged.
		for (int i = 0; i < logParams.Length; i++) {
			global::EvbeFen.Logging.LogParam logParam = logParams[i];
			if (logParam.ReadMethod == ParameterNames.NameFor16900) {
				logParam.ReadMethod = ParameterNames.NameFor257;
			}
		}
		return logParams;
	}

	public override string[] AdditionalNames {
		get {
			return additionalNames;
		}
	}

	private readonly string[] additionalNames = new string [1] {
		ResourceText.GetString(47906)
	};
}
