/*
 * Reads calibration and part identifiers from an ECU through a ProtocolSession, picking a
 * manufacturer-specific read routine from the requested CalibrationIdType and the ECU kind given
 * at construction. GetAsString is the entry point: when CacheEnabled is set it first consults a
 * static cache shared by every reader, then dispatches to a routine and appends any non-null
 * result to that cache. Each routine sends one or more requests, checks the status code and reply
 * length, and decodes the reply as ASCII text or hex digits. Failures go through ThrowOrNull,
 * which returns null when SuppressErrors is set and throws otherwise. The Drabetix reads wrap
 * their request between a 0xc0 write and a closing 0x81 write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvbeFen;

using CalId = EvbeFen.CalibrationIdType;
using EcuType = EvbeFen.EcuType;

class CalibrationIdReader
{
    /// <summary>
    /// Every request goes through this session; the reader keeps the caller's instance rather than
    /// opening its own.
    /// </summary>
    ProtocolSession parser;
    EcuType ecuType;

    /// <summary>
    /// Only the lookup in GetAsString depends on this flag; any non-null result is added to the
    /// cache whether or not it is set.
    /// </summary>
    public bool CacheEnabled { get; set; } = false;
    /// <summary>
    /// When true, failed reads return null instead of throwing, but unsupported id types and the
    /// BCM Drabetix case still throw.
    /// </summary>
    public bool SuppressErrors { get; set; } = false;

    public CalibrationIdReader(ProtocolSession session, EcuType ecu)
    {
        parser = session;
        ecuType = ecu;
    }

    public string GetAsString(CalibrationIdType t)
    {
			if (CacheEnabled)
			{
				var existing = LookupCachedId(t);
				if (existing != null)
					return existing;
			}

        string result = null;

        switch (t)
        {
            case CalId.ObdStandard:
                result = this.GetStandardId();
										break;
            case CalId.ObdStandardFirst6:
                result = this.GetStandardId(6);
                break;
            case CalId.DrabetixPartNumber:
                // The Drabetix read depends on the ECU kind, and any kind other than Ecm or Tcm
                // throws even when SuppressErrors is set.
                if (ecuType == EcuType.Ecm)
                    result = this.GetDrabetixPartNumberEcm();
                else if (ecuType == EcuType.Tcm)
                    result = this.GetDrabetixPartNumberTcm();
                else
                    throw new Exception("GetDrabetixPartNumber does not work on BCM");
                break;
            case CalId.MitsubishiHwPartNumber:
                result = this.GetMitsubishiHardwarePartNumber();
                break;
            case CalId.MitsubishiHwSwPartNumber:
                result = this.GetMitsubishiHardwareSoftwarePartNumber();
                break;
            case CalId.Honda:
                result = this.GetHondaPartNumber();
                break;
            case CalId.FordHwPartNumber:
                result = this.GetFordHardwarePartNumber();
                break;
            case CalId.FordSwPartNumber:
                result = GetFordSoftwarePartNumber();
                break;
            case CalId.FordSerialNumber:
                result = this.GetFordSerialNumber();
                break;
            case CalId.SSM:
                result = GetSsmActualId();
                break;
            case CalId.BmwHwPartNumber:
                result = this.GetBmwHardwarePartNumber();
                break;
            case CalId.BmwCalPartNumber:
                result = GetBmwCalibrationPartNumber();
                break;
            case CalId.Volkswagen:
                result = GetVolkswagenPartNumber();
                break;
            default:
                // This throw ignores SuppressErrors, so an id type without a case here always
                // raises.
                throw new Exception("Calibration Id read not supported");
        }

        // Null results are not stored, so a failed read is tried again on the next call. With
        // caching off, repeated reads add duplicate entries, and a later lookup returns the
        // earliest one.
        if (result != null)
				{
					AddToCache(t, result);
				}

        return result;
    }

		/// <summary>
		/// One cached value, keyed by ECU kind and id type only, so two sessions to ECUs of the
		/// same kind share entries.
		/// </summary>
		class CalibrationEntry
		{
			public EcuType Ecu { get; set; }
			public CalibrationIdType CalibrationIdType { get; set; }
			public string Value { get; set; }
		}

		/// <summary>
		/// Static, so it is shared by every reader in the process; each access locks the list
		/// itself.
		/// </summary>
		static List<CalibrationEntry> cache = new List<CalibrationEntry>();
		public static void ClearCache()
		{
			lock(cache)
			{
				cache.Clear();
			}
		}

		/// <summary>
		/// Linear scan; the first entry matching both the ECU kind and the id type wins, otherwise
		/// null.
		/// </summary>
		public string LookupCachedId(CalibrationIdType type)
		{
			lock(cache)
			{
				foreach (var e in cache)
				{
					if (e.Ecu != ecuType)
						continue;
					if (e.CalibrationIdType != type)
						continue;
					return e.Value;
				}

				return null;
			}
		}

		void AddToCache(CalibrationIdType type, string value)
		{
			lock(cache)
				cache.Add(
					new CalibrationEntry
		  	  {
						Ecu = ecuType,
						CalibrationIdType = type,
						Value = value
					}
				);
		}

		/// <summary>
		/// Only the first string the session returns is used. A length of -1 keeps it whole;
		/// otherwise it is cut to at most that many characters, e.g. 6 turns "ABCDEFGH" into
		/// "ABCDEF" but leaves "ABC" unchanged because of Math.Min.
		/// </summary>
		string GetStandardId(int length = -1)
		{
        string[] ids;
        var status = parser.ReadStrings(out ids);
        if (status != 0)
            return ThrowOrNull(ProtocolSession.CreateError(status));

        var id = ids[0];
        if (length != -1)
            id = id.Substring(0, Math.Min(length, id.Length));

        return id;
    }

    string GetFordSerialNumber()
    {
			byte[] data;
			var status = parser.ReadWord(0xf18c, out data);
			if (status != 0)
				return this.ThrowOrNull(ProtocolSession.CreateError(status));

			// Fewer than two bytes counts as an empty answer. The Ford hardware and software reads
			// below follow the same pattern and differ only in the identifier passed to ReadWord.
			if (data.Length < 2)
				return ThrowOrNull("ECU returned an empty serial number");

			return EndianConverter.ReadFixedString(data, Encoding.ASCII, 0);
    }

    string GetFordHardwarePartNumber()
    {
			byte[] data;
			var status = parser.ReadWord(0xf111, out data);
			if (status != 0)
				return this.ThrowOrNull(ProtocolSession.CreateError(status));

			if (data.Length < 2)
				return ThrowOrNull("ECU returned an empty hardware part number");

			return EndianConverter.ReadFixedString(data, Encoding.ASCII, 0);
    }

    string GetFordSoftwarePartNumber()
    {
			byte[] data;
			var status = parser.ReadWord(0xf188, out data);
			if (status != 0)
				return this.ThrowOrNull(ProtocolSession.CreateError(status));

			if (data.Length < 2)
				return ThrowOrNull("ECU returned an empty software part number");

			return EndianConverter.ReadFixedString(data, Encoding.ASCII, 0);
    }

    string GetDrabetixPartNumberEcm()
    {
        // If this opening write fails, the try block is never entered, so no closing 0x81 write is
        // sent.
        var status = parser.WriteValue16(0xc0);
        if (status != 0)
            return ThrowOrNull(ProtocolSession.CreateError(status));

        try
        {
            byte[] data;
            status = parser.ReadValue33(0x10, out data);
            if (status != 0)
            {
                // Same effect as ThrowOrNull, written inline.
                if (SuppressErrors)
                    return null;
                throw ProtocolSession.CreateError(status);
            }

            if (data.Length < 11)
                return ThrowOrNull("Invalid response received from ECU");

            var calibrationIds = ArrayExtensions.Slice(data, 1, 10);

            // A zero byte anywhere in the ten returns null even when SuppressErrors is false.
            // Example: "2860012345" splits into "28600" and "12345", and "12345" is returned.
            if (ArrayExtensions.ContainsByte(calibrationIds, 0))
                return null;

            var id = Encoding.ASCII.GetString(calibrationIds);
            var first5 = id.Substring(0, 5);
            var second5 = id.Substring(5, 5);

            // Drabetix ECM reply: byte 0 is skipped and bytes 1-10 hold two 5-character ids. When
            // the first is "28600" and the second differs, the second is returned; otherwise the
            // first.
            return first5 == "28600" && second5 != "28600" ? second5 : first5;
        }
        finally
        {
            // Runs on every exit after a successful 0xc0 write, including returns and exceptions;
            // its status is ignored.
            parser.WriteValue16(0x81);
        }
    }

    string GetDrabetixPartNumberTcm()
    {
			var status = parser.WriteValue16(0xc0);
			if (status != 0)
				return ThrowOrNull(ProtocolSession.CreateError(status));

			try
			{
				byte[] data;
				status = parser.ReadValue33(0x83, out data);
				if (status != 0)
					return ThrowOrNull(ProtocolSession.CreateError(status));

				// The TCM id is the first 7 bytes. As in the ECM read, the finally block sends the
				// closing 0x81 write.
				if (data.Length < 7)
					return ThrowOrNull("Invalid response received from ECU");

				var calibrationIds = ArrayExtensions.Slice(data, 0, 7);
				// As in the ECM read, a zero byte gives null without going through ThrowOrNull.
				if (ArrayExtensions.ContainsByte(calibrationIds, 0))
					return null;

				return Encoding.ASCII.GetString(calibrationIds);
			}
			finally
			{
				parser.WriteValue16(0x81);
			}
    }

    string GetMitsubishiHardwarePartNumber()
    {
			byte[] data;
			var status = parser.ReadValue26(0x87, out data);
			if (status != 0)
				return ThrowOrNull(ProtocolSession.CreateError(status));

			// The reply must be exactly 20 bytes; characters 10 to 19 are decoded and trimmed.
			if (data.Length != 20)
				return ThrowOrNull("Invalid hardware part number length received from ECU");

			return Encoding.ASCII.GetString(data, 10, 10).Trim();
    }

    string GetMitsubishiSoftwarePartNumber()
    {
			byte[] data;
			var status = parser.ReadValue26(0x9c, out data);
			if (status != 0)
				return ThrowOrNull(ProtocolSession.CreateError(status));

			if (data.Length < 1)
				return this.ThrowOrNull("Software part number requires more than one frame");

			// The first byte counts 10-byte records that begin at offset 9, so the length must
			// equal 9 + 10 × count, e.g. 29 bytes for a count of 2. Every record is decoded, but
			// only the first is returned, and all three checks share one message.
			int count = data[0];
			if (count == 0)
				return this.ThrowOrNull("Software part number requires more than one frame");

			if (data.Length - 9 != 10 * count)
				return this.ThrowOrNull("Software part number requires more than one frame");

			var numbers = new string[count];
			for (int i = 0; i < count; i++)
				numbers[i] = Encoding.ASCII.GetString(data, 9 + i * 10, 10).Trim();

			return numbers[0];
    }

    string GetMitsubishiHardwareSoftwarePartNumber()
    {
			// Both reads always run, even when the first returns null under SuppressErrors; the
			// two values are joined with a space.
			var rhw = GetMitsubishiHardwarePartNumber();
			string rsw = GetMitsubishiSoftwarePartNumber();
			if (rhw == null || rsw == null)
				return null;

			var str = rhw + " " + rsw;
			return str;
    }

    string GetHondaPartNumber()
    {
			byte[] data;
			var status = parser.ReadWord(0xf181, out data);
			if (status != 0)
				return this.ThrowOrNull(ProtocolSession.CreateError(status));

			if (data.Length < 2)
				return ThrowOrNull("Invalid response length received from ECU");

			var partNumber = EndianConverter.ReadFixedString(data, Encoding.ASCII, 0);

			// The second reply is discarded, but a failed second read fails the whole call and
			// drops the part number already read.
			byte[] data2;
			if (parser.ReadWord(0xf112, out data2) != 0)
				return ThrowOrNull("Second query failed");

			return partNumber;
    }

    string GetSsmActualId()
    {
			Reply reply;
			var status = parser.SendAndReceive(new Request(0xbf), out reply);
			if (status != 0)
				return ThrowOrNull(ProtocolSession.CreateError(status));

			// At least eight payload bytes are required. The five bytes sliced from offset 3
			// become ten uppercase hex digits, e.g. 0x12 0x34 0x56 0x78 0x9A gives "123456789A".
			if (reply.Payload.Length < 8)
				return ThrowOrNull("Invalid SSM response length received from ECU");

			var id = ArrayExtensions.Slice(reply.Payload, 3, 5);
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}", id[0], id[1], id[2], id[3], id[4]);
    }

    string GetBmwHardwarePartNumber()
    {
			// A failed read yields empty info, so the session's status is lost and only "No HW" is
			// reported. The calibration-number read below issues its own separate request.
			var calid = GetBmwCalibrationIds();
			if (calid.PartNumber == null)
				return this.ThrowOrNull("No HW");
			return calid.PartNumber;
    }

    string GetBmwCalibrationPartNumber()
    {
			var calid = GetBmwCalibrationIds();
			if (calid.Version == null)
				return this.ThrowOrNull("No HW");
			return calid.Version;
    }

		/// <summary>
		/// Each field stays null unless a matching entry in the reply sets it.
		/// </summary>
		struct EcuInfo2
		{
			public string PartNumber;
			public string SoftwareNumber;
			public string DiagnosticCode;
			public string Version;
			public string SerialNumber;
			/// <summary>
			/// Returns a new, all-null value on each access.
			/// </summary>
			public static EcuInfo2 Empty { get { return new EcuInfo2(); } }
		}

		EcuInfo2 GetBmwCalibrationIds()
		{
			byte[] data;
			if (parser.ReadWord(0xf101, out data) != 0)
				return EcuInfo2.Empty;

			return ParseBmwCalibrationIds(data);
		}

		EcuInfo2 ParseBmwCalibrationIds(byte[] data)
		{
			var calId = new EcuInfo2();

			// Entries start at byte 17 and are 8 bytes each: a kind byte, a big-endian 32-bit id,
			// then major, minor and patch bytes. A trailing partial entry is ignored.
			for (int offset = 17; offset + 8 <= data.Length; offset += 8)
			{
				byte kind = data[offset];
				uint id = EndianConverter.ReadUInt32Alt(data, Endian.Big, offset + 1);
				byte major = data[offset + 5];
				byte minor = data[offset + 6];
				byte patch = data[offset + 7];
				// Example: id 0x00001234 with major 1, minor 2 and patch 10 gives
				// "00001234_001_002_010".
				var value = string.Format("{0:X8}_{1:D3}_{2:D3}_{3:D3}", id, major, minor, patch);

				switch (kind)
				{
					case 1:
						calId.PartNumber = value;
						break;
					case 5:
						calId.SerialNumber = value;
						break;
					case 6:
						calId.SoftwareNumber = value;
						break;
					// The first kind-8 entry fills DiagnosticCode and any later one fills Version.
					// Kind 13 also writes Version, so whichever comes last in the reply wins.
					case 8:
						if (calId.DiagnosticCode == null)
							calId.DiagnosticCode = value;
						else
							calId.Version = value;
						break;
					case 13:
						calId.Version = value;
						break;
				}
			}

			return calId;
		}

		string GetVolkswagenCalibration()
		{
			byte[] data;
			var status = parser.ReadWord(0xf187, out data);
			if (status != 0)
				return ThrowOrNull(ProtocolSession.CreateError(status));

			// The whole reply is decoded without a length check, so an empty reply gives an empty
			// string rather than an error.
			var code = Encoding.ASCII.GetString(data);
			return code;
		}

		string GetVolkswagenSoftware()
		{
			byte[] data;
			var status = parser.ReadWord(0xf189, out data);
			if (status != 0)
				return ThrowOrNull(ProtocolSession.CreateError(status));

			var version = Encoding.ASCII.GetString(data);
			return version;
		}

    string GetVolkswagenPartNumber()
    {
			var first = GetVolkswagenCalibration();
			var second = GetVolkswagenSoftware();
			if (first == null || second == null)
				return null;

			// Spaces in the calibration code become underscores before the software value is
			// appended, e.g. "ABC 123" and "0001" give "ABC_123_0001".
			return first.Replace(' ', '_') + "_" + second;
		}

		/// <summary>
		/// Shared error path for every read routine: it returns null when SuppressErrors is set,
		/// otherwise it throws a new exception carrying the message.
		/// </summary>
		string ThrowOrNull(string desc)
		{
			if (this.SuppressErrors)
				return null;
			throw new Exception(desc);
		}

		/// <summary>
		/// Same rule for session errors, except that the exception built from the status code is
		/// thrown as it is.
		/// </summary>
		string ThrowOrNull(Exception ex)
		{
			if (this.SuppressErrors)
				return null;
			throw ex;
		}
}
