/*
 * Plans how a set of logged parameters is read from memory over a connection, then decodes the
 * replies. On attach it probes the connection to pick between an address-list mode and a
 * dynamic-identifier mode, sends the matching 0x2c definition requests, and records where each
 * parameter's bytes sit in a reply. BuildRequests then returns one 0x21 read for the chosen mode,
 * and ParseResponses decodes every parameter from each reply using those recorded offsets.
 * AttachToConnection must run first, since it sets the mode, responseOffsets and
 * dynamicIdentifier.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

class MemoryReadPlanner : LogReaderBase {
	public override string[] AllowedReadMethods => allowedReadMethods;
	readonly string[] allowedReadMethods = new[] {ErrorMessages.Message4356, ErrorMessages.Message4357};

	/// <summary>
	/// Range searched by FindFreeIdentifier, so zero can serve as its "none free" result.
	/// </summary>
	const byte FirstDynamicIdentifier = 0xE0; // 224
	const byte LastDynamicIdentifier = 0xEF; // 239

	const int MaxParamsPerRequest = 10;
	const int MaxResponseIndex = 0x3f; // 63
	const int MaxAddresses = 0x80; // 128
	const int MaxAddressesPerRequest = 0x1e; // 30

	/// <summary>
	/// Indexed like LogParams; holds each parameter's byte offset within a reply.
	/// </summary>
	int[] responseOffsets;
	bool useAddressList;

	byte dynamicIdentifier;
		
	public MemoryReadPlanner(Message message) : base(message) {}

	public override void AttachToConnection() {
		base.AttachToConnection();
		// Detection must come before BuildPlan, because its result picks the definition path.
		useAddressList = DetectAddressListSupport();
		BuildPlan();
	}

	public override Request[] BuildRequests() {
		if (useAddressList) {
			return new[] { new Request(0x21, new byte[] { 0xE0, 0x04, 0x01 }) };
		}

		// Reads the identifier defined last; a read method with no parameters leaves it unchanged.
		return new[] { new Request(0x21, new [] { dynamicIdentifier }) };
	}
		
	public override void ParseResponses(Response[] responses, int offset, int count) {
		for (var i = 0; i < count; ++i) {
			var response = responses[offset + i];

			// Every reply is decoded at the same offsets, big-endian.
			for (var j = 0; j < LogParams.Count; j++) {
				DecodeValues(j, response.Data, responseOffsets[j], Endian.Big);
			}
		}
	}

	void BuildPlan() {
		responseOffsets = new int[LogParams.Count];

		// Offsets start at 1, so parameter data begins after the reply's first byte; sizes 2 and 1
		// give offsets 1 and 3.
		var responseIndex = 1;

		if (!useAddressList) {
			DefineDynamicIdentifier(ErrorMessages.Message4356, ref responseIndex);
			DefineDynamicIdentifier(ErrorMessages.Message4357, ref responseIndex);
		} else {
			ClearDynamicIdentifiers();
			DefineAddressList(ref responseIndex);
		}
	}

	void DefineDynamicIdentifier(string readMethod, ref int responseIndex) {
		var count = 0;
		var contents = new List<byte>();
			
		for (var i = 0; i < LogParams.Count; ++i) {
			var logparam = LogParams[i];

			if (logparam.ReadMethod != readMethod) {
				continue;
			}

			// Each batch gets its own free identifier; one other than 0xE0 first gets an entry
			// pointing at pidLow-1, so its parameter slots start at 2.
			if (count == 0) {
				var pidLow = FindFreeIdentifier();
				if (pidLow == 0) {
					throw new Exception(StringTable.GetString(65138));
				}

				// Marking it used makes the next FindFreeIdentifier call pick a different one.
				Connection.Bytes.Add(pidLow);

				dynamicIdentifier = pidLow;

				contents.Add(pidLow);

				if (pidLow != 0xE0) {
					++count;

					contents.Add(0x01);
					contents.Add((byte)count);
					contents.Add(0x02);
					contents.Add((byte)(pidLow-1));
					contents.Add(0x01);
				}
			}
				
			++count;
				
			// Only the low 16 bits are sent here, so 0x12345678 becomes 0x5678.
			if (logparam.ReadMethod == ErrorMessages.Message4356) {
				var realAddr = (ushort)(logparam.ReadAddress & 0xffff);
				contents.Add(0x02);
				contents.Add((byte)count);
				contents.Add((byte)logparam.DataSize);
				contents.AddRange(EndianBitConverter.GetUInt16Bytes(realAddr, Endian.Big));
				contents.Add(0x01);
			}
			else if (logparam.ReadMethod == ErrorMessages.Message4357) {
				var tempAddr2 = logparam.ReadAddress;
				contents.Add(0x03);
				contents.Add((byte)count);
				contents.Add((byte)logparam.DataSize);
				contents.AddRange(EndianBitConverter.GetUInt32Bytes(tempAddr2, Endian.Big));
			}

			responseOffsets[i] = responseIndex;

			responseIndex += logparam.DataSize;

			// Checked after adding, so offset 60 with size 4 reaches 64 and throws.
			if (responseIndex > MaxResponseIndex) {
				throw new Exception(StringTable.GetString(64778));
			}

			// Ten entries, counting any pointer entry, fill a request; after sending, count
			// returns to 0 and the next parameter claims a new identifier.
			if (count != MaxParamsPerRequest) {
				continue;
			}

			var request = new Request(0x2c, contents.ToArray());

			contents.Clear();
			Connection.Stream.SendRequest(request);

			count = 0;
		}

		// Sends the last, partly filled batch.
		if (count > 0) {
			var request = new Request(0x2c, contents.ToArray());
			Connection.Stream.SendRequest(request);
		}
	}
		
		

	void ClearDynamicIdentifiers() {
		// Clear all dynamic olgs.
		Connection.Stream.ClearDynamicIdentifier(0x2c);
	}

	void DefineAddressList(ref int responseIndex) {
		var addressCount = 0;
		var numConsecutiveLogParams = 0;
		var contents = new List<byte>();
		var alreadyAddressedLogParams = new Dictionary<ushort, int>();
		for (var i = 0; i < LogParams.Count; ++i) {
			var logparam = LogParams[i];
			// Address lists hold only the 16-bit method; any other parameter aborts the plan.
			if (logparam.ReadMethod != ErrorMessages.Message4356) {
				throw new Exception(StringTable.GetString(64982));
			}

			var realAddr = (ushort)(logparam.ReadAddress & 0xffff);
			// Parameters with the same low 16 bits share one slot and add no reply bytes or
			// address count.
			if (alreadyAddressedLogParams.TryGetValue(realAddr, out var existingResponseOffset)) {
				// This log param is sharing an address with another. Share its 
				// offset.
				responseOffsets[i] = existingResponseOffset;
			}
			else {
				// At most 128 distinct addresses.
				if (addressCount == MaxAddresses) { // ADDRESS LIMIT = 128
					throw new Exception(StringTable.GetString(64642));
				}
					
				if (numConsecutiveLogParams == 0) {
					// Each request starts with the index of its first address, so a second batch
					// begins with 30.
					contents.Add((byte)addressCount);
				}
					
				++numConsecutiveLogParams;
				++addressCount;

				contents.AddRange(EndianBitConverter.GetUInt16Bytes(realAddr, Endian.Big));

				alreadyAddressedLogParams.Add(realAddr, responseIndex);
				responseOffsets[i] = responseIndex;
				responseIndex += logparam.DataSize;

				if (numConsecutiveLogParams == MaxAddressesPerRequest) {
					// We've reached the maximum # of consecutive LogParams to add to a request message -- send a request now.
					var request = new Request(0x2c, contents.ToArray());

					contents.Clear();
					Connection.Stream.SendRequest(request);

					numConsecutiveLogParams = 0;
				}
			}
		}

		// Check for a partial list of LogParams.
		if (numConsecutiveLogParams > 0) {
			var request = new Request(0x2c, contents.ToArray());
			Connection.Stream.SendRequest(request);
		}
	}

	/// <summary>
	/// Returns the lowest identifier not listed in Connection.Bytes, or 0 when all sixteen are
	/// taken.
	/// </summary>
	byte FindFreeIdentifier() {
		for (byte i = FirstDynamicIdentifier; i <= LastDynamicIdentifier; ++i) {
			if (!Connection.Bytes.Contains(i)) {
				return i;
			}
		}

		return 0x00;
	}
		
	bool DetectAddressListSupport()
	{
		// Any fault from this read falls back to dynamic-identifier mode.
		var result = Connection.Stream.ReadIdentifier(MaxResponseIndex, out var olgsResponse);
		if (result != FaultCode.None) {
			return false;
		}

		return System.Text.Encoding.ASCII.GetString(olgsResponse) == StringTable.GetString(58225);
	}
}
