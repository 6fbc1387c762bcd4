using System;
using System.Text;
using EvbeFen;

internal class AlternateReader
{
	private ProtocolSession obdInterface;

	private bool throwOnError;

	public bool ThrowOnError { get => throwOnError; set => throwOnError = value; }

	public AlternateReader(ProtocolSession obd)
	{
		obdInterface = obd;
	}

	/// <summary>
	/// Reads the VIN from the connected ECU using the given
	/// <paramref name="type">VIN discovery type</paramref>.
	/// </summary>
	/// <returns>The VIN, or <c>null</c> on failure when
	/// <see cref="ThrowOnError"/> is set.</returns>
	/// <exception cref="System.Exception">Thrown on protocol errors when
	/// <see cref="ThrowOnError"/> is not set, and for an unknown type.</exception>
	public string DecodeVin(EvbeFen.VinType type)
	{
		string result;
		switch (type)
		{
		case EvbeFen.VinType.ObdStandard:
			result = FetchStandardObdVin();
			break;
		case EvbeFen.VinType.Bosch:
			result = FetchBoschVin();
			break;
		case EvbeFen.VinType.HondaKeihin:
			result = FetchHondaKeihinVin();
			break;
		case EvbeFen.VinType.Drabetix:
			result = FetchDrabetixVin();
			break;
		case EvbeFen.VinType.VehicleManufacturerEcuSoftwareNumber:
			result = FetchVehicleManufacturerEcuSoftwareNumberVin();
			break;
		default:
			// An unknown type always throws, regardless of ThrowOnError.
			throw new System.Exception(ResourceText.GetString(21600));
		}
		return result;
	}

	/// <summary>
	/// Reads the VIN as the first of the strings returned by the session.
	/// </summary>
	/// <returns>The VIN, or <c>null</c> if the ECU reports no VIN.</returns>
	private string FetchStandardObdVin()
	{
		RegisterId status;
		string[] sourceStrings;
		status = obdInterface.ReadShortStrings(out sourceStrings);

		if (status != 0)
		{
			return HandleVinException(ProtocolSession.CreateError(status));
		}
		// A blank first string is treated as no VIN and returns null without consulting
		// ThrowOnError.
		if (sourceStrings.Length == 0 || sourceStrings[0] == "")
		{
			return null;
		}
		return sourceStrings[0];
	}

	/// <summary>
	/// Reads the VIN from a Bosch ECU via service 0x22 with the identifier
	/// <c>F1 90</c>.
	/// </summary>
	/// <returns>The VIN, or <c>null</c> on failure when
	/// <see cref="ThrowOnError"/> is set.</returns>
	/// <exception cref="System.Exception">Thrown on protocol errors when
	/// <see cref="ThrowOnError"/> is not set.</exception>
	private string FetchBoschVin()
	{
		RegisterId status;
		Reply recordOut;
		// Request 34 is service 0x22 with identifier F1 90.
		status = obdInterface.SendAndReceive(new Request(34, new byte[2] { 241, 144 }), out recordOut);
		if (status != 0)
		{
			return HandleVinException(ProtocolSession.CreateError(status));
		}
		if (recordOut.Payload.Length < 19)
		{
			return HandleVinException(ResourceText.GetString(21591));
		}
		// The payload starts with two bytes that are skipped: 19 bytes minimum means 2 + 17 VIN
		// characters.
		return HandleVinBytes(ArrayExtensions.Slice(recordOut.Payload, 2, 17));
	}

	/// <summary>
	/// Reads the VIN from a Honda Keihin ECU via service 0x22 with the
	/// identifier <c>F1 90</c>.
	/// </summary>
	/// <returns>The VIN, or <c>null</c> on failure when
	/// <see cref="ThrowOnError"/> is set.</returns>
	/// <exception cref="System.Exception">Thrown on protocol errors when
	/// <see cref="ThrowOnError"/> is not set.</exception>
	private string FetchHondaKeihinVin()
	{
		RegisterId status;
		Reply recordOut;
		status = obdInterface.SendAndReceive(new Request(34, new byte[2] { 241, 144 }), out recordOut);
		if (status != 0)
		{
			return HandleVinException(ProtocolSession.CreateError(status));
		}
		if (recordOut.Payload.Length < 20)
		{
			return HandleVinException(ResourceText.GetString(21552));
		}
		// Here three leading bytes are skipped, so the minimum is 20 = 3 + 17.
		return HandleVinBytes(ArrayExtensions.Slice(recordOut.Payload, 3, 17));
	}

	/// <summary>
	/// Reads the VIN from a Drabetix ECU: first as a string from the session,
	/// and if that fails, by writing 192, reading value 129 and writing 129.
	/// </summary>
	/// <returns>The VIN, or <c>null</c> if none is reported or on failure when
	/// <see cref="ThrowOnError"/> is set.</returns>
	/// <exception cref="System.Exception">Thrown on protocol errors when
	/// <see cref="ThrowOnError"/> is not set.</exception>
	private string FetchDrabetixVin()
	{
		byte[] recordOut = default(byte[]);
		RegisterId status;
		string[] sourceStrings;
		status = obdInterface.ReadShortStrings(out sourceStrings);
		string text;
		if (status == 0)
		{
			// Assumes at least one string on success; unlike FetchStandardObdVin there is no
			// length check, so an empty array throws IndexOutOfRangeException whatever
			// ThrowOnError is.
			text = sourceStrings[0];
			if (text != "")
			{
				return text;
			}
			return null;
		}
		else
		{
			status = obdInterface.WriteValue16(192);
			if (status == 0)
			{
				status = obdInterface.ReadValue33(129, out recordOut);
				// Runs whatever ReadValue33 returned and its own result is ignored, so the 192
				// write is always paired with a 129 write once it has succeeded.
				obdInterface.WriteValue16(129);
				if (status == 0)
				{
					// At least 19 bytes are required even though only the first 17 are decoded.
					if (recordOut.Length < 19)
					{
						return HandleVinException(ResourceText.GetString(21533));
					}
					return HandleVinBytes(ArrayExtensions.Slice(recordOut, 0, 17));
				}
			}
		}
		// Reached when the 192 write or the 129 read fails, reporting the status of whichever
		// failed last.
		return HandleVinException(ProtocolSession.CreateError(status));
	}

	/// <summary>
	/// Reads the VIN as value 0x88, which must be exactly 17 bytes long.
	/// </summary>
	/// <returns>The VIN, or <c>null</c> on failure when
	/// <see cref="ThrowOnError"/> is set.</returns>
	/// <exception cref="System.Exception">Thrown on protocol errors when
	/// <see cref="ThrowOnError"/> is not set.</exception>
	private string FetchVehicleManufacturerEcuSoftwareNumberVin()
	{
		RegisterId status;
		byte[] result;
		status = obdInterface.ReadValue26(136, out result);
		if (status != 0)
		{
			return HandleVinException(ProtocolSession.CreateError(status));
		}
		// Only exactly 17 bytes are accepted; longer replies are rejected, not truncated.
		if (result.Length != 17)
		{
			return HandleVinException(ResourceText.GetString(21510));
		}
		return HandleVinBytes(result);
	}

	/// <summary>
	/// Returns <c>true</c> if <paramref name="buffer"/> contains a 0x00 or
	/// 0xFF byte anywhere, which marks it as invalid.
	/// </summary>
	private static bool ContainsInvalidBytes(byte[] buffer)
	{
		return ArrayExtensions.ContainsByte(buffer, 0) || ArrayExtensions.ContainsByte(buffer, 255);
	}

	/// <summary>
	/// Decodes an ASCII coded byte buffer into a trimmed VIN string, or
	/// <c>null</c> if the buffer is blank or invalid.
	/// </summary>
	private static string HandleVinBytes(byte[] vinBytes)
	{
		// A single 0x00 or 0xFF anywhere rejects the whole buffer, so a VIN padded with these
		// bytes yields null, not a shorter string.
		if (ContainsInvalidBytes(vinBytes))
		{
			return null;
		}
		// Trailing NULs are trimmed before whitespace, although ContainsInvalidBytes has already
		// rejected any 0x00 byte.
		string text = System.Text.Encoding.ASCII.GetString(vinBytes).Trim('\0').Trim();
		if (text == "")
		{
			return null;
		}
		return text;
	}

	/// <summary>
	/// Returns <c>null</c> when <see cref="ThrowOnError"/> is set,
	/// otherwise throws an exception with <paramref name="message"/>.
	/// </summary>
	private string HandleVinException(string message)
	{
		// The flag is inverted against its name: when set, failures return null and nothing is
		// thrown; when clear, the error is raised.
		if (ThrowOnError)
		{
			return null;
		}
		throw new System.Exception(message);
	}

	/// <summary>
	/// Returns <c>null</c> when <see cref="ThrowOnError"/> is set,
	/// otherwise throws <paramref name="ex"/>.
	/// </summary>
	private string HandleVinException(Exception ex)
	{
		if (ThrowOnError)
		{
			return null;
		}
		throw ex;
	}
}
