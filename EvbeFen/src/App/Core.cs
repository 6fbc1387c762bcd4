namespace App
{
    internal static class Core
    {
        /// <summary>
        /// The tag of the settings row that opens the colour scheme (ColorSettingsPage tags it "").
        /// </summary>
        public const string CoreDummyTagText = "";
    }
}
