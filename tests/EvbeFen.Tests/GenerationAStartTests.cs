using System.Linq;
using Xunit;

public class GenerationAStartTests
{
    [Fact]
    public void EveryRegisteredVehicleIsMadeByItsNameAndItsStepChainAddsEachModuleOnce()
    {
        string[] names = EcuProvider.GetNames();
        Assert.NotEmpty(names);
        Assert.All(names, name => Assert.NotNull(EcuProvider.Create(name)));
        // The command groups add their modules through step chains started by drawn values.
        Assert.Equal(32, new MenuBuilder().Entries.Length);
        Assert.Equal(18, new EditCommandGroup().Entries.Select(e => e.GetType()).Distinct().Count());
        Assert.IsType<TcmProfile>(new FileCommandGroup().TcmEntry);
    }
}
