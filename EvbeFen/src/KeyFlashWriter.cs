/*
 * Reads log parameters by packing them into dynamically defined identifiers and then reading every
 * identifier in one request. AttachToConnection must run first: it sends a clear command, groups
 * parameters into blocks, claims an identifier per block and records each parameter's byte offset
 * in the reply. BuildRequests and ParseResponses rely on the dynamicIds and dataOffsets arrays it
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeFen;
using EvbeFen.Logging;

internal class KeyFlashWriter : LogReaderBase
{
	public override string[] AllowedReadMethods => allowedReadMethods;

	private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message8723 };

	private const ushort FirstDynamicId = 61952;

	private const ushort LastDynamicId = 61966;

	/// <summary>
	/// Caps the summed DataSize of the parameters sharing one dynamic identifier.
	/// </summary>
	private const int MaxBlockSize = 7;

	private ushort[] dynamicIds;

	private int[] dataOffsets;

	public KeyFlashWriter(Message connection)
		: base(connection)
	{
	}

	public override void AttachToConnection()
	{
		base.AttachToConnection();
		ClearDynamicIdentifiers();
		DefineDynamicIdentifiers();
	}

	private void ClearDynamicIdentifiers()
	{
		Connection.Stream.SendControl(44, 3);
	}

	/// <summary>
	/// Offsets count 2 bytes for each identifier ahead of its data. For example, with sizes 4, 2
	/// and 3, the first two share an identifier at offsets 2 and 6. The third would make 9 bytes,
	/// so the block is sent, a new identifier starts and that parameter lands at offset 10.
	/// </summary>
	private void DefineDynamicIdentifiers()
	{
		dataOffsets = new int[LogParams.Count];
		int num = 0;
		int blockSize = 0;
		System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
		System.Collections.Generic.List<ushort> list2 = new System.Collections.Generic.List<ushort>();
		for (int i = 0; i < LogParams.Count; i++)
		{
			LogParam logParam = LogParams[i];
			if (blockSize + logParam.DataSize > MaxBlockSize)
			{
				Request blockCommand = new Request(44, list.ToArray());
				Connection.Stream.Send(blockCommand);
				list.Clear();
				blockSize = 0;
			}
			if (blockSize == 0)
			{
				ushort id = FindFreeDynamicId();
				if (id == 0)
				{
					throw new Exception(StringTable.GetString(62715));
				}
				Connection.Words.Add(id);
				list2.Add(id);
				list.Add(1);
				// On a little-endian host, reversing puts the high byte first.
				list.AddRange(BitConverter.GetBytes(id).Reverse());
				num += 2;
			}
			// The low 16 bits of ReadAddress go out as the address, and bits 16–23 minus 2 go out
			// as a separate byte.
			ushort num2 = (ushort)(logParam.ReadAddress & 0xFFFF);
			byte b = (byte)((uint)(logParam.ReadAddress & 0xFF0000) >> 16);
			b -= 2;
			list.AddRange(BitConverter.GetBytes(num2).Reverse());
			list.Add(b);
			list.Add((byte)logParam.DataSize);
			dataOffsets[i] = num;
			num += logParam.DataSize;
			blockSize += logParam.DataSize;
		}
		// Sends the last partly filled block, which the loop above never flushes.
		if (blockSize > 0)
		{
			Request elogCommand = new Request(44, list.ToArray());
			Connection.Stream.Send(elogCommand);
		}
		dynamicIds = list2.ToArray();
	}

	public override Request[] BuildRequests()
	{
		System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
		ushort[] array = dynamicIds;
		foreach (ushort value in array)
		{
			list.AddRange(BitConverter.GetBytes(value).Reverse());
		}
		return new Request[1]
		{
			new Request(34, list.ToArray())
		};
	}

	public override void ParseResponses(Response[] responses, int offset, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Response response = responses[offset + i];
			// Every parameter is decoded from each response, so each reply must carry all the
			// identifiers in the order they were defined.
			for (int j = 0; j < LogParams.Count; j++)
			{
				DecodeValues(j, response.Data, dataOffsets[j], Endian.Big);
			}
		}
	}

	/// <summary>
	/// Scans the 15 identifiers from 61952 to 61966 and skips those already in Connection.Words. It
	/// returns 0 when all are taken, which the caller treats as an error.
	/// </summary>
	private ushort FindFreeDynamicId()
	{
		for (ushort num = FirstDynamicId; num <= LastDynamicId; num++)
		{
			if (!Connection.Words.Contains(num))
			{
				return num;
			}
		}
		return 0;
	}
}
