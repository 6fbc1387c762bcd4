/*
 * Reads logged parameters by sending one request per distinct 16-bit address and decoding each
 * parameter from its reply at a byte offset. Unsubscribe fills the supported flags, either by
 * probing each parameter or by marking all of them supported. BuildRequests reads those flags, so
 * it must run after Unsubscribe. It fills the per-parameter request index and offset arrays that
 * ParseResponse later reads.
 */
using System.Collections.Generic;
using EvbeFen.Logging;

internal class ParameterReader : LogSource
{
	private bool[] supported;

	private int[] requestIndex;

	private int[] byteOffset;

	public override string[] LookupNames => lookupNames;

	protected virtual bool UseLegacyLayout => false;

	protected virtual int AddressStep => 1;

	protected virtual EvbeFen.Endian ByteOrder => EvbeFen.Endian.Big;

	private readonly string[] lookupNames = new string[4]
	{
		ParameterNames.NameFor514,
		ParameterNames.NameFor4609,
		ParameterNames.NameFor4625,
		ParameterNames.NameFor16898
	};

	public ParameterReader(Session session)
		: base(session)
	{
	}

	public override void Unsubscribe()
	{
		base.Unsubscribe();
		if (UseLegacyLayout)
		{
			ProbeSupport();
		}
		else
		{
			MarkAllSupported();
		}
	}

	private void ProbeSupport()
	{
		supported = new bool[Params.Count];
		for (int i = 0; i < Params.Count; i++)
		{
			ushort address = (ushort)(Params[i].ReadAddress & 0xFFFFu);
			Request request = new Request(34, EndianConverter.UInt16ToBytes(address, EvbeFen.Endian.Big));
			Reply reply;
			RegisterId result = Session.Buffer.SendAndReceive(request, out reply);
			// A parameter counts as supported only when the probe result equals Reg00.
			supported[i] = result == RegisterId.Reg00;
		}
	}

	private void MarkAllSupported()
	{
		supported = new bool[Params.Count];
		for (int i = 0; i < Params.Count; i++)
		{
			supported[i] = true;
		}
	}

	public override Request[] BuildRequests()
	{
		requestIndex = new int[Params.Count];
		byteOffset = new int[Params.Count];
		List<Request> result = new List<Request>();
		for (int i = 0; i < Params.Count; i++)
		{
			if (!supported[i])
			{
				// An index of -1 never matches a reply position in ParseResponse, so this
				// parameter is never decoded.
				requestIndex[i] = -1;
				continue;
			}
			LogParam logParam = Params[i];
			ushort address = (ushort)(logParam.ReadAddress & 0xFFFFu);
			// The third byte of ReadAddress, minus AddressStep, is the parameter's position in the
			// reply payload; for example, 0x021234 with step 1 gives address 0x1234 and offset 1.
			byte offset = (byte)((logParam.ReadAddress & 0xFF0000u) >> 16);
			offset -= (byte)AddressStep;
			// Parameters that share an address reuse one request, each reading its own offset from
			// the same reply.
			int index = FindRequest(result, address);
			if (index == -1)
			{
				index = result.Count;
				result.Add(new Request(34, new byte[2] { (byte)(address >> 8), (byte)address }));
			}
			requestIndex[i] = index;
			byteOffset[i] = offset;
		}
		return result.ToArray();
	}

	public override void ParseResponse(Reply[] replies, int startIndex, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Reply reply = replies[startIndex + i];
			for (int j = 0; j < Params.Count; j++)
			{
				// The loop counter is relative to startIndex, so it matches the request's position
				// in the array that BuildRequests returned.
				if (requestIndex[j] == i)
				{
					DecodeValue(j, reply.Payload, byteOffset[j], ByteOrder);
				}
			}
		}
	}

	private int FindRequest(List<Request> requests, ushort address)
	{
		for (int i = 0; i < requests.Count; i++)
		{
			if (EndianConverter.ReadUInt16(requests[i].Data, EvbeFen.Endian.Big, 0) == address)
			{
				return i;
			}
		}
		return -1;
	}
}
