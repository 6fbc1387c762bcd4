/*
 * Reads logged parameters by memory address, gated on a probe request sent on attach. If the probe
 * returns Fault0, BuildRequests packs up to 32 parameters into each 0x23 request and records each
 * parameter's request index and byte offset. Otherwise it returns no requests. ParseResponses
 * matches response r to request index r and decodes big-endian.
 */
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

class SimpleDataLogger: LogReaderBase
{
	const int MaxParamsPerCommand = 32;

	bool _useKwp;

	int[] _paramCommandIndex;
	int[] _paramDataOffset;

	public override string[] AllowedReadMethods {
		get {
			return _commands;
		}
	}

	readonly string[] _commands = {
		ErrorMessages.Message37377,
		ErrorMessages.Message37409
	};

	public SimpleDataLogger(Message message) : base(message) {}

	public override void AttachToConnection()
	{
		base.AttachToConnection ();
		_useKwp = CheckUseKwp ();
	}

	public override Request[] BuildRequests ()
	{
		// If the probe fails, the index arrays are not rebuilt and nothing is requested.
		if (!_useKwp)
			return new Request[0];

		_paramCommandIndex = new int[LogParams.Count];
		_paramDataOffset = new int[LogParams.Count];

		var commandQueue = new List<Request> ();
		var currentList = new List<LogParam> ();

		int commandIndex = 0;
		// Offsets are running sums of earlier DataSizes in the same request, so sizes 2 and 4 give
		// offsets 0 and 2. The offset resets to 0 with each new request.
		int dataOffset = 0;

		for (int i = 0; i < LogParams.Count; i++) {
			var p = LogParams [i];

			_paramCommandIndex [i] = commandIndex;
			_paramDataOffset [i] = dataOffset;

			currentList.Add (p);
			dataOffset += p.DataSize;

			if (currentList.Count == MaxParamsPerCommand) {
				commandQueue.Add (ReadCommand (currentList));

				currentList.Clear ();
				commandIndex++;
				dataOffset = 0;
			}
		}

		if (currentList.Count > 0)
			commandQueue.Add (ReadCommand (currentList));

		return commandQueue.ToArray ();
	}

	public override void ParseResponses (Response[] responses, int offset, int count)
	{
		for (int r = 0; r < count; r++) {
			var response = responses [offset + r];

			for (int i = 0; i < LogParams.Count; i++) {
				if (_paramCommandIndex [i] != r)
					continue;

				DecodeValues (i, response.Data, _paramDataOffset [i], Endian.Big);
			}
		}
	}

	Request ReadCommand(List<LogParam> logParams)
	{
		// One leading zero byte is followed by 5 bytes per parameter: a 4-byte big-endian address,
		// then the size as one byte. Three parameters make 16 bytes.
		var readCommand = new byte[1 + 5 * logParams.Count];
		readCommand [0] = 0;

		for (int i = 0; i < logParams.Count; i++) {
			var p = logParams [i];
			EndianBitConverter.WriteUInt32 (p.ReadAddress, Endian.Big, readCommand, 1 + i * 5);
			readCommand [1 + i * 5 + 4] = (byte)p.DataSize;
		}

		return new Request (0x23, readCommand);
	}

	bool CheckUseKwp()
	{
		byte[] response;
		return Connection.Stream.SendRequest (62, 62, out response) == FaultCode.Fault0;
	}
}
