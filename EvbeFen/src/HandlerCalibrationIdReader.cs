/*
 * Reads a calibration or part-number string from a control unit through a ProtocolHandler2,
 * picking one of many vendor-specific read routines by CalibrationIdType. GetCalibrationId can
 * first check a static, lock-guarded cache keyed by ECU type and id type, then calls a Read method
 * and stores any non-null result in that cache. Each Read method sends requests on the shared
 * handler, checks the returned FaultCode and the response length, and decodes the bytes as ASCII
 * or as formatted numbers. Failures go through ThrowOrNull, so SuppressErrors decides whether a
 * failed read throws or yields null, and null results are not cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvbeFen;

class HandlerCalibrationIdReader
{
    /// <summary>
    /// Handler that every read goes through; the Drabetix reads set a value on it with
    /// TrySetValue16 before reading and set another in a finally block.
    /// </summary>
    private readonly ProtocolHandler2 nef;
    /// <summary>
    /// Chooses the Drabetix part-number routine and forms half of each cache key, so readers for
    /// different ECU types do not see each other's cached ids.
    /// </summary>
    private readonly EcuType ecu;
	/// <summary>
	/// When true, GetCalibrationId returns a cached id for this ECU and type before it touches the
	/// handler.
	/// </summary>
	public bool UseCache { get; set; } = false;
	/// <summary>
	/// When true, read failures return null instead of throwing; unsupported types and unknown ECU
	/// types still throw.
	/// </summary>
	public bool SuppressErrors { get; set; } = false;

	public HandlerCalibrationIdReader(ProtocolHandler2 nef, EcuType ecu)
    {
		this.nef = nef;
        this.ecu = ecu;
    }

    public string GetCalibrationId(CalibrationIdType inputType)
    {
		// A cache hit returns at once and a miss falls through to a fresh read. Saving happens
		// after every non-null read whatever UseCache is set to.
		if (UseCache)
		{
			string storedCal = FindCachedId(inputType);
			if (storedCal != null)
			{
				return storedCal;
			}
		}

		string calibrationId;
        switch (inputType)
        {
            case CalibrationIdType.ObdStandard:
                calibrationId = ReadObdStandardCalId();
                break;
            case CalibrationIdType.ObdStandardFirst6:
                calibrationId = ReadObdStandardCalId(6);
                break;
            case CalibrationIdType.DrabetixKline:
                calibrationId = ReadDrabetixKline();
                break;
            case CalibrationIdType.DrabetixPartNumber:
                // Only Ecm and Tcm have part-number routines; any other ECU type throws even when
                // SuppressErrors is set.
                if (ecu == EcuType.Ecm)
                {
                    calibrationId = ReadDrabetixPartNumber();
                }
                else if (ecu == EcuType.Tcm)
                {
                    calibrationId = ReadDrabetixPartNumberTcm();
                }
                else
                {
                    throw new Exception(StringTable.GetString(26924));
                }

                break;
            case CalibrationIdType.DrabetixPartNumberV2:
                calibrationId = ReadDrabetixPartNumberV2();
                break;
            case CalibrationIdType.MitsubishiHwPartNumber:
                calibrationId = ReadMitsubishHwPartNumber();
                break;
            case CalibrationIdType.MitsubishiHwSwPartNumber:
                calibrationId = ReadMitsubishHwSwPartNumber();
                break;
            case CalibrationIdType.Honda:
                calibrationId = ReadHonda();
                break;
            case CalibrationIdType.FordHwPartNumber:
                calibrationId = ReadFordHwPartNumber();
                break;
            case CalibrationIdType.FordSwPartNumber:
                calibrationId = ReadFordSwPartNumber();
                break;
            case CalibrationIdType.FordSerialNumber:
                calibrationId = ReadFordSerialNumber();
                break;
            case CalibrationIdType.SSM:
                calibrationId = ReadSSM();
                break;
            case CalibrationIdType.ToyotaAppId:
                calibrationId = ReadToyotaAppId();
                break;
            case CalibrationIdType.BmwHwPartNumber:
                calibrationId = ReadBmwHwPartNumber();
                break;
            case CalibrationIdType.BmwBtldPartNumber:
                calibrationId = ReadBmwBtldPartNumber();
                break;
            case CalibrationIdType.BmwCalPartNumber:
                calibrationId = ReadBmwCalPartNumber();
                break;
            case CalibrationIdType.Volkswagen:
                calibrationId = ReadVolkswagen();
                break;


            default:
                throw new Exception("Calibration ID type not supported");
        }

		// A null result, such as one from a suppressed failure or from data containing a zero
		// byte, is not cached, so a later call retries the read.
		if (calibrationId != null)
		{
			// Appends without looking for an existing entry; if reads repeat with UseCache off,
			// duplicates build up and FindCachedId returns the earliest one.
			SrSaveCalibrationId(inputType, calibrationId);
		}

        return calibrationId;
    }


	// Here we maintain an internal register of all the cal ids read
	// If we go to reread them, we can retrieve them from memory

	static public void ClearCache()
	{
		// Locks the same list object that every cache method locks, and empties it for all
		// instances and ECU types at once.
		lock (recordedCalibrationIds)
		{
			recordedCalibrationIds.Clear();
		}
	}

	/// <summary>
	/// One cached read: the ECU type and id type form the key, and IdValue holds the decoded
	/// string.
	/// </summary>
	class CacheEntry
	{
		private EcuType m_ecu;
		private CalibrationIdType m_type;
		private string m_calId;
		public EcuType EcuKind { get { return m_ecu; } set { m_ecu = value; } }
		public CalibrationIdType CalibrationKind { get { return m_type; } set { m_type = value; } }
		public string IdValue { get { return m_calId; } set { m_calId = value; } }
	}

	/// <summary>
	/// Scans in insertion order and returns the first entry that matches both this reader's ECU and
	/// the given type, or null if none does.
	/// </summary>
	public string FindCachedId(CalibrationIdType type)
	{
		string calId = null;
		lock (recordedCalibrationIds)
		{
			// find the matching one
			foreach (CacheEntry recordedCalId in recordedCalibrationIds)
			{
				if (recordedCalId.EcuKind != this.ecu)
					continue;
				if (recordedCalId.CalibrationKind != type)
					continue;
				calId = recordedCalId.IdValue;
				break;
			}
		}

		return calId;
	}

	private void SrSaveCalibrationId(CalibrationIdType type, string calId)
	{
		lock (recordedCalibrationIds)
		{
			recordedCalibrationIds.Add(new CacheEntry()
			{ // save this one
				EcuKind = this.ecu,
				CalibrationKind = type,
				IdValue = calId,
			});
		}
	}

	/// <summary>
	/// Static, so the cache outlives any one reader and is shared by all of them; every access
	/// takes a lock on this list.
	/// </summary>
	static List<CacheEntry> recordedCalibrationIds = new List<CacheEntry>();


	// Functions for reading calibration from the ECU
	private string ReadObdStandardCalId(int maxBytes = -1)
    {
        // Only the first identifier in the response is used.
        var result = nef.TryReadIdentifiers(out var response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

        var str = response[0];

        // A value of -1 means no limit. For example, maxBytes 6 turns "ABCDEFGH" into "ABCDEF",
        // while a 4-character id stays whole because of Math.Min.
        if (maxBytes != -1)
        {
            str = str.Substring(0, Math.Min(maxBytes, str.Length));
        }

        return str;
    }
    
    private string ReadDrabetixKline()
    {

        // Request built from 0x1A with a single data byte, 0x81.
        var cmd = new Request(0x1A, new byte[] { 0x81 });

        FaultCode result;

        result = nef.TryExchange(cmd, out Response response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		// At least 6 bytes are required before decoding, so the returned id has at least 5
		// characters.
		if (response.data.Length < 6)
        {
			return ThrowOrNull(new InsufficientDataException());
		}

        var calId = Encoding.ASCII.GetString(response.data);

        // The first character must be '1'. It is dropped below, so data "1ABCDE" yields "ABCDE".
        if (calId[0] != '1')
        {
			return ThrowOrNull(new InvalidHeaderException());
        }

        calId = calId.Substring(1);
        return calId;
    }

	private string ReadVolkswagenPartNumber()
	{
		// Reads keyed block 0xF187 and decodes all of it as ASCII, with no length check; 0xF189
		// below is handled the same way.
		var result = nef.TryReadKeyedBlock(0xF187, out var response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		return Encoding.ASCII.GetString(response);
	}

	private string ReadVolkswagenSoftwareVersion()
	{
		var result = nef.TryReadKeyedBlock(0xF189, out var response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		return Encoding.ASCII.GetString(response);
	}
    
    private string ReadDrabetixPartNumber()
    {
        // If this first set fails, the method returns before the try, so no restore call is made.
        var result = nef.TrySetValue16(0xC0);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		try
		{
			result = nef.TryReadBlock(0x10, out var response);

			if (result != FaultCode.None)
				return ThrowOrNull(ProtocolHandler2.ToException(result));

			if (response.Length < 11)
			{
				return ThrowOrNull(new InsufficientDataException());
			}

			// The byte at offset 0 is skipped. The next 10 bytes are taken so that the
			// exact-length check in ReadDrabetixPartNumberV2CalId passes.
			response = ArrayExtensions.Slice(response, 1, 10);

			return ReadDrabetixPartNumberV2CalId(response);
		}
		finally
		{
			// Runs on success, on null returns and when ThrowOrNull throws; its FaultCode is
			// ignored.
			nef.TrySetValue16(0x81);
		}
    }

	private string ReadDrabetixPartNumberV2()
	{
		var result = nef.TrySetValue16(0x03);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		try
		{
			// The block is passed on unchecked; ReadDrabetixPartNumberV2CalId enforces the 10-byte
			// length.
			result = nef.TryReadKeyedBlock(0xF188, out var response);

			if (result != FaultCode.None)
				return ThrowOrNull(ProtocolHandler2.ToException(result));

			return ReadDrabetixPartNumberV2CalId(response);
		}
		finally
		{
			// Restores with 0x01, unlike the 0x81 that the other Drabetix reads use.
			nef.TrySetValue16(0x01);
		}
	}

	private string ReadDrabetixPartNumberV2CalId(byte[] data)
	{
		if (data.Length != 10)
		{
			return ThrowOrNull(StringTable.GetString(27110));
		}

		// Any zero byte makes the id invalid and returns null, even when SuppressErrors is off.
		if (ArrayExtensions.ContainsByte(data, 0))
		{
			return null;
		}

		var calStr = Encoding.ASCII.GetString(data);

		// The ten characters are treated as two 5-character halves.
		var firstPart = calStr.Substring(0, 5);
		var secondPart = calStr.Substring(5, 5);

		// The second half is returned only when the first half equals one of two table strings and
		// the second half differs from a third; every other case returns the first half.
		if ((firstPart == StringTable.GetString(26753) || firstPart == StringTable.GetString(26811))
			&& secondPart != StringTable.GetString(26805))
		{
			return secondPart;
		}

		return firstPart;
	}

	/// <summary>
	/// Like ReadDrabetixPartNumber, this path sets 0xC0 and its finally block restores 0x81.
	/// </summary>
	private string ReadDrabetixPartNumberTcm()
    {
        var result = nef.TrySetValue16(0xC0);

		if (result != FaultCode.None) 
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		try
		{
			result = nef.TryReadBlock(0x83, out var response);

			if (result != FaultCode.None)
				return ThrowOrNull(ProtocolHandler2.ToException(result));

			if (response.Length < 7)
			{
				return ThrowOrNull("Response data not enough bytes");
			}

			// Takes the first seven bytes and ignores any bytes after them.
			var cal = ArrayExtensions.Slice(response, 0, 7);
			if (ArrayExtensions.ContainsByte(cal, 0))
			{
				return null;
			}

			var calStr = Encoding.ASCII.GetString(cal);

			return calStr;
		}
		finally
		{
			nef.TrySetValue16(0x81);
		}
    }
    
    private string ReadMitsubishHwPartNumber()
    {
        var result = nef.TryReadIndexedBlock(0x87, out var response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		// Exactly 20 bytes are required. The id is the last ten, decoded as ASCII and trimmed of
		// whitespace, so bytes 10 to 19 holding "AB12345   " give "AB12345".
		if (response.Length != 20)
		{
			return ThrowOrNull("Unexpected calibration size");
		}

		var cal = Encoding.ASCII.GetString(response, 10, 10).Trim();

        return cal;
    }
    
    private string? ReadMitsubishSwPartNumber()
    {
        var result = nef.TryReadIndexedBlock(0x9C, out var response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		// 1st byte is number of cals
		if (response.Length < 1)
		{
			return ThrowOrNull(StringTable.GetString(28313));
		}

		// A count of zero is rejected, which also keeps the later cals[0] in range.
		int nCals = response[0];
		if (nCals < 1)
		{
			return ThrowOrNull(StringTable.GetString(28313));
		}

		// then each cal is 10 bytes, test valid size
		int calLen = response.Length - 9;
		if (calLen != 10 * nCals)
		{
			return ThrowOrNull(StringTable.GetString(28313));
		}

		string[] cals = new string[nCals];
		for (int ii = 0; ii < nCals; ++ii)
		{
			cals[ii] = Encoding.ASCII.GetString(response, 9 + ii * 10, 10).Trim();
		}

		// Every record is decoded, but only the first one is returned.
		return cals[0];
    }

    private string? ReadMitsubishHwSwPartNumber()
    {
		string? hwPart = ReadMitsubishHwPartNumber();
		string? swPart = ReadMitsubishSwPartNumber();

		// Both reads always run. Null from either one comes from a suppressed failure and gives
		// null overall; otherwise "HW" and "SW" join as "HW-SW".
		if (null == hwPart || null == swPart)
		{
			return null;
		}

		return $"{hwPart}-{swPart}";

	}
    
    private string ReadHonda()
    {
        var result = nef.TryReadKeyedBlock(0xF181, out var response);
		
		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

        if (response.Length < 2)
        {
            return ThrowOrNull("Response data not enough bytes");
        }

        // The id comes from 0xF181 as a zero-padded ASCII string that starts at offset 0.
        var newCalId = EndianBitConverter.ReadZeroPaddedString(response, Encoding.ASCII, 0);

        // The 0xF112 read only gates the result: if it fails, the id already decoded is discarded,
        // and the failure message is raised or null is returned.
        result = nef.TryReadKeyedBlock(0xF112, out response);
		
		if (result != FaultCode.None)
			return ThrowOrNull(StringTable.GetString(27760));


		return newCalId;
    }
    
    private string ReadFordHwPartNumber()
    {
        // The three Ford reads differ only in the key: 0xF111 here, 0xF188 for software and 0xF18C
        // for serial. Each needs at least 2 bytes and decodes a zero-padded ASCII string.
        var result = nef.TryReadKeyedBlock(0xF111, out var response);
		
		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));


        if (response.Length < 2)
        {
            return ThrowOrNull("Response data not enough bytes");
        }

        var calibrationNumber = EndianBitConverter.ReadZeroPaddedString(response, Encoding.ASCII, 0);
        return calibrationNumber;
    }

    private string ReadFordSwPartNumber()
    {
        var result = nef.TryReadKeyedBlock(0xF188, out var response);
		
		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));


        if (response.Length < 2)
        {
            return ThrowOrNull("Response data not enough bytes");
        }

        var calibrationNumber = EndianBitConverter.ReadZeroPaddedString(response, Encoding.ASCII, 0);
        return calibrationNumber;
    }

    private string ReadFordSerialNumber()
    {
        var result = nef.TryReadKeyedBlock(0xF18C, out var response);
		
		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

        if (response.Length < 2)
        {
            return ThrowOrNull("Response data not enough bytes");
        }

        var calibrationNumber = EndianBitConverter.ReadZeroPaddedString(response, Encoding.ASCII, 0);
        return calibrationNumber;
    }
    
    private string ReadSSM()
    {
        // Request made of the single byte 0xBF with no data.
        var cmd = new Request(0xBF);

        var result = nef.TryExchange(cmd, out Response response);

		if (result != FaultCode.None)
			return ThrowOrNull(ProtocolHandler2.ToException(result));

		
		if (response.data.Length < 8)
		{
			return ThrowOrNull("Response data not enough bytes");
		}

		// Bytes 3 to 7 are written as decimal numbers, so bytes 0x12, 0x34, 0x56, 0x78, 0x9A give
		// "18,52,86,120,154".
		var cal = ArrayExtensions.Slice(response.data, 3, 5);

		var calStr = $"{cal[0]},{cal[1]},{cal[2]},{cal[3]},{cal[4]}";

        return calStr;
    }
    
    private string ReadToyotaAppId()
    {
        var result = nef.TryReadKeyedBlock(0xF181, out var response);
        
        if (result != FaultCode.None)
            return ThrowOrNull(ProtocolHandler2.ToException(result));

        if (response.Length < 1)
        {
            return ThrowOrNull(new InsufficientDataException());
        }

		// first byte is the number of records, the rest are records of equal size
		int recordCount = response[0];
		int dataLength = response.Length - 1;
		int recordLength = dataLength / recordCount;

		// Data that does not split evenly into the given number of records is rejected.
		if (dataLength % recordCount != 0)
		{
			return ThrowOrNull(new InsufficientDataException());
		}

		var appIds = new List<string>();
		for (int i = 0; i < recordCount; i++)
		{
			int start = 1 + recordLength * i;
			ReadOnlySpan<byte> record = response.AsSpan(start, recordLength);
			var appId = EndianBitConverter.ReadZeroPaddedString(record, Encoding.ASCII);
			appIds.Add(appId);
		}

		return string.Join('-', appIds);
    }
    
    private string ReadBmwHwPartNumber()
    {
        // Each BMW read fetches and parses 0xF101 again; nothing is shared between the three.
        var calIds = ReadBmwCalIdStrings();

		return calIds.HwPartNumber ?? ThrowOrNull("No CSW cal id returned");
    }

    private string ReadBmwBtldPartNumber()
    {
		var calIds = ReadBmwCalIdStrings();

		return calIds.BtldPartNumber ?? ThrowOrNull("No Boot ID cal id returned");
    }
    
    private string ReadBmwCalPartNumber()
    {
		var calIds = ReadBmwCalIdStrings();

		return calIds.CalPartNumber ?? ThrowOrNull("No Boot ID cal id returned");
    }
    
    private BmwInfo ReadBmwCalIdStrings()
    {
        var result = nef.TryReadKeyedBlock(0xF101, out var response);
        
        // A failed read returns an all-null BmwInfo instead of throwing, so the caller's ?? uses
        // ThrowOrNull to choose between null and an exception.
        if (result != FaultCode.None)
            return BmwInfo.Empty;

        return ParseBmwCalibrationResponse(response);
    }

    private BmwInfo ParseBmwCalibrationResponse(byte[] response)
    {
        var ret = default(BmwInfo);
        
        // Records start at offset 17 and are 8 bytes each: a type byte, a big-endian 32-bit value,
        // then three single bytes, all formatted together into one string.
        int addr = 17;
        
        
        while (addr < response.Length)
        {
            var type = response[addr];
            
            var length = EndianBitConverter.ToUInt32(response, Endian.Big, addr + 1);
            var crfId = response[addr + 5];
            var functionalAddress = response[addr + 6];
            var responseAddress = response[addr + 7];
            var calId = string.Format(StringTable.GetString(20781), length, crfId, functionalAddress, responseAddress);
            // Type 7 and unlisted types are skipped, and a later record of the same type
            // overwrites an earlier one.
            switch (type)
            {
                case 1:
                    ret.HwPartNumber = calId;
                    break;
                case 5:
                    ret.Version = calId;
                    break;
                case 6:
                    ret.BtldPartNumber = calId;
                    break;
                case 7:
                    break;
                case 8:
                    // The first type-8 record goes to CalPartNumberAlt and later ones go to
                    // CalPartNumber; a type-13 record also sets CalPartNumber, so the last of
                    // these wins.
                    if (ret.CalPartNumberAlt == null)
                    {
                        ret.CalPartNumberAlt = calId;
                        break;
                    }
                    ret.CalPartNumber = calId;
                    break;
                case 13:
                    ret.CalPartNumber = calId;
                    break;
            }

            addr += 8;
        }

        return ret;
    }

    struct BmwInfo
    {
        public string HwPartNumber;
        public string BtldPartNumber;
        public string CalPartNumberAlt;
        public string CalPartNumber;
        public string Version;

        /// <summary>
        /// Same as default: every field is null.
        /// </summary>
        public static BmwInfo Empty
        {
            get { return default(BmwInfo); }
        }
    }
    
    
    
    private string ReadVolkswagen()
    {
        var partNumber = ReadVolkswagenPartNumber();
        if (partNumber == null)
            return null;

        var softwareVersion = ReadVolkswagenSoftwareVersion();
        if (softwareVersion == null)
            return null;

        // Spaces in the part number become underscores, and a table string separates it from the
        // software version.
        return partNumber.Replace(' ', '_') + StringTable.GetString(20915) + softwareVersion;
    }

    /// <summary>
    /// Returns null when SuppressErrors is set and otherwise wraps the message in a plain
    /// Exception. The string? return lets callers write return ThrowOrNull(...).
    /// </summary>
    private string? ThrowOrNull(string message)
    {
        if (SuppressErrors)
        {
            return null;
        }
        
        throw new Exception(message);
    }

	/// <summary>
	/// Makes the same choice, but throws the given exception itself so that its type reaches the
	/// caller.
	/// </summary>
	private string? ThrowOrNull(Exception ex)
	{
		if (SuppressErrors)
		{
			return null;
		}

		throw ex;
	}
}
