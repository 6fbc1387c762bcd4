using System.IO;
using Xunit;

public class ProfilesTests
{
    [Fact]
    public void IniFileHeaderLoadsJoinsRepeatsAndRewritesWithoutChangingOtherEntries()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllLines(path, new[] { "\"Comment\":\"first", "\"Comment\":\"second", "\"Vehicle\":\"X", "Time,Rpm", "1,2" });
        var file = new IniFile(path);
        Assert.Equal("first,second", file.Values["Comment"]);
        file.Values["Comment"] = "new";
        file.PurgeMatchingLines();
        var reloaded = new IniFile(path);
        Assert.Equal(("new", "X"), (reloaded.Values["Comment"], reloaded.Values["Vehicle"]));
        Assert.EndsWith("Time,Rpm\r\n1,2\r\n", File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void TunerModelPicksItsThemeAndAnythingElseGivesDefault()
    {
        Assert.Equal(ThemeKind.Variant2, ModelParser.ParseModel(StringTable.GetString(120598)));
        Assert.Equal(ThemeKind.Default, ModelParser.ParseModel(null));
    }
}
