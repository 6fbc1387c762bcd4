/// <summary>
/// Byte values for request services, negative reply codes, sessions, identifiers and flags used
/// when building and checking messages.
/// </summary>
internal class ProtocolConstants
{
	public const byte Service01 = 1;

	public const byte Service02 = 2;

	public const byte Service03 = 3;

	public const byte Service04 = 4;

	public const byte Service05 = 5;

	public const byte Service06 = 6;

	public const byte Service07 = 7;

	public const byte Service08 = 8;

	public const byte Service09 = 9;

	public const byte Service0A = 10;

	public const byte Service10 = 16;

	public const byte Service11 = 17;

	public const byte Service12 = 18;

	public const byte Service13 = 19;

	public const byte Service14 = 20;

	public const byte Service17 = 23;

	public const byte Service18 = 24;

	public const byte Service19 = 25;

	public const byte Service1A = 26;

	public const byte Service20 = 32;

	public const byte Service21 = 33;

	public const byte Service22 = 34;

	public const byte ServiceA2 = 162;

	public const byte Service23 = 35;

	public const byte Service24 = 36;

	public const byte Service25 = 37;

	public const byte ServiceA5 = 165;

	public const byte Service26 = 38;

	public const byte Service27 = 39;

	public const byte Service28 = 40;

	public const byte Service2A = 42;

	public const byte Service2C = 44;

	public const byte Service2E = 46;

	public const byte Service2F = 47;

	public const byte Service30 = 48;

	public const byte Service31 = 49;

	public const byte ServiceB1 = 177;

	public const byte Service32 = 50;

	public const byte Service33 = 51;

	public const byte Service34 = 52;

	public const byte Service35 = 53;

	public const byte Service36 = 54;

	public const byte ServiceB6 = 182;

	public const byte Service37 = 55;

	public const byte Service38 = 56;

	public const byte Service39 = 57;

	public const byte Service3A = 58;

	public const byte Service3B = 59;

	public const byte Service3D = 61;

	public const byte Service3E = 62;

	public const byte Service3F = 63;

	public const byte ServiceBF = 191;

	public const byte Service81 = 129;

	public const byte Service82 = 130;

	public const byte Service83 = 131;

	public const byte Service84 = 132;

	public const byte Service85 = 133;

	public const byte Service86 = 134;

	public const byte Service87 = 135;

	public const byte Nrc10 = 16;

	public const byte Nrc11 = 17;

	public const byte Nrc12 = 18;

	public const byte Nrc13 = 19;

	public const byte Nrc14 = 20;

	public const byte Nrc21 = 33;

	public const byte Nrc22 = 34;

	public const byte Nrc23 = 35;

	public const byte Nrc24 = 36;

	public const byte Nrc25 = 37;

	public const byte Nrc26 = 38;

	public const byte Nrc31 = 49;

	public const byte Nrc33 = 51;

	public const byte Nrc35 = 53;

	public const byte Nrc36 = 54;

	public const byte Nrc37 = 55;

	public const byte Nrc40 = 64;

	public const byte Nrc41 = 65;

	public const byte Nrc42 = 66;

	public const byte Nrc43 = 67;

	public const byte Nrc50 = 80;

	public const byte Nrc51 = 81;

	public const byte Nrc52 = 82;

	public const byte Nrc53 = 83;

	public const byte Nrc70 = 112;

	public const byte Nrc71 = 113;

	public const byte Nrc72 = 114;

	public const byte Nrc73 = 115;

	public const byte Nrc74 = 116;

	public const byte Nrc75 = 117;

	public const byte Nrc76 = 118;

	public const byte Nrc77 = 119;

	public const byte Nrc78 = 120;

	public const byte Nrc79 = 121;

	public const byte Nrc7E = 126;

	public const byte Nrc7F = 127;

	public const byte Nrc80 = 128;

	public const byte Nrc81 = 129;

	public const byte Nrc82 = 130;

	public const byte Nrc83 = 131;

	public const byte Nrc84 = 132;

	public const byte Nrc85 = 133;

	public const byte Nrc86 = 134;

	public const byte Nrc87 = 135;

	public const byte Nrc88 = 136;

	public const byte Nrc89 = 137;

	public const byte Nrc8A = 138;

	public const byte Nrc8B = 139;

	public const byte Nrc8C = 140;

	public const byte Nrc8D = 141;

	public const byte Nrc8F = 143;

	public const byte Nrc90 = 144;

	public const byte Nrc91 = 145;

	public const byte Nrc92 = 146;

	public const byte Nrc93 = 147;

	/// <summary>
	/// A positive reply carries the request's service byte plus this offset. For example, request
	/// 0x09 is answered with 0x49.
	/// </summary>
	public const byte PositiveResponseOffset = 64;

	/// <summary>
	/// A reply starting with this byte is negative. Its code is then looked up in ResultCodes.
	/// </summary>
	public const byte NegativeResponse = 127;

	public const byte Session01 = 1;

	public const byte Session02 = 2;

	public const byte Session03 = 3;

	public const byte Session04 = 4;

	public const byte Session81 = 129;

	public const byte Session82 = 130;

	public const byte Session85 = 133;

	public const byte Session86 = 134;

	public const byte Session87 = 135;

	public const byte Identifier01 = 1;

	public const byte Identifier02 = 2;

	public const byte Identifier03 = 3;

	public const byte Identifier04 = 4;

	public const byte Identifier05 = 5;

	public const byte Identifier80 = 128;

	public const byte Identifier87 = 135;

	public const byte Identifier88 = 136;

	public const byte Identifier89 = 137;

	public const byte Identifier8A = 138;

	public const byte Identifier8B = 139;

	public const byte Identifier8C = 140;

	public const byte Identifier90 = 144;

	public const byte Identifier91 = 145;

	public const byte Identifier92 = 146;

	public const byte Identifier93 = 147;

	public const byte Identifier94 = 148;

	public const byte Identifier95 = 149;

	public const byte Identifier96 = 150;

	public const byte Identifier97 = 151;

	public const byte Identifier98 = 152;

	public const byte Identifier99 = 153;

	public const byte Identifier9A = 154;

	public const byte Identifier9B = 155;

	public const byte Identifier9C = 156;

	public const byte Identifier9D = 157;

	public const byte IdentifierB0 = 176;

	public const byte Option1 = 1;

	public const byte Option2 = 2;

	public const byte Option3 = 3;

	public const byte Option4 = 4;

	public const byte Option5 = 5;

	public const byte Option6 = 6;

	/// <summary>
	/// These four values differ only in the top two bits of a 16-bit code: 0x0000, 0x4000, 0x8000
	/// and 0xC000.
	/// </summary>
	public const ushort DtcTypePowertrain = 0;

	public const ushort DtcTypeChassis = 16384;

	public const ushort DtcTypeBody = 32768;

	public const ushort DtcTypeNetwork = 49152;

	/// <summary>
	/// Keeps the high byte of a 16-bit code. For example, 0x4123 masked gives 0x4100.
	/// </summary>
	public const ushort DtcHighByteMask = 65280;

	public const byte Parameter01 = 1;

	public const byte Parameter02 = 2;

	public const byte Parameter03 = 3;

	public const byte Parameter04 = 4;

	public const byte Parameter05 = 5;

	public const byte Parameter06 = 6;

	public const byte Parameter07 = 7;

	public const byte Parameter08 = 8;

	public const byte Parameter09 = 9;

	public const byte Parameter10 = 10;

	public const byte Parameter11 = 11;

	public const byte Parameter12 = 12;

	public const byte Parameter13 = 13;

	public const byte Parameter14 = 14;

	public const byte Parameter15 = 15;

	public const byte Parameter16 = 16;

	public const byte Parameter17 = 17;

	public const byte Parameter18 = 18;

	public const byte Parameter19 = 19;

	public const byte Parameter20 = 20;

	public const byte Parameter21 = 21;

	public const byte Parameter22 = 22;

	public const byte Parameter23 = 23;

	public const byte Parameter24 = 24;

	public const byte Parameter25 = 25;

	public const byte Marker42 = 66;

	public const byte Marker55 = 85;

	public const byte FlagNone = 0;

	public const byte Flag01 = 1;

	public const byte Flag02 = 2;

	public const byte Flag04 = 4;

	public const byte Flag08 = 8;

	public const byte Flag10 = 16;

	public const byte Flag20 = 32;

	public const byte Flag40 = 64;

	public const byte Flag80 = 128;

	/// <summary>
	/// Also used by SlotStore as the fill byte marking a string-table entry as unset.
	/// </summary>
	public const byte FlagAll = 255;

	public const byte Level0 = 0;

	public const byte Level1 = 1;

	public const byte Level2 = 2;

	public const byte Level3 = 3;

	public const byte Level4 = 4;

	/// <summary>
	/// Indexed directly by the negative reply code byte. For example, index 16 (Nrc10) gives Fault4
	/// and index 33 (Nrc21) gives Fault9. Codes without a specific fault map to Fault3. The table
	/// has 129 entries, so a code above 128 used as an index throws IndexOutOfRangeException.
	/// Entries must stay in code order, because inserting or removing one shifts every later
	/// mapping.
	/// </summary>
	public static readonly FaultCode[] ResultCodes = new FaultCode[]
	{
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault4,
		FaultCode.Fault5,
		FaultCode.Fault6,
		FaultCode.Fault7,
		FaultCode.Fault8,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault9,
		FaultCode.Fault10,
		FaultCode.Fault11,
		FaultCode.Fault12,
		FaultCode.Fault13,
		FaultCode.Fault14,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault15,
		FaultCode.Fault3,
		FaultCode.Fault16,
		FaultCode.Fault3,
		FaultCode.Fault17,
		FaultCode.Fault18,
		FaultCode.Fault19,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault20,
		FaultCode.Fault21,
		FaultCode.Fault22,
		FaultCode.Fault23,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault24,
		FaultCode.Fault25,
		FaultCode.Fault26,
		FaultCode.Fault27,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault28,
		FaultCode.Fault29,
		FaultCode.Fault30,
		FaultCode.Fault31,
		FaultCode.Fault32,
		FaultCode.Fault33,
		FaultCode.Fault34,
		FaultCode.Fault35,
		FaultCode.Fault36,
		FaultCode.Fault37,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault3,
		FaultCode.Fault38,
		FaultCode.Fault39,
		FaultCode.Fault39
	};
}
