using System;

internal class PageViewModel : QueuedWorker
{
	private RomPatcher patcher;
	private BlockRecord state;
	private readonly ProtocolSession session;
	private readonly EcuDefinition definition;

	/// <summary>
	/// Raised when the state of the block record changes.
	/// </summary>
	public event EventHandler<BlockRecord> StateChanged;

	private ProtocolSession Session
	{
		get { return session; }
	}

	private EcuDefinition Definition
	{
		get { return definition; }
	}

	/// <summary>
	/// Create a <see cref="PageViewModel"/> object.
	/// </summary>
	/// <param name="connection">Connection to the unit.</param>
	/// <param name="profile">Profile of the unit.</param>
	public PageViewModel (IEcuConnection connection, EcuProfile profile) : base (connection, profile)
	{
		definition = profile.Ecm;
		session = CreateHandler (Definition);
	}

	protected override void OnEntered ()
	{
		base.OnEntered ();
		ExecuteProbe (Definition, Session);
		// The patcher is built only after ExecuteProbe, and the first record is read before
		// StartWorker, so OnRun and queued requests always have a state to compare against.
		patcher = new RomPatcher (Definition, Session);
		state = patcher.ReadBlockRecord ();
		EventHandler<BlockRecord> handler = StateChanged;
		if (handler != null) {
			handler (this, state);
		}
		StartWorker ();
	}

	protected override void OnLeft ()
	{
		// The worker is stopped before the patcher is cleared, because queued requests and OnRun
		// use the patcher.
		StopWorker ();
		patcher = null;
		ExecuteFinally (Definition, Session);
		base.OnLeft ();
	}

	/// <summary>
	/// Gets the current state of the block record.
	/// </summary>
	/// <returns>The state.</returns>
	public BlockRecord GetState ()
	{
		return state;
	}

	/// <summary>
	/// Queues a request that switches the block on or off.
	/// </summary>
	/// <param name="busy">The new value.</param>
	public void SetBusy (bool busy)
	{
		if (!IsActive) {
			throw new InvalidOperationException (ResourceText.GetString (26796));
		}
		Enqueue (() => {
			patcher.SetActive (busy);
			// The cached state changes only after SetActive returns; if it throws, the state keeps
			// its old value.
			state.Active = busy;
		}, ResourceText.GetString (26769));
	}

	protected override void OnRun ()
	{
		BlockRecord current = patcher.ReadBlockRecord ();
		// An unchanged record is skipped only while IsActive2 holds; otherwise it is stored and
		// reported again.
		if (current.Equals (state) && IsActive2) {
			return;
		}
		state = current;
		// The handler receives the captured current value, even if state is replaced before the
		// post runs.
		Dispatcher.Post (() => {
			EventHandler<BlockRecord> handler = StateChanged;
			if (handler != null) {
				handler (this, current);
			}
		});
	}
}
