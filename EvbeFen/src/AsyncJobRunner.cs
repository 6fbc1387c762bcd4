/*
 * Runs the blocking connect and disconnect sequences on the thread pool, so callers can await them
 * without blocking.
 */
using System;
using System.Threading.Tasks;

internal class AsyncJobRunner : AsyncChannel
{
	public AsyncJobRunner(IEcuSession session, EcuProvider provider) : base(session, provider)
	{
	}

	public override async Task ConnectAsync()
	{
		await Task.Run(new Action(this.RunConnectSequence));
	}

	public override async Task DisconnectAsync()
	{
		await Task.Run(new Action(this.RunDisconnectSequence));
	}

	private void RunConnectSequence()
	{
		// Both sequences wrap a verified read and a write on one code between mode 3 and mode 1.
		this.Errors.SetMode(3);
		EcuService.ReadVerified(this.Errors, 774, ShortTimeout);
		EcuService.SendWrite(this.Errors, 774);
		this.Errors.SetMode(1);
	}

	private void RunDisconnectSequence()
	{
		this.Errors.SetMode(3);
		// Disconnect reads with LongTimeout, where connect uses ShortTimeout.
		EcuService.ReadVerified(this.Errors, 771, LongTimeout);
		EcuService.SendWrite(this.Errors, 771);
		this.Errors.SetMode(1);
	}
}
