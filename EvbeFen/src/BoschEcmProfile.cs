/// <summary>
/// Describes an ECM profile with OBD-standard calibration ids and a Bosch VIN format that flashes,
/// reads data and needs a seed key, using a key transform built from two bytes. Unlike its
/// siblings, it overrides no command bytes, byte order or VIN match, so those come from
/// EcuDefinition unchanged.
/// </summary>
internal class BoschEcmProfile : EcuDefinition {
	public override string DisplayName {
		get {
			return ResourceText.GetString(47885);
		}
	}

	public override string ShortName {
		get {
			return ResourceText.GetString(47355);
		}
	}

	public override global::EvbeFen.EcuType EcuType {
		get {
			return global::EvbeFen.EcuType.Ecm;
		}
	}

	public override string FamilyName {
		get {
			return ResourceText.GetString(47336);
		}
	}

	public override bool RequiresSeedKey {
		get {
			return true;
		}
	}

	public override global::EvbeFen.CalibrationIdType CalibrationIdFormat {
		get {
			return global::EvbeFen.CalibrationIdType.ObdStandard;
		}
	}

	public override bool HasCalibrationId {
		get {
			return true;
		}
	}

	public override global::EvbeFen.VinType VinFormat {
		get {
			return global::EvbeFen.VinType.Bosch;
		}
	}

	public override TransferOptions MemoryLayout {
		get {
			return memoryLayout;
		}
	}

	public override bool SupportsFlash {
		get {
			return true;
		}
	}

	public override Stage ChecksumScheme {
		get {
			return Stage.Stage7;
		}
	}

	public override bool SupportsDataRead {
		get {
			return true;
		}
	}

	public override RequestKind AccessMode {
		get {
			return RequestKind.Control;
		}
	}

	public override TransformOptions KeyProvider {
		get {
			return keyProvider;
		}
	}

	public override global::EvbeFen.Logging.LogParam[] LoadLogParams (string variant)
	{
		return global::EvbeFen.XmlFiles.XmlLogParamsFile.Load (ResourceText.GetString(47329)).ToLogParams (EcuType, variant);
	}

	/// <summary>
	/// Only four TransferOptions members are set, so Priority and Retries keep their defaults,
	/// unlike in the BMW layouts.
	/// </summary>
	private readonly TransferOptions memoryLayout = new global::TransferOptions () {
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 2016u,
		MaxSize = 2024u
	};

	/// <summary>
	/// KeyProvider returns this same object on each call. Enabled is not set here, whereas the
	/// merged-file base sets it to true.
	/// </summary>
	private readonly TransformOptions keyProvider = new TransformOptions () {
		Transform = new ByteTransform (new byte [2] {
			1,
			3
		})
	};
}
