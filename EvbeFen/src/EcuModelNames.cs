/// <summary>
/// Names each supported ECU or vehicle model as a string constant, grouped by maker. The string
/// value, not the identifier, is what any comparison sees. Most values spell their identifier
/// exactly, but a few add underscores or use different capitals, so a lookup must use the value as
/// written here. Because these are const fields, the compiler inlines the values where they are
/// used, and they can serve as case labels in a switch on a model name.
/// </summary>
internal static class EcuModelNames {
	public const string BmwMevd17N55 = "BmwMevd17N55";
	public const string BmwMevd17S55 = "BmwMevd17S55";
	public const string BmwMg1pB58Gen1 = "BmwMg1pB58Gen1";
	public const string BmwMg1tB58 = "BmwMg1tB58";
	public const string BmwMg1tS58 = "BmwMg1tS58";
	public const string MitsubishiEvoX = "MitsubishiEvoX";
	public const string MitsubishiColt384 = "MitsubishiColt384";
	public const string MitsubishiColt512 = "MitsubishiColt512";
	public const string MitsubishiColt768 = "MitsubishiColt768";
	public const string MitsubishiDiesel7058 = "MitsubishiDiesel7058";
	public const string MitsubishiDiesel7059 = "MitsubishiDiesel7059";
	public const string Subaru99 = "Subaru99";
	public const string Subaru2002 = "Subaru2002";
	public const string SubaruDiesel2004Can = "SubaruDiesel2004Can";
	public const string SubaruDiesel2004Kline = "SubaruDiesel2004Kline";
	public const string SubaruDiesel2010 = "SubaruDiesel2010";
	public const string SubaruPetrol2004Can = "SubaruPetrol2004Can";
	public const string SubaruPetrol2004Kline = "SubaruPetrol2004Kline";
	public const string SubaruBRZ = "SubaruBRZ";
	/// <summary>
	/// The value adds an underscore before GR86 that the identifier leaves out.
	/// </summary>
	public const string SubaruPPC2021GR86 = "SubaruPPC2021_GR86";
	/// <summary>
	/// Values in this group write DIT in capitals with underscores ("SubaruDIT_1_5"), so an ordinal
	/// comparison against "SubaruDit15" would not match.
	/// </summary>
	public const string SubaruDit15 = "SubaruDIT_1_5";
	/// <summary>
	/// "SubaruDIT_2" is a prefix of "SubaruDIT_2_5", the value of SubaruDit25, so a StartsWith test
	/// on this value would accept both; only equality tells them apart.
	/// </summary>
	public const string SubaruDit2 = "SubaruDIT_2";
	public const string SubaruDit25 = "SubaruDIT_2_5";
	public const string SubaruDitSimulator = "SubaruDIT_Simulator";
	/// <summary>
	/// "MazdaMX5Gen3" is a prefix of "MazdaMX5Gen35", so only an exact comparison tells the two
	/// apart.
	/// </summary>
	public const string MazdaMX5Gen3 = "MazdaMX5Gen3";
	public const string MazdaMX5Gen35 = "MazdaMX5Gen35";
	public const string MazdaDISIGen1 = "MazdaDISIGen1";
	public const string MazdaDISIGen2 = "MazdaDISIGen2";
	public const string MazdaDieselRF7 = "MazdaDieselRF7";
	public const string MazdaDieselRF8 = "MazdaDieselRF8";
	public const string MazdaDieselR2 = "MazdaDieselR2";
	public const string MazdaSkyActivD = "MazdaSkyActivD";
	/// <summary>
	/// Both values put an underscore after SkyActivG that the identifiers drop.
	/// </summary>
	public const string MazdaSkyActivG3 = "MazdaSkyActivG_3";
	public const string MazdaSkyActivGMX5 = "MazdaSkyActivG_MX5";
	/// <summary>
	/// "DrabetixJuke" is a prefix of "DrabetixJuke15".
	/// </summary>
	public const string DrabetixJuke = "DrabetixJuke";
	public const string DrabetixJuke15 = "DrabetixJuke15";
	public const string DrabetixSentra15 = "DrabetixSentra15";
	public const string DrabetixVR30TT = "DrabetixVR30TT";
	public const string DrabetixVR30TTGen2 = "DrabetixVR30TTGen2";
	public const string Drabetix350zGen1 = "Drabetix350zGen1";
	public const string Drabetix350zGen2 = "Drabetix350zGen2";
	public const string Drabetix350zGen3 = "Drabetix350zGen3";
	public const string Drabetix370zGen1 = "Drabetix370zGen1";
	public const string Drabetix370zGen2 = "Drabetix370zGen2";
	public const string Drabetix370zGen3 = "Drabetix370zGen3";
	public const string DrabetixRZ34 = "DrabetixRZ34";
	public const string DrabetixFrontierGen2 = "DrabetixFrontierGen2";
	public const string DrabetixGTRGen1a = "DrabetixGTRGen1a";
	public const string DrabetixGTRGen2a = "DrabetixGTRGen2a";
	public const string DrabetixGTRGen1b = "DrabetixGTRGen1b";
	public const string DrabetixGTRGen2b = "DrabetixGTRGen2b";
	public const string DrabetixGTRGen3 = "DrabetixGTRGen3";
	public const string DrabetixGTRGen4 = "DrabetixGTRGen4";
	public const string DrabetixGTRTcmOnlyGen1 = "DrabetixGTRTcmOnlyGen1";
	public const string DrabetixGTRTcmOnlyGen2 = "DrabetixGTRTcmOnlyGen2";
	public const string Wingle = "Wingle";
	public const string HondaCivicGen8A = "HondaCivicGen8A";
	public const string HondaCivicGen8B = "HondaCivicGen8B";
	public const string FordFiestaMk7 = "FordFiestaMk7";
	public const string FordFiestaMk8 = "FordFiestaMk8";
	/// <summary>
	/// In the Focus and Fusion values, the underscore before the size suffix ("_2MB", "_4MB") is
	/// part of the string, though the identifiers omit it.
	/// </summary>
	public const string FordFocusMk32MB = "FordFocusMk3_2MB";
	public const string FordFocusMk34MB = "FordFocusMk3_4MB";
	public const string FordFocusMk4 = "FordFocusMk4";
	public const string FordFusionMk22MB = "FordFusionMk2_2MB";
	public const string FordFusionMk24MB = "FordFusionMk2_4MB";
	public const string FordMustangMk6 = "FordMustangMk6";
	public const string FordTransit = "FordTransit";
	public const string LincolnMkzMk2 = "LincolnMkzMk2";
	public const string Isuzu2017 = "Isuzu2017";
	public const string ToyotaG16EGTS = "ToyotaG16EGTS";
	public const string VolkswagenGolfMk7Manual = "VolkswagenGolfMk7Manual";
	public const string VolkswagenGolfMk75Manual = "VolkswagenGolfMk75Manual";
	/// <summary>
	/// "VolkswagenGolfMk7Dsg" is a prefix of "VolkswagenGolfMk7Dsg2", so the two differ only under
	/// an exact comparison.
	/// </summary>
	public const string VolkswagenGolfMk7Dsg = "VolkswagenGolfMk7Dsg";
	public const string VolkswagenGolfMk7Dsg2 = "VolkswagenGolfMk7Dsg2";
	public const string VolkswagenGolfMk75Dsg = "VolkswagenGolfMk75Dsg";
	public const string VolkswagenMed1711Manual = "VolkswagenMed1711Manual";
	public const string VolkswagenMed17162Manual = "VolkswagenMed17162Manual";
	public const string VolkswagenMed1711Dsg = "VolkswagenMed1711Dsg";
	public const string VolkswagenMed17162Dsg = "VolkswagenMed17162Dsg";
	public const string GenericObdCan = "GenericObdCan";
	public const string GenericObdKline = "GenericObdKline";
	/// <summary>
	/// "BmwMevd17" is a prefix of both "BmwMevd17N55" and "BmwMevd17S55", so a prefix match on this
	/// value would take in all three.
	/// </summary>
	public const string BmwMevd17 = "BmwMevd17";
	public const string FordEcoboost = "FordEcoboost";
}
