/// <summary>
/// Reads logged parameter values from an ECU in one of two modes, chosen once in
/// AttachToConnection. If a probe request with service 0x2C is accepted, all parameters are packed
/// into dynamically defined identifiers and read with a single request per cycle. Otherwise each
/// parameter gets its own 0x22 read by 16-bit address. BuildRequests and ParseResponses branch on
/// the same flag. valueOffsets, filled either while defining identifiers or while building direct
/// requests, tells DecodeValues where each value starts in the response data.
/// </summary>
internal class ParameterProtocol : LogReaderBase {
	private const byte FirstIdentifier = 224;
	private const byte LastIdentifier = 239;
	/// <summary>
	/// Each 0x2C request carries at most this many entries, counting the entry that chains in the
	/// previous identifier.
	/// </summary>
	private const int MaxEntriesPerRequest = 10;
	/// <summary>
	/// Upper bound for the running value position, so the last value must end at or below byte 63.
	/// </summary>
	private const int MaxResponseLength = 63;

	private byte requestService;
	private EvbeFen.Endian byteOrder;
	private bool useDynamicIdentifier;

	// Identifier most recently defined with service 0x2C
	private byte definedIdentifier;

	/// <summary>
	/// Start index of each parameter's value in the response data, indexed like LogParams.
	/// </summary>
	private int[] valueOffsets;

	private readonly string[] allowedReadMethods = new string[]
	{
		ErrorMessages.Message4610,
		ErrorMessages.Message4611
	};

	public override string[] AllowedReadMethods {
		get {
			return allowedReadMethods;
		}
	}

	public ParameterProtocol(Message connection) : base(connection) {
	}

	public override void AttachToConnection() {
		ProtocolSettings settings;

		base.AttachToConnection();

		settings = Connection.Header.Settings;
		requestService = settings.Filler;
		byteOrder = settings.ResponseByteOrder;

		// The mode is decided once here; when the probe fails, BuildDirectRequests fills
		// valueOffsets later instead.
		if (SupportsDynamicDefinition()) {
			DefineIdentifiers();
			useDynamicIdentifier = true;
		}
	}

	public override Request[] BuildRequests() {
		return useDynamicIdentifier ?
			BuildDynamicRequest() :
			BuildDirectRequests();
	}

	// Read all values through the dynamically defined identifier
	private Request[] BuildDynamicRequest() {
		// Only the last defined identifier is requested, because each new identifier includes the
		// one before it, so one response holds every value.
		Request[] requests = new Request[1];
		requests[0] = new Request(
			requestService,
			new byte[]
			{
				definedIdentifier
			}
		);

		return requests;
	}

	// Read each value with its own 0x22 request
	private Request[] BuildDirectRequests() {
		valueOffsets = new int[LogParams.Count];

		Request[] requests = new Request[LogParams.Count];

		for (int index = 0; index < LogParams.Count; index++) {
			EvbeFen.Logging.LogParam param = LogParams[index];

			if (param.ReadMethod == ErrorMessages.Message4610) {
				requests[index] =
					new Request(
						(byte)0x22,
						EndianBitConverter.GetBytes16(
							(ushort)param.ReadAddress,
							EvbeFen.Endian.Big
						)
					);

				// Each direct response carries its value from byte 2 on.
				valueOffsets[index] = 2;
			} else {
				// Only parameters with read method Message4610 can be read directly, and any other
				// aborts building the whole request set.
				throw new System.Exception(StringTable.GetString(64028));
			}
		}

		return requests;
	}

	public override void ParseResponses(Response[] responses, int offset, int count) {
		if (useDynamicIdentifier) {
			ParseDynamicResponses(responses, offset, count);
		} else {
			ParseDirectResponses(responses, offset, count);
		}
	}

	// Every response holds the values of all parameters
	private void ParseDynamicResponses(Response[] responses, int offset, int count) {
		for (int responseIndex = 0; responseIndex < count; responseIndex++) {
			Response response = responses[offset + responseIndex];

			for (int paramIndex = 0; paramIndex < LogParams.Count; paramIndex++) {
				DecodeValues(paramIndex, response.Data, valueOffsets[paramIndex], byteOrder);
			}
		}
	}

	// Each response holds the value of one parameter
	private void ParseDirectResponses(Response[] responses, int offset, int count) {
		for (int responseIndex = 0; responseIndex < count; responseIndex++) {
			Response response = responses[offset + responseIndex];

			// Response i is decoded as parameter i, so responses must arrive in the same order and
			// count as the requests from BuildDirectRequests.
			DecodeValues(responseIndex, response.Data, valueOffsets[responseIndex], byteOrder);
		}
	}

	// Check whether the ECU accepts a 0x2C request
	private bool SupportsDynamicDefinition() {
		Response response;
		Request request = new Request(
			0x2c,
			new byte[2]
			{
				FirstIdentifier,
				0x04
			}
		);

		// Any result other than Fault5 is taken as support, and the response content is not
		// examined.
		return Connection.Stream.SendAndReceive(
			request,
			out response
		) != FaultCode.Fault5;
	}

	private void DefineIdentifiers() {
		valueOffsets = new int[LogParams.Count];
		definedIdentifier = 0;
		// Values start at offset 1, and the position runs on across both calls, so parameters read
		// with Message4611 are laid out after all Message4610 ones.
		int position = 1;

		DefineIdentifier(ErrorMessages.Message4610, ref position);
		DefineIdentifier(ErrorMessages.Message4611, ref position);
	}

	// Define identifiers (service 0x2C) for all parameters read with the given method
	private void DefineIdentifier(string readMethod, ref int position) {
		int entryCount = 0;
		System.Collections.Generic.List<byte> payload = new System.Collections.Generic.List<byte>();

		for (int index = 0; index < LogParams.Count; index++) {
			EvbeFen.Logging.LogParam param = LogParams[index];

			if (param.ReadMethod != readMethod) {
				continue;
			}

			// Each request starts with a new identifier
			if (entryCount == 0) {
				// A fresh identifier is taken for each batch of up to MaxEntriesPerRequest
				// entries.
				byte identifier = FindFreeIdentifier();
				if (identifier == 0) {
					throw new System.Exception(StringTable.GetString(64083));	// No free identifiers
				}

				byte previousIdentifier = definedIdentifier;
				Connection.Bytes.Add(identifier);	// Track which identifiers are in use
				definedIdentifier = identifier;

				payload.Add(identifier);

				// Include the previously defined identifier in the new one
				if (previousIdentifier != 0) {
					// This chaining entry counts toward the entry limit but adds no position, so a
					// continuation request holds at most nine parameters.
					entryCount++;
					payload.Add(0x01);
					payload.Add((byte)entryCount);
					payload.Add(0x02);
					payload.Add(previousIdentifier);
					payload.Add(0x01);
				}
			}

			entryCount++;

			if (param.ReadMethod == ErrorMessages.Message4610) {
				ushort address = (ushort)(param.ReadAddress & 0xFFFF);

				payload.Add((byte)0x02);
				payload.Add((byte)entryCount);
				payload.Add((byte)param.DataSize);
				payload.AddRange(
					EndianBitConverter.GetBytes16(
						address,
						EvbeFen.Endian.Big
					)
				);
				payload.Add((byte)0x01);
			} else if (param.ReadMethod == ErrorMessages.Message4611) {
				uint longAddress = param.ReadAddress;

				payload.Add((byte)0x03);
				payload.Add((byte)entryCount);
				payload.Add((byte)param.DataSize);
				payload.AddRange(
					EndianBitConverter.GetBytes32(
						longAddress,
						EvbeFen.Endian.Big
					)
				);
			}

			// Example: two parameters of sizes 2 and 1 get offsets 1 and 3, leaving position at 4.
			valueOffsets[index] = position;

			position += param.DataSize;

			// The check runs after each addition, so a value ending past byte 63 aborts
			// definition, possibly after earlier batches were already sent.
			if (position > MaxResponseLength) {
				throw new System.Exception(StringTable.GetString(64119));
			}

			if (entryCount == MaxEntriesPerRequest) {
				Request request = new Request(
					0x2c,
					payload.ToArray()
				);

				Connection.Stream.Send(request);

				payload.Clear();
				entryCount = 0;
			}
		}

		// Sends the remaining partial batch; with no matching parameters nothing is sent and
		// definedIdentifier stays unchanged.
		if (entryCount > 0) {
			Request lastRequest = new Request(
				0x2c,
				payload.ToArray()
			);

			Connection.Stream.Send(lastRequest);
		}
	}

	// Find an identifier (0xE0-0xEF) not yet in use
	private byte FindFreeIdentifier() {
		byte identifier;

		// Search the E0 - EF range for a free identifier
		for (identifier = FirstIdentifier; identifier <= LastIdentifier; identifier++) {
			if (!Connection.Bytes.Contains(identifier)) {
				break;
			}
		}

		// If every identifier from 0xE0 to 0xEF is taken, the loop ends at 240 and 0 is returned,
		// which DefineIdentifier treats as none free.
		return identifier == LastIdentifier + 1 ? (byte)0 : identifier;
	}
}
