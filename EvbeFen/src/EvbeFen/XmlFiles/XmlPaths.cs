namespace EvbeFen.XmlFiles
{
    /// <summary>
    /// Where the log param definition files are among the app's assets, and the extension of the
    /// packed ones (read through ByteStream, as the other packed assets are).
    /// </summary>
    public static class XmlPaths
    {
        public const string PackedXmlExtension = ".gz";

        public static string GetXmlLogParamsDirectory()
        {
            return "LogParams";
        }
    }
}
