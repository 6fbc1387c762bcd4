using EvbeFen;
using EvbeFen.Logging;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void AnalogParamScalesRawBytesBothWaysAndCloneKeepsItsOwnScaling()
    {
        var param = new AnalogLogParam { Name = "Boost", DataType = DataType.Int16,
            Scaling = new AnalogScaling { UnitName = "bar", Multiplier = 0.01f, Offset = -1, Decimals = 2 } };
        Assert.Equal(2.0f, param.ScaleFromRawValue(new byte[] { 0, 0x01, 0x2C }, 1, Endian.Big), 3);
        Assert.Equal(2.0f, param.ScaleFromRawValue(new byte[] { 0x2C, 0x01 }, 0, Endian.Little), 3);
        Assert.Equal(new byte[] { 0x01, 0x2C }, param.ScaleToRawValue(2.0f, Endian.Big));
        Assert.Equal("2.00", param.GetCsvString(2.0f));
        Assert.Equal("Boost (bar)", param.CsvHeaderString);
        var clone = (AnalogLogParam)param.Clone();
        clone.Scaling.UnitName = "psi";
        Assert.Equal("bar", param.DisplayUnitString);
    }

    [Fact]
    public void DigitalParamValueIsTheIndexOfTheMaskedState()
    {
        var param = new DigitalLogParam { DataType = DataType.UInt8, Mask = 0x0C,
            States = new[] { new DigitalState { Value = 0, Name = "Off" }, new DigitalState { Value = 0x08, Name = "On" } } };
        Assert.Equal(1f, param.ScaleFromRawValue(new byte[] { 0xF9 }, 0, Endian.Big));
        Assert.True(float.IsNaN(param.ScaleFromRawValue(new byte[] { 0x04 }, 0, Endian.Big)));
        Assert.Equal("On", param.GetDisplayString(1f));
        Assert.Equal(new byte[] { 0x08 }, param.ScaleToRawValue(1f, Endian.Big));
    }
}
