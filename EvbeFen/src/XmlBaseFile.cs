namespace EvbeFen.XmlFiles
{
    /// <summary>
    /// Where the app's XML definition files that are not assets are kept (the ROM definitions,
    /// XmlProgDefFile): the app's files folder. The code names this folder nowhere else, and no such
    /// file ships with it.
    /// </summary>
    public static class XmlBaseFile
    {
        public static string Location => AppHost.FilesDirectory;
    }
}
