/*
 * Configures BluetoothChatActivityBase for the remote-connection screen by supplying the layout
 * and the view IDs it uses for the toolbar, host and port inputs, connect button and sent/received
 * counters.
 */
using Android.App;

[Activity(Label = "Remote connection")]
internal class RemoteConnectionActivity : BluetoothChatActivityBase
{
    protected override int LayoutId => Resource.Layout.remote_connection;
    protected override int ToolbarId => Resource.Id.ActionBarToolbar;
    protected override int AddressInputId => Resource.Id.remote_host;
    protected override int PortInputId => Resource.Id.remote_port;
    protected override int ConnectButtonId => 2131165209;
    protected override int SentCountViewId => Resource.Id.remote_sent_count;
    protected override int ReceivedCountViewId => Resource.Id.remote_received_count;
}
