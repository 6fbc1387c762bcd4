/*
 * Resolves numeric codes to message text. Each public field holds one string fetched from
 * StringTable once, when the type initializes, and the static constructor indexes those fields by
 * code in a dictionary that GetMessage reads. Field names carry the decimal form of their hex key,
 * so Message256 answers code 0x100 and Message4354 answers 0x1102. Several codes share one field,
 * so different codes can return the same text. A code missing from the table makes GetMessage
 * throw rather than return null or a default.
 */
using System;

/// <summary>
/// All state is static and is only read after type initialization, so the class has no setup call
/// and no instances.
/// </summary>
static class ErrorMessages
{

	/// <summary>
	/// C# runs every static field initializer, in textual order, before the static constructor
	/// body, so all of these fields are already set when the dictionary below is built from them.
	/// </summary>
	public static readonly string Message256 = StringTable.GetString(0xFF95);
	public static readonly string Message257 = (StringTable.GetString(0xE8CC));
	public static readonly string Message12547 = (StringTable.GetString(0xE8FB));
	public static readonly string Message4354 = (StringTable.GetString(0xE8E6));
	public static readonly string Message4355 = (StringTable.GetString(0xE79A));
	public static readonly string Message512 = (StringTable.GetString(0xE7A6));
	public static readonly string Message513 = (StringTable.GetString(0xE7DA));
	public static readonly string Message514 = (StringTable.GetString(0xE7F2));
	public static readonly string Message515 = (StringTable.GetString(0xE68C));
	public static readonly string Message516 = (StringTable.GetString(0xE680));
	public static readonly string Message517 = (StringTable.GetString(0xFEC7));
	public static readonly string Message4609 = (StringTable.GetString(0xFD52));
	public static readonly string Message4625 = (StringTable.GetString(0xFD7A));
	public static readonly string Message4657 = (StringTable.GetString(0xFC9A));
	public static readonly string Message4643 = (StringTable.GetString(0xE348));
	public static readonly string Message4610 = (StringTable.GetString(0xE360));
	public static readonly string Message4611 = (StringTable.GetString(0xEE1A));
	public static readonly string Message4356 = (StringTable.GetString(0xEE02));
	public static readonly string Message4357 = (StringTable.GetString(0xEE28));
	public static readonly string Message8706 = (StringTable.GetString(0xFFAF));
	public static readonly string Message8707 = (StringTable.GetString(0xFE99));
	public static readonly string Message8708 = (StringTable.GetString(0xFFDD));
	public static readonly string SpareMessage = (StringTable.GetString(0xE6AC));
	public static readonly string Message8723 = (StringTable.GetString(0xE6E5));
	public static readonly string Message12801 = (StringTable.GetString(0xE545));
	public static readonly string Message12803 = (StringTable.GetString(0xEA81));
	public static readonly string Message16897 = (StringTable.GetString(0xE927));
	public static readonly string Message16913 = (StringTable.GetString(0xE992));
	public static readonly string Message16898 = (StringTable.GetString(0xE3B3));
	public static readonly string Message16901 = (StringTable.GetString(0xE3D6));
	public static readonly string Message16899 = (StringTable.GetString(0xE200));
	public static readonly string Message16900 = (StringTable.GetString(0xFD62));
	public static readonly string Message20995 = (StringTable.GetString(0xFD84));
	public static readonly string Message25089 = (StringTable.GetString(0xFD96));
	public static readonly string Message29186 = (StringTable.GetString(0xE1C5));
	public static readonly string Message37376 = (StringTable.GetString(0xE05E));
	public static readonly string Message37377 = (StringTable.GetString(0xE043));
	public static readonly string Message37378 = (StringTable.GetString(0xE9BC));
	public static readonly string Message4673 = (StringTable.GetString(0xE9DC));
	public static readonly string Message16902 = (StringTable.GetString(0xE89C));
	public static readonly string Message37379 = (StringTable.GetString(0xE5A9));
	public static readonly string Message37380 = (StringTable.GetString(0xE5CE));
	public static readonly string Message37408 = (StringTable.GetString(0xE4C3));
	public static readonly string Message37409 = (StringTable.GetString(0xFDB1));
	public static readonly string Message37410 = (StringTable.GetString(0xFC04));
	public static readonly string Message41473 = (StringTable.GetString(0xFC46));
	public static readonly string Message41474 = (StringTable.GetString(0xE245));
	public static readonly string Message41476 = (StringTable.GetString(0xE297));
	public static readonly string Message29185 = (StringTable.GetString(0xE186));
	public static readonly string Message29440 = (StringTable.GetString(0xE0BA));
	public static readonly string Message21248 = (StringTable.GetString(0xE770));
	public static readonly string Message768 = (StringTable.GetString(0xE764));
	public static readonly string Message4866 = (StringTable.GetString(0xEB0E));
	public static readonly string Message33280 = (StringTable.GetString(0xEA18));
	public static readonly string Message33282 = (StringTable.GetString(0xEA68));
	public static readonly string Message33283 = (StringTable.GetString(0xEEB8));
 

	/// <summary>
	/// Keyed by the full 32-bit code; it is filled once in the static constructor and only read
	/// afterwards, through GetMessage.
	/// </summary>
	static System.Collections.Generic.Dictionary<uint, string> messages;
	 
		 


	/// <summary>
	/// The lookup is an exact key match with no masking or range fallback, so a code such as 0x1204
	/// does not fall back to 0x1200 or any neighbouring entry. An unknown code throws a plain
	/// Exception whose text also comes from StringTable.
	/// </summary>
	public static string GetMessage(uint code)
	{
		string result;
 
		if (!messages.TryGetValue(code, out result))
			throw new Exception(StringTable.GetString(0xFF26));

		return result;
	}

	/// <summary>
	/// Runs once, before the first use of any member, and after the field initializers above have
	/// run.
	/// </summary>
	static ErrorMessages()
	{
		// The collection initializer calls Add for each pair. If a key appeared twice, Add would
		// throw and the type would fail to initialize, making every field and GetMessage unusable,
		// so each new code must be unique. Values may repeat: 0x1202, 0x1212 and 0x1232 all map to
		// Message4610; 0x201, 0x1221 and 0x1222 all map to Message513; and 0x1241 to 0x1243 all
		// map to Message4673.
		messages = new System.Collections.Generic.Dictionary<uint, string> {
			{ (0x100 )  ,	ErrorMessages .Message256},
			{ (0x101 )  , 	ErrorMessages .Message257},{ (0x300 )  ,	ErrorMessages .Message768},{ (0x3103 )  ,	ErrorMessages .Message12547},
			{ (0x200 )  ,	ErrorMessages .Message512},{ (0x201 )  , 	ErrorMessages .Message513},{ (0x202 )  , 	ErrorMessages .Message514},{ (0x203 )  , 	ErrorMessages .Message515},
			{ (0x204 )  ,	ErrorMessages .Message516},{ (0x205 )  , 	ErrorMessages .Message517},{ (0x1102 )  , 	ErrorMessages .Message4354},{ (0x1103 )  , 	ErrorMessages .Message4355},
			{ (0x1104 )  ,	ErrorMessages .Message4356},{ (0x1105 )  , 	ErrorMessages .Message4357},
			{ (0x1201 )  ,	ErrorMessages .Message4609},{ (0x1202 )  , 	ErrorMessages .Message4610},{ (0x1203 )  , 	ErrorMessages .Message4611},
			{ (0x1211 )  , 	ErrorMessages .Message4625},{ (0x1212 )  , 	ErrorMessages .Message4610},{ (0x1213 )  , 	ErrorMessages .Message4611},
			{ (0x1221 )  , 	ErrorMessages .Message513},{ (0x1222 )  ,	ErrorMessages .Message513},{ (0x1223 )  , 	ErrorMessages .Message4643},
			{ (0x1231 )  ,	ErrorMessages .Message4657},{ (0x1232 )  , 	ErrorMessages .Message4610},{ (0x1233 )  , 	ErrorMessages .Message4611},
			{ (0x1241 )  , 	ErrorMessages .Message4673},{ (0x1242 )  , 	ErrorMessages .Message4673},{ (0x1243 )  , 	ErrorMessages .Message4673},
			{ (0x1302 )  , 	ErrorMessages .Message4866},
			{ (0x2202 )  ,	ErrorMessages .Message8706},{ (0x2203 )  ,	ErrorMessages .Message8707},{ (0x2204 )  , 	ErrorMessages .Message8708},{ (0x2212 )  , 	ErrorMessages .Message8706},
			{ (0x2213 )  ,	ErrorMessages .Message8723},
			{ (0x3201 )  , 	ErrorMessages .Message12801},{ (0x3203 )  , 	ErrorMessages .Message12803},
			{ (0x4201 )  , 	ErrorMessages .Message16897},
			{ (0x4211 )  , 	ErrorMessages .Message16913},
			{ (0x4202 )  , 	ErrorMessages .Message16898},{ (0x4203 )  , 	ErrorMessages .Message16899},
			{ (0x4204 )  , 	ErrorMessages .Message16900},{ (0x4205 )  ,	ErrorMessages .Message16901},{ (0x4206 )  , 	ErrorMessages .Message16902},
			{ (0x5203 )  , 	ErrorMessages .Message20995},
			{ (0x6201 )  , 	ErrorMessages .Message25089},
			{ (0x7201 )  ,	ErrorMessages .Message29185},{ (0x7202 )  , 	ErrorMessages .Message29186},
			{ (0x7300 )  , 	ErrorMessages .Message29440},{ (0x5300 )  , 	ErrorMessages .Message21248},
			{ (0x8200 )  , 	ErrorMessages .Message33280},
			{ (0x8202 )  , 	ErrorMessages .Message33282},{ (0x8203 )  , 	ErrorMessages .Message33283},
			{ (0x9200 )  , 	ErrorMessages .Message37376},
			{ (0x9201 )  ,	ErrorMessages .Message37377},{ (0x9202 )  ,	ErrorMessages .Message37378},{ (0x9203 )  , 	ErrorMessages .Message37379},
			{ (0x9204 )  ,	ErrorMessages .Message37380},{ (0x9220 )  , ErrorMessages .Message37408},{ (0x9221 )  , 	ErrorMessages .Message37409},
			{ (0x9222 )  , 	ErrorMessages .Message37410},
			{ (0xA201 )  ,	ErrorMessages .Message41473},{ (0xA202 )  , 	ErrorMessages .Message41474},{ (0xA204 )  , 	ErrorMessages .Message41476},
		};
	}



}
