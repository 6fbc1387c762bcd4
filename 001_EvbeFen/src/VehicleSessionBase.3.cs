using System;

using EvbeFen.App;

/// <summary>
/// The members the other parts of VehicleSessionBase call and none of them writes.
/// </summary>
internal abstract partial class VehicleSessionBase<TSettings> where TSettings : SettingsBase
{
	/// <summary>
	/// The link of the demo vehicle, which runs in-process.
	/// </summary>
	protected abstract IEcuConnection CreateProcessor(EcuProfile profile);

	/// <summary>
	/// A lost link releases the session and tells listeners; inside a batch this waits for the
	/// outermost EndBatch.
	/// </summary>
	void HandleStatusChanged(object sender, EventArgs e)
	{
		if (retryCount > 0)
		{
			flushPending = true;
			return;
		}
		RaiseStateChanged ();
	}

	/// <summary>
	/// Work on the vehicle needs an open session.
	/// </summary>
	void EnsureInitialised()
	{
		if (!HasSession)
			throw new InvalidOperationException ("No vehicle interface is connected");
	}

	/// <summary>
	/// The protocol session that suits the module's definition (as Activatable.CreateHandler).
	/// </summary>
	protected ProtocolSession CreateRequest(EcuDefinition definition)
	{
		if (definition.MemoryLayout != null)
			return new ChannelTransport (Transport, definition.MaxBufferSize, definition.MemoryLayout);
		if (definition.ConnectionSettings != null)
			return new EcuSession (Transport, definition.BaudRate, definition.ConnectionSettings);
		throw new Exception (string.Format (ResourceText.GetString (24784), definition.ShortName));
	}

	/// <summary>
	/// Reads what the interface tells about itself: name, firmware version and serial number.
	/// </summary>
	void ExecuteRequest()
	{
		PrimaryPath = ActiveSession.DeviceName;
		SecondaryPath = ActiveSession.GetVersion ();
		TempPath = ActiveSession.GetSerialNumber ();
	}
}
