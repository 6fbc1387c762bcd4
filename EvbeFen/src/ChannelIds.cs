// The notification channels the services post on: the app makes one at start (MainApplication), and its
// data log notifications go there.
internal static class ChannelIds
{
    public static string DataLog => LabelProvider.ChannelId;
}
