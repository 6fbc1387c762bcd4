/*
 * Reads a vehicle identification string from a connected controller using one of several methods,
 * all going through a shared ProtocolHandler2. ReadVin picks the reader from the VinType. Most
 * readers send a request, check the reply length, take 17 bytes and pass them to DecodeVin, which
 * accepts only digits and uppercase letters. Errors go through Fail, which throws or returns null
 * depending on SuppressErrors, so set that flag before reading.
 */
using System;
using System.Text;

internal class VinDecoder
{
	private ProtocolHandler2 handler;

	/// <summary>
	/// When true, protocol faults and bad replies make the readers return null instead of throwing.
	/// </summary>
	private bool suppressErrors;

	public bool SuppressErrors
	{
		get
		{
			return suppressErrors;
		}
		set
		{
			suppressErrors = value;
		}
	}

	public VinDecoder(ProtocolHandler2 handler)
	{
		this.handler = handler;
	}

	public string ReadVin(EvbeFen.VinType vinType)
	{
		switch (vinType)
		{
		case EvbeFen.VinType.ObdStandard:
			return ReadObdStandardVin();
		case EvbeFen.VinType.Bosch:
			return ReadBoschVin();
		case EvbeFen.VinType.HondaKeihin:
			return ReadHondaKeihinVin();
		case EvbeFen.VinType.Drabetix:
			return ReadDrabetixVin();
		case EvbeFen.VinType.DrabetixKline:
			return ReadDrabetixKlineVin();
		case EvbeFen.VinType.VehicleManufacturerEcuSoftwareNumber:
			return ReadEcuSoftwareNumberVin();
		default:
			// Unknown types throw even when SuppressErrors is set.
			throw new Exception(StringTable.GetString(27056));
		}
	}

	private string ReadObdStandardVin()
	{
		FaultCode status = handler.TryReadVersionStrings(out var versions);
		if (status != FaultCode.None)
		{
			return Fail(ProtocolHandler2.ToException(status));
		}
		// An empty array or an empty first string gives null, not an error.
		if (versions.Length != 0 && versions[0] != "")
		{
			return versions[0];
		}
		return null;
	}

	private string ReadBoschVin()
	{
		FaultCode status = handler.TryExchange(new Request(34, new byte[] { 241, 144 }), out var response);
		if (status != FaultCode.None)
		{
			return Fail(ProtocolHandler2.ToException(status));
		}
		// The reply needs 19 bytes: 2 leading bytes plus 17 characters, which are taken from
		// offset 2.
		if (response.Data.Length < 19)
		{
			return Fail(StringTable.GetString(27073));
		}
		byte[] bytes = ArrayExtensions.Slice(response.Data, 2, 17);
		return DecodeVin(bytes);
	}

	private string ReadHondaKeihinVin()
	{
		FaultCode status = handler.TryExchange(new Request(34, new byte[] { 241, 144 }), out var response);
		if (status != FaultCode.None)
		{
			return Fail(ProtocolHandler2.ToException(status));
		}
		// Same request as the Bosch reader, but the characters start one byte later, so 20 bytes
		// are needed (3 + 17).
		if (response.Data.Length < 20)
		{
			return Fail(StringTable.GetString(26685));
		}
		byte[] bytes = ArrayExtensions.Slice(response.Data, 3, 17);
		return DecodeVin(bytes);
	}

	private string ReadDrabetixVin()
	{
		byte[] block;
		FaultCode status = handler.TryReadVersionStrings(out var versions);
		// If version strings can be read, they are returned directly, and the block read below is
		// only a fallback.
		if (status == FaultCode.None)
		{
			string text = versions.Length != 0 ? versions[0] : "";
			if (!(text == ""))
			{
				return text;
			}
			return null;
		}
		status = handler.TrySetValue16(192);
		if (status != FaultCode.None)
		{
			return Fail(ProtocolHandler2.ToException(status));
		}
		status = handler.TryReadBlock(129, out block);
		if (status != FaultCode.None)
		{
			// 192 is set before the block read, and 129 is set again on both the failure and the
			// success path.
			handler.TrySetValue16(129);
			return Fail(ProtocolHandler2.ToException(status));
		}
		handler.TrySetValue16(129);
		// Needs 19 bytes, though only the first 17 are decoded.
		if (block.Length < 19)
		{
			return Fail(StringTable.GetString(28647));
		}
		byte[] bytes = ArrayExtensions.Slice(block, 0, 17);
		return DecodeVin(bytes);
	}

	private string ReadDrabetixKlineVin()
	{
		// The handler must be a DeviceSession; otherwise this throws even when errors are
		// suppressed.
		if (!(handler is DeviceSession session))
		{
			throw new Exception(StringTable.GetString(28330));
		}
		FaultCode status = session.ReadStringTable(2, 17, out var versions, true);
		if (status != FaultCode.None)
		{
			return Fail(ProtocolHandler2.ToException(status));
		}
		// The first string is returned as is, without the character check in DecodeVin.
		return versions[0];
	}

	private string ReadEcuSoftwareNumberVin()
	{
		FaultCode status = handler.TryReadIndexedBlock(136, out var response);
		if (status != FaultCode.None)
		{
			return Fail(ProtocolHandler2.ToException(status));
		}
		// The reply must be exactly 17 bytes.
		if (response.Length != 17)
		{
			return Fail(StringTable.GetString(27960));
		}
		return DecodeVin(response);
	}

	/// <summary>
	/// Only ASCII '0'-'9' and 'A'-'Z' pass, so lowercase letters or spaces fail. An empty array
	/// passes.
	/// </summary>
	private static bool IsAlphanumeric(byte[] bytes)
	{
		byte[] array = bytes;
		foreach (byte b in array)
		{
			bool flag = false;
			if (b >= 48 && b <= 57)
			{
				flag = true;
			}
			if (b >= 65 && b <= 90)
			{
				flag = true;
			}
			if (!flag)
			{
				return false;
			}
		}
		return true;
	}

	private static string DecodeVin(byte[] bytes)
	{
		if (!IsAlphanumeric(bytes))
		{
			return null;
		}
		string text = Encoding.ASCII.GetString(bytes);
		// An empty input passes IsAlphanumeric, so it becomes null here.
		if (!(text == ""))
		{
			return text;
		}
		return null;
	}

	private string Fail(string message)
	{
		if (SuppressErrors)
		{
			return null;
		}
		throw new Exception(message);
	}

	private string Fail(Exception exception)
	{
		if (SuppressErrors)
		{
			return null;
		}
		throw exception;
	}
}
