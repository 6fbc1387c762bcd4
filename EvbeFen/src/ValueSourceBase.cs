/*
 * Abstract base for channel-value sources. Subclasses supply raw reads, labels, enable checks and
 * resets, while this base builds a protocol handler from the provider's ECM entry at construction,
 * gives bounds-checked single-channel reads, turns a 32-bit flag mask into labels, and lets
 * subclasses notify subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal abstract class ValueSourceBase : BackgroundDispatcher
{
    private readonly ProtocolHandler2 _primary;
    private readonly EcuInfo2 _secondary;

    public abstract byte[] ReadBytes();

    public abstract uint[] ReadValues();

    public abstract void ResetChannel(byte channel);

    public abstract String GetLabel(byte channel);

    public abstract Boolean IsEnabled(byte channel);
    
    public abstract String[] GetLabels(byte channel, UInt32 flags);

    public event EventHandler<uint[]> ValuesChanged;

    protected ProtocolHandler2 Primary => _primary;

    protected EcuInfo2 Secondary => _secondary;
    
    public ValueSourceBase(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        // Must be assigned first, because the next line reads it through Secondary.
        _secondary = provider.EcmEntry;
        _primary = CreateRequest(Secondary);
    }

    public uint GetValue(byte channel)
    {
        var channels = ReadValues();
        // Out-of-range channels return 0, so callers cannot tell them apart from a real zero
        // reading.
        if (channel >= channels.Length)
            return 0;
        
        return channels[channel];
    }

    protected static String[] SelectLabels(uint flags, String[] values)
    {
        List<String> ret = new List<string>();
        // Labels come out in ascending bit order. Example: flags 0b101 with values {"a","b"} gives
        // {"a","unknown"}, since bit 2 has no entry.
        for (int channel = 0; channel < 32; channel++)
        {
            uint channelFlag = 1u << channel;
            if ((flags & channelFlag) != 0)
            {
                if(values != null && channel < values.Length)
                    ret.Add(values[channel]);
                else
                    ret.Add("unknown");
            }
        }

        return ret.ToArray();
    }

    protected void RaiseValuesChanged(uint[] channels)
    {
        // The local copy means a handler that unsubscribes after the null check cannot cause a
        // null invocation.
        var eventHandler = ValuesChanged;
        eventHandler?.Invoke(this, channels);
    }
}
