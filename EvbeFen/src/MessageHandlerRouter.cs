/*
 * Creates one handler per module in a profile, files it under the module's memory layout, its
 * connection settings, or both, and passes the handlers' events on with the key each one was filed
 * under. Segments go to every transfer-filed handler. Payloads go to the first handler whose
 * options equal the given ones. Control packets and forward requests go to the first handler
 * matching a flags and version pair. Failures in payload or control handling are rethrown as
 * SettingsDataException carrying the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

class MessageHandlerRouter
{
    public event EventHandler<Segment> MessageReceived;
    public event EventHandler<PayloadBlock> PayloadReceived;
    public event EventHandler<SegmentPair> ControlReceived;

    /// <summary>
    /// Entries keep module order, and lookups take the first match, so a later module with an equal
    /// key is never routed to.
    /// </summary>
    List<Tuple<TransferOptions, MessageHandlerBase>> transferHandlers = new List<Tuple<TransferOptions, MessageHandlerBase>>();
    List<Tuple<AccessOptions, MessageHandlerBase>> packetHandlers = new List<Tuple<AccessOptions, MessageHandlerBase>>();

    public MessageHandlerRouter(EcuProfile profile)
    {
        // A module with neither a layout nor settings still gets a handler and subscriptions, but
        // it sits in neither list, so no route or FindChild call reaches it.
        foreach (EcuDefinition module in profile.Modules)
        {
            MessageHandlerBase handler = MessageHandlerBase.Create(module.DisplayName);

            handler.LogParams = module.GetCachedLogParams(null);

            if (module.MemoryLayout != null)
                AddTransferHandler(module.MemoryLayout, handler);

            if (module.ConnectionSettings != null)
                AddPacketHandler(module.ConnectionSettings, handler);

            handler.MessageReceived += OnMessageReceived;
            handler.PayloadReceived += OnPayloadReceived;
            handler.ControlReceived += OnControlReceived;
        }
    }

    /// <summary>
    /// Searches transfer-filed handlers before packet-filed ones and returns the first instance of
    /// T or a subtype, or null.
    /// </summary>
    public T FindChild<T>() where T : MessageHandlerBase
    {
        foreach (var entry in transferHandlers)
        {
            if (entry.Item2 is T)
                return (T)entry.Item2;
        }

        foreach (var entry in packetHandlers)
        {
            if (entry.Item2 is T)
                return (T)entry.Item2;
        }

        return null;
    }

    /// <summary>
    /// Handlers filed only under connection settings never receive segments.
    /// </summary>
    public void BroadcastMessage(Segment segment)
    {
        foreach (var entry in transferHandlers)
            entry.Item2.HandleMessage(segment);
    }

    public void RoutePayload(TransferOptions options, byte[] payload)
    {
        // With no matching handler the payload is silently dropped.
        MessageHandlerBase handler = FindByOptions(options);

        if (handler == null)
            return;

        try
        {
            handler.HandlePayload(payload);
        }
        catch (SettingsDataException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new SettingsDataException(payload, ex);
        }
    }

    /// <summary>
    /// Only flags and version choose the handler; first and second pass through to it unchanged,
    /// and on no match both outputs are zero and the result is false.
    /// </summary>
    public bool TryForwardRequest(int first, int second, TransferMode mode, byte flags, byte version, out byte resultFirst, out byte resultSecond)
    {
        MessageHandlerBase handler = FindByHeader(flags, version);

        if (handler == null)
        {
            resultFirst = 0;
            resultSecond = 0;

            return false;
        }

        return handler.TryForwardRequest(first, second, out resultFirst, out resultSecond);
    }

    public void RouteControl(Packet packet)
    {
        MessageHandlerBase handler = FindByHeader(packet.Flags, packet.Version);

        if (handler == null)
            return;

        try
        {
            handler.HandleControl(packet);
        }
        catch (SettingsDataException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new SettingsDataException(packet.Payload, ex);
        }
    }

    void OnMessageReceived(object sender, Segment segment)
    {
        // Copying the delegate first means a subscriber removed after the null check cannot cause
        // a null invocation.
        var handlers = MessageReceived;

        if (handlers == null)
            return;

        handlers(this, segment);
    }

    void OnPayloadReceived(object sender, byte[] data)
    {
        // Recovers the options the sending handler was filed under, so listeners can tell which
        // memory layout the data belongs to.
        MessageHandlerBase handler = (MessageHandlerBase)sender;
        TransferOptions options = GetOptions(handler);

        var handlers = PayloadReceived;

        if (handlers == null)
            return;

        handlers(this, new PayloadBlock() { Header = options, Data = data });
    }

    void OnControlReceived(object sender, Packet packet)
    {
        MessageHandlerBase handler = (MessageHandlerBase)sender;
        AccessOptions header = GetHeader(handler);

        var handlers = ControlReceived;

        if (handlers == null)
            return;

        handlers(this, new SegmentPair() { First = header, Second = packet });
    }

    void AddTransferHandler(TransferOptions options, MessageHandlerBase handler)
    {
        transferHandlers.Add(new Tuple<TransferOptions, MessageHandlerBase>(options, handler));
    }

    void AddPacketHandler(AccessOptions header, MessageHandlerBase handler)
    {
        packetHandlers.Add(new Tuple<AccessOptions, MessageHandlerBase>(header, handler));
    }

    MessageHandlerBase FindByOptions(TransferOptions options)
    {
        var entry = transferHandlers.FirstOrDefault(e => e.Item1.Equals(options));

        if (entry == null)
            return null;

        return entry.Item2;
    }

    MessageHandlerBase FindByHeader(byte flags, byte version)
    {
        // Only the Flags and Version of each AccessOptions take part in the match.
        var entry = packetHandlers.FirstOrDefault(e => e.Item1.Flags == flags && e.Item1.Version == version);

        if (entry == null)
            return null;

        return entry.Item2;
    }

    TransferOptions GetOptions(MessageHandlerBase handler)
    {
        // Reverse lookup by handler identity over the list built in the constructor.
        return transferHandlers.FirstOrDefault(e => e.Item2 == handler).Item1;
    }

    AccessOptions GetHeader(MessageHandlerBase handler)
    {
        return packetHandlers.FirstOrDefault(e => e.Item2 == handler).Item1;
    }
}
