namespace EvbeFen.Android
{
    /// <summary>
    /// The texts of the channel list (ChannelListPage) and the ECU calibration and licence page
    /// (DealerDetailPage), named by their resource keys.
    /// </summary>
    internal static class Strings
    {
        public const string Channels = "Channels";
        public const string NewChannel = "New channel";
        public const string NoTranslations = "No channels";
        public const string title_reflash = "Reflash";
        public const string title_re_rent = "Re-rent";
        public const string title_available = "Available";
        public const string label_unknown = "Unknown";
        public const string label_map_name = "Map name";
        public const string label_YES = "Yes";
        public const string label_NO = "No";
        public const string label_expires = "Expires";
        public const string label_dealer_details = "Dealer details";
        public const string label_dealer_name = "Dealer name";
    }
}
