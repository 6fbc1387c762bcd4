/*
 * Abstract base whose subclasses, such as RawEventBuilder, produce a RawEvent through CreateEvent.
 */
using EvbeFen.Telemetry.Internal;

internal abstract class RawEventSource
{
    protected RawEventSource() { }

    public abstract RawEvent CreateEvent();

}
