/// <summary>
/// Opens a SlotStore connection with 500000 and options holding 0x7E0 and 0x7E8, then sends request
/// 0x14 with three 0xFF bytes and waits one second. It disconnects in a finally block, even when
/// the request throws.
/// </summary>
class TesterPresenceTask : ProcedureBase
{
	public TesterPresenceTask(IEcuSession Session) : base(Session)
	{
	}

	public override void Execute()
	{
		var cursesOptions = new AddressRange2();
		cursesOptions.AddSubaruGroup = true;
		cursesOptions.AddSubaruBroadcast = false;
		cursesOptions.AddSubaruDID = 0x7E0;
		cursesOptions.AddSubaruResponse = 0x7E8;

		var cursesInterface = new SlotStore(this.VehicleInterface, 500000, cursesOptions);
		cursesInterface.Connect();

		try
		{
			cursesInterface.EnsureValidRequest(new Request(0x14, new byte[] { 0xFF, 0xFF, 0xFF}));
			System.Threading.Thread.Sleep(1000);
		}
		finally
		{
			cursesInterface.Disconnect();
		}
	}
}
