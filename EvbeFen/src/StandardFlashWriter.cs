/*
 * Reads log parameters with one code-33 request per distinct low address byte and decodes each
 * reply into the parameters that share it. AttachToConnection decides which parameters are
 * excluded, either by probing them or by excluding all of them. BuildRequests then fills
 * requestIndices and dataOffsets, which ParseResponses uses to route the replies.
 */
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

internal class StandardFlashWriter : LogReaderBase
{
	public override string[] AllowedReadMethods => allowedReadMethods;

	protected virtual bool UseAlternateMode => alternateMode;

	private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message513 };

	private bool[] excluded;

	private int[] requestIndices;

	private int[] dataOffsets;

	private readonly bool alternateMode = false;

	public StandardFlashWriter(Message connection)
		: base(connection)
	{
	}

	public override void AttachToConnection()
	{
		base.AttachToConnection();
		if (UseAlternateMode)
		{
			ProbeLocalIdentifiers();
		}
		else
		{
			ExcludeAll();
		}
	}

	private void ProbeLocalIdentifiers()
	{
		excluded = new bool[LogParams.Count];
		for (int i = 0; i < LogParams.Count; i++)
		{
			LogParam logParam = LogParams[i];
			byte b = (byte)(logParam.ReadAddress & 0xFF);
			// A parameter is marked excluded when its probe query returns Success.
			excluded[i] = Connection.Stream.Query(33, b, out var _) == FaultCode.Success;
		}
	}

	private void ExcludeAll()
	{
		excluded = new bool[LogParams.Count];
		for (int i = 0; i < LogParams.Count; i++)
		{
			excluded[i] = true;
		}
	}

	/// <summary>
	/// Parameters with the same low byte share one request. For ReadAddress 0x050312, the request
	/// carries 0x12 and the data offset is 0x05 − 1 = 4. Excluded parameters get index −1.
	/// </summary>
	public override Request[] BuildRequests()
	{
		requestIndices = new int[LogParams.Count];
		System.Collections.Generic.List<Request> list = new System.Collections.Generic.List<Request>();
		dataOffsets = new int[LogParams.Count];
		for (int i = 0; i < LogParams.Count; i++)
		{
			if (excluded[i])
			{
				requestIndices[i] = -1;
				continue;
			}
			LogParam logParam = LogParams[i];
			byte b = (byte)(logParam.ReadAddress & 0xFF);
			byte value = (byte)((uint)(logParam.ReadAddress & 0xFF0000) >> 16);
			value--;
			int num2 = FindRequest(list, b);
			if (num2 == -1)
			{
				num2 = list.Count;
				list.Add(new Request(33, new byte[1] { b }));
			}
			requestIndices[i] = num2;
			dataOffsets[i] = value;
		}
		return list.ToArray();
	}

	public override void ParseResponses(Response[] responses, int offset, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Response response = responses[offset + i];
			for (int j = 0; j < LogParams.Count; j++)
			{
				// Matches by position, so the responses must arrive in the order the requests were
				// built.
				if (requestIndices[j] == i)
				{
					DecodeValues(j, response.Data, dataOffsets[j], Endian.Big);
				}
			}
		}
	}

	private int FindRequest(System.Collections.Generic.List<Request> requests, byte localId)
	{
		for (int i = 0; i < requests.Count; i++)
		{
			Request request = requests[i];
			if (request.Data[0] == localId)
			{
				return i;
			}
		}
		return -1;
	}
}
