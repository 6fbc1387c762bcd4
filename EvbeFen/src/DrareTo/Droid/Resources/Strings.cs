namespace DrareTo.Droid.Resources
{
    /// <summary>
    /// Texts of the generation-A performance measurements screen.
    /// </summary>
    internal static class Strings
    {
        public const string SelectPerfMeasTitle = "Performance measurements";
    }
}
