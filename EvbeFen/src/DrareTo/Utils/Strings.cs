namespace DrareTo.Utils
{
    /// <summary>
    /// The resource update's messages and the separator of the paths it builds.
    /// </summary>
    internal static class Strings
    {
        public const string ExtractPath_ArgumentException = "The file is not in the local resource folder";
        public const string ExtractFileName_PrefixToSearchBeforeExtractingArgument = "The prefix must start with the resource folder";
        public const string ExtractFileName_fullNameArgument = "The file's path must start with the resource folder";
        public const string UpdateManager_ResourceFolder_Path_separator = "\\";
    }
}
