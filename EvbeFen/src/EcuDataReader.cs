/*
 * Reads logged parameters in batches. On attach, it expands each parameter into a flat list of
 * byte addresses. HandleCommand sends a request built from that list and records a start time.
 * Each GetTimeout call then waits for a matching response, decodes every parameter from its byte
 * position and returns the elapsed time. AttachToConnection must run before HandleCommand, which
 * must run before GetTimeout, because later steps read the address list and start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using EvbeFen;
using EvbeFen.Logging;

class EcuDataReader : LogReaderBase
{
	const int log_delay_ms = 4800;
	const int max_params = 43;

	uint[] susp_param_addresses;
	DateTime begin_time;

	public override string[] AllowedReadMethods
	{
		get
		{
			return SupportedEcus;
		}
	}
	public override bool IsBatched
	{
		get
		{
			return true;
		}
	}

	readonly string[] SupportedEcus = new string[]
	{
		ErrorMessages.Message257
	};

	public EcuDataReader(Message comm_manager)
		: base(comm_manager)
	{
	}

	public override void AttachToConnection()
	{
		base.AttachToConnection();
		FetchSuspensionParams();
	}

	public override void HandleCommand(IEcuSession comm)
	{
		comm.RequestStep(log_delay_ms, TransferStep.Header);
		StopSuspensionSupport(comm);
		Thread.Sleep(250);

		DefineDERequest(comm);
		// Taken after the request is defined, so elapsed time is measured from that point.
		begin_time = DateTime.Now;
	}

	public override void GetTimeout(IEcuSession comm, out TimeSpan time_since_start)
	{
		uint address;
		int data_size;

		Packet params_bytes = DoRequestFrame(comm);

		if (params_bytes.Payload[0] != 0xe8)
		{
			throw new Exception("Incorrect frame request service id");
		}
		// Holds one leading byte plus one byte per listed address.
		if (params_bytes.Payload.Length != 1 + susp_param_addresses.Length)
		{
			throw new Exception("Incorrect number of suspension parameters requested");
		}
		for (int a = 0; a < LogParams.Count; ++a)
		{
			LogParam log = LogParams[a];

			address = log.ReadAddress;
			// Gives the payload offset of the parameter's first byte, with 1 skipping the leading
			// byte. For example, with addresses [0x1000, 0x1001, 0x2000], address 0x2000 gives
			// offset 3.
			data_size = 1 + Array.IndexOf(susp_param_addresses, address);

			DecodeValues(a, params_bytes.Payload, data_size, Endian.Big);
		}

		time_since_start = DateTime.Now - begin_time;
	}

	public override void Reset(IEcuSession comm)
	{
		StopSuspensionSupport(comm);
		comm.Erase();
	}

	void FetchSuspensionParams()
	{
		var unsorted_susp_addresses = new List<uint>();
		foreach (LogParam param in LogParams)
		{
			uint address = param.ReadAddress;
			// A parameter whose start address is already listed adds no bytes.
			if (unsorted_susp_addresses.Contains(address))
			{
				continue;
			}

			int data_size = param.DataSize;
			for (int i = 0; i < data_size; ++i)
			{
				unsorted_susp_addresses.Add(address + (uint)i);
			}
		}

		susp_param_addresses = unsorted_susp_addresses.ToArray();

		// Parameter sizes 2 and 4 give 6 entries, so at most 43 bytes can be requested.
		if (susp_param_addresses.Length > max_params)
		{
			throw new Exception("Sum of param address lengths was greater than MAX_PARAMS");
		}
	}
	void StopSuspensionSupport(IEcuSession comm)
	{
		comm.ValidateRange(100, 100);
	}

	void DefineDERequest(IEcuSession comm)
	{
		// Two leading bytes, then 3 big-endian bytes per address. For example, 0x012345 becomes 01
		// 23 45.
		byte[] request = new byte[2 + 3 * susp_param_addresses.Length];
		for (int a = 0; a < susp_param_addresses.Length; ++a)
		{
			uint address = susp_param_addresses[a];

			request[2 + 3 * a] = (byte)(address >> 16);
			request[3 + 3 * a] = (byte)(address >> 8);
			request[4 + 3 * a] = (byte)(address);
		}

		request[0] = 0xa8;
		request[1] = 0x01;

		AccessOptions options = Connection.Header.GetAccessOptions(ReadContext.Logging);
		var request_frame = new Packet(options, request);
		comm.ApplyState(request_frame);
	}

	Packet DoRequestFrame(IEcuSession comm)
	{
		Packet response;
		do
		{
			if (!comm.TryGetState(out response))
			{
				throw new Exception("Response was null");
			}
		}
		while (response.Flags != 0xf0);

		return response;
	}
}
