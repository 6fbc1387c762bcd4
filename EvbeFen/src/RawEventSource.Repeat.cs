using EvbeFen.Telemetry.Internal;

// The model base class for telemetry events sent to server

abstract class RawEventSource
{
	/// <summary>
	/// Each call must return a new event, because the pipeline stamps and queues it.
	/// </summary>
	public abstract RawEvent CreateEvent();
}
