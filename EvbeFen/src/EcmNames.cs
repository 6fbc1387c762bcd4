/// <summary>
/// Holds string constants that name vehicle control units. Each value joins a maker and model or
/// platform with a unit suffix such as _ECM, _TCM, _ABS, _BCM or _EPS. Some keys differ only in a
/// middle part, as SubaruDiesel2004_ECM, SubaruDiesel2004_Can_ECM and SubaruDiesel2004_Kline_ECM
/// do, so code that matches one of these values must match the whole string. Because the members
/// are const, the compiler copies each value into every place that uses it, so changing a value
/// changes every comparison and lookup that relies on it.
/// </summary>
internal static class EcmNames
{
    public const string BmwMevd17N55Ecm = "BMW_MEVD17_N55_ECM";
    public const string BmwMevd17S55Ecm = "BMW_MEVD17_S55_ECM";
    public const string BmwMg1tB58Ecm = "BMW_MG1T_B58_ECM";
    public const string BmwMg1tS58Ecm = "BMW_MG1T_S58_ECM";
    public const string Subaru99Ecm = "Subaru99_ECM";
    public const string Subaru2002Ecm = "Subaru2002_ECM";
    public const string SubaruDiesel2004Ecm = "SubaruDiesel2004_ECM";
    public const string SubaruDiesel2004CanEcm = "SubaruDiesel2004_Can_ECM";
    public const string SubaruDiesel2004KlineEcm = "SubaruDiesel2004_Kline_ECM";
    public const string SubaruDiesel2010Ecm = "SubaruDiesel2010_ECM";
    public const string SubaruPetrol2004Ecm = "SubaruPetrol2004_ECM";
    public const string SubaruPetrol2004CanEcm = "SubaruPetrol2004_Can_ECM";
    public const string SubaruPetrol2004KlineEcm = "SubaruPetrol2004_Kline_ECM";
    public const string SubaruBrzEcm = "SubaruBRZ_ECM";
    public const string SubaruDit15Ecm = "SubaruDIT_1_5_ECM";
    public const string SubaruDit20Ecm = "SubaruDIT_2_0_ECM";
    public const string SubaruDit25Ecm = "SubaruDIT_2_5_ECM";
    public const string SubaruDitSimEcm = "SubaruDIT_Sim_ECM";
    public const string MazdaDisiGen1Ecm = "MazdaDisi_Gen1_ECM";
    public const string MazdaDisiGen2Ecm = "MazdaDisi_Gen2_ECM";
    public const string MazdaMx5Gen3Ecm = "MazdaMX5_Gen3_ECM";
    public const string MazdaMx5Gen35Ecm = "MazdaMX5_Gen35_ECM";
    public const string MazdaDieselR2Ecm = "MazdaDieselR2_ECM";
    public const string MazdaDieselRf7Ecm = "MazdaDieselRF7_ECM";
    public const string MazdaDieselRf8Ecm = "MazdaDieselRF8_ECM";
    public const string MazdaSkyActivDEcm = "MazdaSkyActivD_ECM";
    public const string MazdaSkyActivG3Ecm = "MazdaSkyActivG_3_ECM";
    public const string MazdaSkyActivGMx5Ecm = "MazdaSkyActivG_MX5_ECM";
    public const string MitsubishiEvoXEcm = "MitsubishiEvoX_ECM";
    public const string MitsubishiColt384Ecm = "MitsubishiColt_384_ECM";
    public const string MitsubishiColt512Ecm = "MitsubishiColt_512_ECM";
    public const string MitsubishiColt768Ecm = "MitsubishiColt_768_ECM";
    public const string MitsubishiDiesel7058Ecm = "MitsubishiDiesel_7058_ECM";
    public const string MitsubishiDiesel7059Ecm = "MitsubishiDiesel_7059_ECM";
    public const string DrabetixGtr1Ecm = "DrabetixGTR_1_ECM";
    public const string DrabetixGtr2Ecm = "DrabetixGTR_2_ECM";
    public const string DrabetixGtr3Ecm = "DrabetixGTR_3_ECM";
    /// <summary>
    /// The 2011 and 2017 GTR entries extend "DrabetixGTR_2" and are distinct keys.
    /// </summary>
    public const string DrabetixGtr2011Ecm = "DrabetixGTR_2_2011_ECM";
    public const string DrabetixGtr2017Ecm = "DrabetixGTR_2_2017_ECM";
    public const string DrabetixJukeEcm = "DrabetixJuke_ECM";
    public const string DrabetixJuke15Ecm = "DrabetixJuke15_ECM";
    public const string DrabetixSentra15Ecm = "DrabetixSentra15_ECM";
    public const string DrabetixVr30TtEcm = "DrabetixVR30TT_ECM";
    public const string Drabetix370z1Ecm = "Drabetix370Z_1_ECM";
    public const string Drabetix370z2Ecm = "Drabetix370Z_2_ECM";
    public const string Drabetix370z3Ecm = "Drabetix370Z_3_ECM";
    public const string HondaCivicGen8Ecm = "HondaCivic_Gen8_ECM";
    public const string HondaCivicGen8AEcm = "HondaCivic_Gen8_A_ECM";
    public const string HondaCivicGen8BEcm = "HondaCivic_Gen8_B_ECM";
    public const string FordAbs = "Ford_ABS";
    public const string FordApim = "Ford_APIM";
    public const string FordBcm = "Ford_BCM";
    public const string FordPscm = "Ford_PSCM";
    public const string FordRcm = "Ford_RCM";
    public const string FordSasm = "Ford_SASM";
    public const string FordEcoboostEcm = "FordEcoboost_ECM";
    public const string FordDieselEcm = "FordDiesel_ECM";
    public const string FordFiestaMk8Ecm = "FordFiestaMk8_ECM";
    public const string FordFocusMk4Ecm = "FordFocusMk4_ECM";
    public const string Isuzu2017Ecm = "Isuzu2017_ECM";
    public const string VolkswagenGolfMk7Ecm = "VolkswagenGolfMk7_ECM";
    public const string VolkswagenGolfMk75Ecm = "VolkswagenGolfMk75_ECM";
    public const string GenericObdCanEcm = "Generic_OBD_CAN_ECM";
    public const string GenericObdKlineEcm = "Generic_OBD_Kline_ECM";
    public const string MazdaTcm = "Mazda_TCM";
    public const string MazdaSkyactivTcm = "MazdaSkyactiv_TCM";
    public const string MitsubishiDieselTcm = "MitsubishiDiesel_TCM";
    public const string MitsubishiEvoXTcm = "MitsubishiEvoX_TCM";
    public const string DrabetixTcm = "Drabetix_TCM";
    public const string DrabetixGtr1Tcm = "DrabetixGTR_1_TCM";
    public const string DrabetixGtr2Tcm = "DrabetixGTR_2_TCM";
    public const string SubaruBrzTcm = "SubaruBRZ_TCM";
    public const string VolkswagenGolfMk7Tcm = "VolkswagenGolfMk7_TCM";
    public const string VolkswagenGolfMk75Tcm = "VolkswagenGolfMk75_TCM";
    public const string MazdaAbs = "Mazda_ABS";
    public const string MazdaMx5Abs = "MazdaMX5_ABS";
    public const string MitsubishiDieselAbs = "MitsubishiDiesel_ABS";
    public const string MitsubishiEvoXAbs = "MitsubishiEvoX_ABS";
    public const string SubaruBrzAbs = "SubaruBRZ_ABS";
    public const string DrabetixEsus = "Drabetix_ESUS";
    public const string Drabetix370zHvacAbs = "Drabetix370Z_HVAC_ABS";
    public const string DrabetixGtrHvacAbs = "DrabetixGTR_HVAC_ABS";
    public const string DrabetixHvac2 = "Drabetix_HVAC2";
    public const string DrabetixBcm = "Drabetix_BCM";
    public const string DrabetixAwd = "Drabetix_AWD";
    public const string DrabetixIpdm = "Drabetix_IPDM";
    public const string DrabetixKlineBonroc = "Drabetix_Kline_BONROC";
    public const string DrabetixCanBonroc = "Drabetix_Can_BONROC";
    public const string DrabetixTpms = "Drabetix_TPMS";
    public const string DrabetixChassis = "Drabetix_Chassis";
    public const string DrabetixEps = "Drabetix_EPS";
    public const string DrabetixAirbag = "Drabetix_Airbag";
    public const string DrabetixGtrUnk1 = "DrabetixGTR_UNK1";
    public const string DrabetixGtrUnk2 = "DrabetixGTR_UNK2";
    public const string DrabetixGtrUnk3 = "DrabetixGTR_UNK3";
    public const string DrabetixGtrUnk4 = "DrabetixGTR_UNK4";
    public const string MitsubishiEvoXAyc = "MitsubishiEvoX_AYC";
    public const string MitsubishiEvoXShift = "MitsubishiEvoX_Shift";
    public const string MitsubishiEvoXEtacs = "MitsubishiEvoX_ETACS";
    public const string MitsubishiEvoXMeter = "MitsubishiEvoX_Meter";
    public const string MitsubishiEvoXAnd = "MitsubishiEvoX_AND";
    public const string MitsubishiEvoXKos = "MitsubishiEvoX_KOS";
    public const string MitsubishiEvoXHfm = "MitsubishiEvoX_HFM";
    public const string MitsubishiEvoXAfs = "MitsubishiEvoX_AFS";
    public const string SubaruBrzOds = "SubaruBRZ_ODS";
    public const string SubaruBrzAbag = "SubaruBRZ_ABAG";
    public const string SubaruBrzAcon = "SubaruBRZ_ACON";
    public const string SubaruBrzPas = "SubaruBRZ_PAS";
    public const string SubaruBrzComb = "SubaruBRZ_COMB";
    public const string MazdaIc = "Mazda_IC";
    public const string MazdaMx5Ic = "MazdaMX5_IC";
    public const string MazdaEps = "Mazda_EPS";
    public const string MazdaRkm = "Mazda_RKM";
    public const string MazdaRcm = "Mazda_RCM";
    public const string Mazda4x4 = "Mazda_4X4";
    public const string MazdaAfs = "Mazda_AFS";
    public const string MazdaFbcm = "Mazda_FBCM";
    public const string MazdaFsc = "Mazda_FSC";
    public const string MazdaScbs = "Mazda_SCBS";
    public const string MazdaSsu = "Mazda_SSU";
    public const string MazdaRht = "Mazda_RHT";
    public const string MazdaSccm = "Mazda_SCCM";
    public const string MazdaMx5Unk1 = "MazdaMX5_UNK1";
    public const string VolkswagenDashboard = "Volkswagen_Dashboard";
    public const string VolkswagenGateway = "Volkswagen_Gateway";
    public const string VolkswagenBrakeIuds = "Volkswagen_Brake_IUDS";
    public const string VolkswagenClimatronic = "Volkswagen_Climatronic";
    public const string VolkswagenBcmMqbab = "Volkswagen_BCM_MQBAB";
    public const string VolkswagenParkSteerAssist = "Volkswagen_ParkSteerAssist";
    public const string VolkswagenAccBoschMqb = "Volkswagen_ACC_BOSCH_MQB";
    public const string VolkswagenAirbag = "Volkswagen_Airbag";
    public const string VolkswagenSteeringWheel = "Volkswagen_SteeringWheel";
    public const string VolkswagenAwdHaldex = "Volkswagen_AWD_Haldex4motion";
    public const string VolkswagenDriverDoorElec = "Volkswagen_DriverDoorElec";
    public const string VolkswagenSteeringAssistMqb = "Volkswagen_SteeringAssistMQB";
    public const string VolkswagenPassengerDoorElec = "Volkswagen_PassengerDoorElec";
    public const string VolkswagenAfs = "Volkswagen_AFS";
    public const string VolkswagenInfoElectronics = "Volkswagen_InfoElectronics";
    public const string VolkswagenSoundModule = "Volkswagen_SoundModule";
}
