/// <summary>
/// The calibration variant profiles the vehicles add (CalibrationVariant1..16 in eight providers,
/// TcmCalibrationVariant in EditCommandGroup) and that the code does not hold, one family in one
/// file. Their names state no more than a variant: each is a plain EcuInfo2 (the TCM one a
/// transmission module); the calibration each stands for is not in the code.
/// </summary>
internal class CalibrationVariant1 : EcuInfo2
{
}

internal class CalibrationVariant2 : EcuInfo2
{
}

internal class CalibrationVariant3 : EcuInfo2
{
}

internal class CalibrationVariant4 : EcuInfo2
{
}

internal class CalibrationVariant5 : EcuInfo2
{
}

internal class CalibrationVariant6 : EcuInfo2
{
}

internal class CalibrationVariant7 : EcuInfo2
{
}

internal class CalibrationVariant8 : EcuInfo2
{
}

internal class CalibrationVariant9 : EcuInfo2
{
}

internal class CalibrationVariant10 : EcuInfo2
{
}

internal class CalibrationVariant11 : EcuInfo2
{
}

internal class CalibrationVariant12 : EcuInfo2
{
}

internal class CalibrationVariant13 : EcuInfo2
{
}

internal class CalibrationVariant14 : EcuInfo2
{
}

internal class CalibrationVariant15 : EcuInfo2
{
}

internal class CalibrationVariant16 : EcuInfo2
{
}

internal class TcmCalibrationVariant : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Tcm;
}
