/// <summary>
/// Holds string constants that name vehicle profiles. The values don't follow EcmNames, so neither
/// set can be built from the other by adding or trimming a suffix: for example, SubaruDIT_2_0_ECM
/// pairs with SubaruDIT_2, and MazdaDisi_Gen1_ECM with MazdaDISIGen1. Some profiles split one
/// EcmNames entry in two, such as the Golf Mk7 Manual and Dsg values. Others, such as Wingle and
/// the two DrabetixGTRTcmOnly entries, have no same-named key there. BmwMevd17 sits last, beside
/// the two engine-specific BmwMevd17 values.
/// </summary>
internal static class EcuProfileNames
{
    public const string BmwMevd17N55Profile = "BmwMevd17N55";
    public const string BmwMevd17S55Profile = "BmwMevd17S55";
    public const string BmwMg1tB58Profile = "BmwMg1tB58";
    public const string BmwMg1tS58Profile = "BmwMg1tS58";
    public const string MitsubishiEvoXProfile = "MitsubishiEvoX";
    public const string MitsubishiColt384Profile = "MitsubishiColt384";
    public const string MitsubishiColt512Profile = "MitsubishiColt512";
    public const string MitsubishiColt768Profile = "MitsubishiColt768";
    public const string MitsubishiDiesel7058Profile = "MitsubishiDiesel7058";
    public const string MitsubishiDiesel7059Profile = "MitsubishiDiesel7059";
    public const string Subaru99Profile = "Subaru99";
    public const string Subaru2002Profile = "Subaru2002";
    public const string SubaruDiesel2004CanProfile = "SubaruDiesel2004Can";
    public const string SubaruDiesel2004KlineProfile = "SubaruDiesel2004Kline";
    public const string SubaruDiesel2010Profile = "SubaruDiesel2010";
    public const string SubaruPetrol2004CanProfile = "SubaruPetrol2004Can";
    public const string SubaruPetrol2004KlineProfile = "SubaruPetrol2004Kline";
    public const string SubaruBrzProfile = "SubaruBRZ";
    public const string SubaruDit15Profile = "SubaruDIT_1_5";
    public const string SubaruDit2Profile = "SubaruDIT_2";
    public const string SubaruDit25Profile = "SubaruDIT_2_5";
    public const string SubaruDitSimulatorProfile = "SubaruDIT_Simulator";
    public const string MazdaMx5Gen3Profile = "MazdaMX5Gen3";
    public const string MazdaMx5Gen35Profile = "MazdaMX5Gen35";
    public const string MazdaDisiGen1Profile = "MazdaDISIGen1";
    public const string MazdaDisiGen2Profile = "MazdaDISIGen2";
    public const string MazdaDieselRf7Profile = "MazdaDieselRF7";
    public const string MazdaDieselRf8Profile = "MazdaDieselRF8";
    public const string MazdaDieselR2Profile = "MazdaDieselR2";
    public const string MazdaSkyActivDProfile = "MazdaSkyActivD";
    public const string MazdaSkyActivG3Profile = "MazdaSkyActivG_3";
    public const string MazdaSkyActivGMx5Profile = "MazdaSkyActivG_MX5";
    public const string DrabetixJukeProfile = "DrabetixJuke";
    public const string DrabetixJuke15Profile = "DrabetixJuke15";
    public const string DrabetixSentra15Profile = "DrabetixSentra15";
    public const string DrabetixVr30TtProfile = "DrabetixVR30TT";
    public const string Drabetix370zGen1Profile = "Drabetix370zGen1";
    public const string Drabetix370zGen2Profile = "Drabetix370zGen2";
    public const string Drabetix370zGen3Profile = "Drabetix370zGen3";
    public const string DrabetixGtrGen1aProfile = "DrabetixGTRGen1a";
    public const string DrabetixGtrGen2aProfile = "DrabetixGTRGen2a";
    public const string DrabetixGtrGen1bProfile = "DrabetixGTRGen1b";
    public const string DrabetixGtrGen2bProfile = "DrabetixGTRGen2b";
    public const string DrabetixGtrGen3Profile = "DrabetixGTRGen3";
    public const string DrabetixGtrGen4Profile = "DrabetixGTRGen4";
    public const string DrabetixGtrTcmOnlyGen1Profile = "DrabetixGTRTcmOnlyGen1";
    public const string DrabetixGtrTcmOnlyGen2Profile = "DrabetixGTRTcmOnlyGen2";
    public const string WingleProfile = "Wingle";
    public const string HondaCivicGen8AProfile = "HondaCivicGen8A";
    public const string HondaCivicGen8BProfile = "HondaCivicGen8B";
    public const string FordEcoboostProfile = "FordEcoboost";
    public const string FordFiestaMk8Profile = "FordFiestaMk8";
    public const string FordFocusMk4Profile = "FordFocusMk4";
    public const string Isuzu2017Profile = "Isuzu2017";
    public const string VolkswagenGolfMk7ManualProfile = "VolkswagenGolfMk7Manual";
    public const string VolkswagenGolfMk75ManualProfile = "VolkswagenGolfMk75Manual";
    public const string VolkswagenGolfMk7DsgProfile = "VolkswagenGolfMk7Dsg";
    public const string VolkswagenGolfMk75DsgProfile = "VolkswagenGolfMk75Dsg";
    public const string GenericObdCanProfile = "GenericObdCan";
    public const string GenericObdKlineProfile = "GenericObdKline";
    public const string BmwMevd17Profile = "BmwMevd17";
}
