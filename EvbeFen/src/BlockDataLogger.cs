/*
 * Reads logged parameters by identifier. On attach it decides how many identifiers one request may
 * carry and reads each distinct identifier once to learn its data length. BuildRequests then packs
 * the distinct identifiers into 0x22 requests. For every parameter it records which request
 * carries the value and the byte offset of the value in that response. ParseResponses needs the
 * responses in the same order, because it matches response r to request index r.
 */
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

class BlockDataLogger: LogReaderBase
{
	/// <summary>
	/// Per-request identifier limits chosen by GetMaxLogParams.
	/// </summary>
	const int ServiceOverhead = 8;
	const int MaxCommandPayload = 32;

	/// <summary>
	/// Data length of each distinct identifier, keyed by the low 16 bits of ReadAddress. It is
	/// filled in AttachToConnection, so it must run before BuildRequests, whose indexer throws
	/// KeyNotFoundException for any identifier that is not cached.
	/// </summary>
	IReadOnlyDictionary<ushort, int> _addressSizeCache;

	int _numIdsPerCommand;

	/// <summary>
	/// Parallel to LogParams: the request index of each parameter and the offset of its value in
	/// that response. Both are rebuilt on each BuildRequests call.
	/// </summary>
	int[] _paramCommandIndex;
	int[] _paramDataOffset;

	public override string[] AllowedReadMethods {
		get {
			return _commands;
		}
	}

	readonly string[] _commands = {
		ErrorMessages.Message37376,
		ErrorMessages.Message37408
	};

	public BlockDataLogger(Message message) : base(message) { }

	public override void AttachToConnection()
	{
		base.AttachToConnection ();

		_numIdsPerCommand = GetMaxLogParams ();
		_addressSizeCache = GenerateSizeCache ();
	}

	public override Request[] BuildRequests ()
	{
		_paramCommandIndex = new int[LogParams.Count];
		_paramDataOffset = new int[LogParams.Count];

		var commandQueue = new List<Request>();
		var currentList = new List<ushort>();
		var slots = new Dictionary<ushort, ParamSlot>();

		int commandIndex = 0;
		// Offset of the next identifier's block. It starts at 2, and each identifier adds 2 plus
		// its cached length, so lengths 4 and 6 put the blocks at 2 and 8.
		int commandSize = 2;

		for (int i = 0; i < LogParams.Count; i++) {
			var p = LogParams [i];
			var address = (ushort)(p.ReadAddress & 0xFFFFL);
			// Bits 16 to 23 of ReadAddress, minus 3, give the value's position inside its
			// identifier's block. A field of 5 puts the value at the slot offset plus 2.
			var size = (byte)((p.ReadAddress & 0xFF0000L) >> 16);
			size -= 3;

			ParamSlot slot;
			// Parameters that share an identifier reuse its slot, so the identifier is requested
			// only once.
			if (slots.TryGetValue (address, out slot)) {
				_paramCommandIndex [i] = slot.Index;
				_paramDataOffset [i] = slot.Offset + size;
			} else {
				slot = new ParamSlot ();
				slot.Index = commandIndex;
				slot.Offset = commandSize;
				slots.Add (address, slot);

				_paramCommandIndex [i] = slot.Index;
				_paramDataOffset [i] = slot.Offset + size;

				currentList.Add (address);
				commandSize += 2 + _addressSizeCache [address];

				// A full request is emitted, then the request index advances and the offset resets
				// to 2.
				if (currentList.Count == _numIdsPerCommand) {
					commandQueue.Add (ArrayCommand (currentList));

					currentList.Clear ();
					commandIndex++;
					commandSize = 2;
				}
			}
		}

		if (currentList.Count > 0)
			commandQueue.Add (ArrayCommand (currentList));

		return commandQueue.ToArray();
	}

	public override void ParseResponses(Response[] responses, int offset, int count)
	{
		Endian endian = Connection.Header.ByteOrder;

		for (int r = 0; r < count; r++) {
			var response = responses [offset + r];

			// Each response is checked against every parameter, and only parameters assigned to
			// that request index are decoded.
			for (int i = 0; i < LogParams.Count; i++) {
				if (_paramCommandIndex [i] != r)
					continue;

				DecodeValues (i, response.Data, _paramDataOffset [i], endian);
			}
		}
	}

	Request ArrayCommand(IReadOnlyList<ushort> localIds)
	{
		var arrayCommand = new byte[2 * localIds.Count];

		for (int i = 0; i < localIds.Count; i++) {
			EndianBitConverter.WriteUInt16 (localIds [i], Endian.Big, arrayCommand, 2 * i);
		}

		return new Request (0x22, arrayCommand);
	}

	IReadOnlyDictionary<ushort, int> GenerateSizeCache()
	{
		var retVal = new Dictionary<ushort, int> ();
		foreach (var p in LogParams) {
			var address = (ushort)(p.ReadAddress & 0xFFFFL);
			if (retVal.ContainsKey (address))
				continue;

			var data = Connection.Stream.ReadLocalIdentifier (address);
			var size = data.Length;

			retVal.Add (address, size);
		}
		return retVal;
	}

	int GetMaxLogParams()
	{
		// A non-zero target type gets 8 without a probe. Type 0 gets 32 only if request 62 returns
		// Fault0.
		if (Connection.Header.TargetEcuType != 0)
			return ServiceOverhead;

		byte[] response;
		var result = Connection.Stream.SendRequest (62, 62, out response);
		if (result == FaultCode.Fault0)
			return MaxCommandPayload;

		return ServiceOverhead;
	}

	struct ParamSlot
	{
		public int Index;
		public int Offset;
	}
}
