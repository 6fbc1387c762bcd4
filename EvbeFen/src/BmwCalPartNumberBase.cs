/// <summary>
/// Supplies the settings shared by profiles keyed by a BMW calibration part number: fixed flags and
/// enums come straight from getters, and the memory layouts, command bytes and segment map are
/// readonly fields built once per instance. The subclasses shown add only display text and a
/// logging-parameter source, so any value changed here changes each of them. The object-valued
/// getters return the field itself, so every caller of one instance shares the same array or
/// options object and should treat it as read-only.
/// </summary>
internal abstract class BmwCalPartNumberBase : EcuDefinition {
	public override global::EvbeFen.EcuType EcuType {
		get {
			return global::EvbeFen.EcuType.Ecm;
		}
	}

	public override string FamilyName {
		get {
			return ResourceText.GetString(47317);
		}
	}

	public override bool RequiresSeedKey {
		get {
			return true;
		}
	}

	public override global::EvbeFen.CalibrationIdType CalibrationIdFormat {
		get {
			return global::EvbeFen.CalibrationIdType.BmwCalPartNumber;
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

	public override bool RequiresVinMatch {
		get {
			return true;
		}
	}

	public override byte[] ProbeCommand {
		get {
			return probeCommand;
		}
	}

	public override byte[] ReadCommand {
		get {
			return readCommand;
		}
	}

	public override byte[] WriteCommand {
		get {
			return writeCommand;
		}
	}

	public override byte[] ResetCommand {
		get {
			return resetCommand;
		}
	}

	public override global::EvbeFen.Endian ByteOrder {
		get {
			return global::EvbeFen.Endian.Little;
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

	public override FrameConfig SegmentMap {
		get {
			return segmentMap;
		}
	}

	public override TransferOptions FallbackMemoryLayout {
		get {
			return fallbackMemoryLayout;
		}
	}

	public override string DefaultLabel {
		get {
			return ResourceText.GetString(47306);
		}
	}

	/// <summary>
	/// The fallback layout below differs from this one only in Priority, which is 18 here and 223
	/// there.
	/// </summary>
	private readonly TransferOptions memoryLayout = new global::TransferOptions () {
		IsEnabled = false,
		IsAuthenticated = true,
		Timeout = 1777u,
		MaxSize = 1554u,
		Priority = 18,
		Retries = 241
	};

	/// <summary>
	/// All four commands start with 34, 184 and differ only in the last byte: 63, 62, 65 and 112
	/// for probe, read, write and reset. These are the same final bytes the other profiles use.
	/// </summary>
	private readonly byte[] probeCommand = new byte [3] {
		34,
		184,
		63
	};

	private readonly byte[] readCommand = new byte [3] {
		34,
		184,
		62
	};

	private readonly byte[] writeCommand = new byte [3] {
		34,
		184,
		65
	};

	private readonly byte[] resetCommand = new byte [3] {
		34,
		184,
		112
	};

	/// <summary>
	/// Only PaddingByte and Mode are set, and every other FrameConfig member keeps its default.
	/// </summary>
	private readonly FrameConfig segmentMap = new global::FrameConfig () {
		PaddingByte = 8,
		Mode = 1
	};

	private readonly TransferOptions fallbackMemoryLayout = new global::TransferOptions () {
		IsEnabled = false,
		IsAuthenticated = true,
		Timeout = 1777u,
		MaxSize = 1554u,
		Priority = 223,
		Retries = 241
	};
}
