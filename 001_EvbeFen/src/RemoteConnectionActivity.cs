using Android.App;

[Activity(Label = "Remote connection")]
internal class RemoteConnectionActivity : BluetoothChatActivityBase
{
    protected override int LayoutId => 2131296304;
    protected override int ToolbarId => 2131165417;
    protected override int AddressInputId => 2131165294;
    protected override int PortInputId => 2131165354;
    protected override int ConnectButtonId => 2131165209;
    protected override int SentCountViewId => 2131165426;
    protected override int ReceivedCountViewId => 2131165382;
}
