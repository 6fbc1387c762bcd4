/*
 * Routes traffic between callers and the EcuProtocol instances built from a provider's entries.
 * The constructor creates one protocol per entry, registers it under its address range and/or
 * access options when those are non-null, and subscribes to its three events. Outgoing calls
 * choose a protocol by address range or by a Version/Flags pair. Protocol events are raised again
 * by the router with the matching key attached. Every lookup takes the first registered match, so
 * a protocol registered later under a duplicate key is never reached by that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

class ChannelRouter
{
    /// <summary>
    /// A protocol can sit in either list, in both, or in neither; in the last case its events stay
    /// subscribed but no call can address it.
    /// </summary>
    List<Tuple<AddressRange2, EcuProtocol>> endpointRoutes = new List<Tuple<AddressRange2, EcuProtocol>>();
    List<Tuple<AccessOptions, EcuProtocol>> channelRoutes = new List<Tuple<AccessOptions, EcuProtocol>>();

    public ChannelRouter(EcuProvider provider)
    {
        for (int index = 0; index < provider.Entries.Length; index++)
        {
            EcuInfo2 entry = provider.Entries[index];
            
            var name = entry.Name;
            var protocol = EcuProtocol.Create(name);
            var endpoint = entry.GetAddressRange(ReadContext.Default);
            if (endpoint != null)
                AddEndpoint(endpoint, protocol);
            var route = entry.GetAccessOptions(ReadContext.Default);
            if (route != null)
                AddRoute(route, protocol);

            protocol.ControlLogParams = entry.LoadLogParams(null);

            protocol.MessageReceived += OnProtocolMessage;
            protocol.RawDataReceived += OnProtocolRawData;
            protocol.FrameSent += OnProtocolFrameSent;
        }
    }

    /// <summary>
    /// Checks endpoint routes before channel routes and returns the first protocol assignable to T,
    /// or null when none is.
    /// </summary>
    public T FindTarget<T>() where T : EcuProtocol
    {
        foreach (var endpointRoute in endpointRoutes)
        {
            if ((endpointRoute.Item2 is T) == false)
                continue;

            return (T)endpointRoute.Item2;
        }

        foreach (var channelRoute in channelRoutes)
        {
            if ((channelRoute.Item2 is T) == false)
                continue;

            return (T)channelRoute.Item2;
        }

        return null;
    }

    /// <summary>
    /// Only endpoint-routed protocols get the header; a protocol that has only a channel route is
    /// skipped.
    /// </summary>
    public void RaiseSignal(PacketHeader header)
    {
        foreach (var endpointRoute in endpointRoutes)
        {
            var protocol = endpointRoute.Item2;
            protocol.OnMessage(header);
        }
    }

    /// <summary>
    /// Returns quietly when no registered range equals endpoint.
    /// </summary>
    public void SendBytes(AddressRange2 endpoint, byte[] data)
    {
        var protocol = FindByEndpoint(endpoint);
        if (protocol == null)
            return;

        try
        {
            protocol.ProcessRequest(data);
        }
        catch (ProtocolException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new ProtocolException(data, ex);
        }
    }

    /// <summary>
    /// group and index are compared with each route's Version and Flags; with no match, both
    /// outputs are set to 0 and the result is false.
    /// </summary>
    public bool TryDispatchPacket(int first, int second, ChannelKind kind, byte group, byte index, out byte resultHigh, out byte resultLow)
    {
        var protocol = FindByRoute(group, index);
        if (protocol == null)
        {
            resultHigh = 0;
            resultLow = 0;
            return false;
        }

        return protocol.TryRead(first, second, out resultHigh, out resultLow);
    }

    /// <summary>
    /// The packet's own Version and Flags select the route, matched the same way as in
    /// TryDispatchPacket.
    /// </summary>
    public void SendRequest(Packet header)
    {
        var protocol = FindByRoute(header.Version, header.Flags);
        if (protocol == null)
            return;

        try
        {
            protocol.HandleResponse(header);
        }
        catch (ProtocolException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Wraps the failure with the packet's payload.
            throw new ProtocolException(header.Payload, ex);
        }
    }

    public event EventHandler<PacketHeader> SignalReceived;
    public event EventHandler<EncodedPayload> BytesReceived;
    public event EventHandler<StatePair> ValueReceived;
    void OnProtocolMessage(object sender, PacketHeader header)
    {
        EventHandler<PacketHeader> handler = SignalReceived;
        if (handler == null)
            return;

        handler(this, header);
    }

    void OnProtocolRawData(object sender, byte[] data)
    {
        // The sender is looked up in the endpoint list before the subscriber check, so it must
        // have been registered there.
        var protocol = (EcuProtocol)sender;
        var endpoint = GetEndpoint(protocol);
        var handler = BytesReceived;
        if (handler == null)
            return;

        handler(this, new EncodedPayload { State = endpoint, Data = data });
    }

    void OnProtocolFrameSent(object sender, Packet header)
    {
        // Like raw data, but keyed by the sender's channel route, which must exist.
        var protocol = (EcuProtocol)sender;
        var route = GetRoute(protocol);
        var handler = ValueReceived;
        if (handler == null)
            return;

        handler(this, new StatePair { Left = route, Right = header });
    }

    void AddEndpoint(AddressRange2 endpoint, EcuProtocol protocol)
    {
        endpointRoutes.Add(new Tuple<AddressRange2, EcuProtocol>(endpoint, protocol));
    }

    void AddRoute(AccessOptions route, EcuProtocol protocol)
    {
        channelRoutes.Add(new Tuple<AccessOptions, EcuProtocol>(route, protocol));
    }

    EcuProtocol FindByEndpoint(AddressRange2 endpoint)
    {
        // Matching relies on AddressRange2.Equals, so whether two ranges are the same key depends
        // on that type's equality.
        var match = endpointRoutes.FirstOrDefault(item => item.Item1.Equals(endpoint));
        if (match == null)
            return null;

        return match.Item2;
    }

    EcuProtocol FindByRoute(byte group, byte index)
    {
        var match = channelRoutes.FirstOrDefault(item => item.Item1.Version == group && item.Item1.Flags == index);
        if (match == null)
            return null;

        return match.Item2;
    }

    AddressRange2 GetEndpoint(EcuProtocol protocol)
    {
        return endpointRoutes.FirstOrDefault(item => item.Item2 == protocol).Item1;
    }

    AccessOptions GetRoute(EcuProtocol protocol)
    {
        return channelRoutes.FirstOrDefault(item => item.Item2 == protocol).Item1;
    }
}
