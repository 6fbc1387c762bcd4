/*
 * Exposes five public events whose add and remove accessors update delegate fields of the class,
 * each through the same lock-free retry loop. Each event maps to one field: Disconnected to
 * Acknowledged, DataReceived3 to ChunkReceived, Disconnected2 to Ready, Faulted to Finished, and
 * StatusChanged to ResponseReceived.
 */
using System;

partial class SecureChannel : IEcuConnection, IFileStore
{
    /// <summary>
    /// Subscriptions land in the Acknowledged field, not a field named after this event, so
    /// invoking Acknowledged is what reaches these handlers.
    /// </summary>
    public event EventHandler Disconnected
    {
        add
        {
            EventHandler evh_old = null;
            // Snapshot of the current invocation list; each retry reuses the value CompareExchange
            // returned instead of rereading the field.
            EventHandler evh = Acknowledged;
            do
            {
                evh_old = evh;
                EventHandler evh_new = evh_old;
                // Delegates are immutable, so += builds a new combined list and leaves evh_old
                // untouched; adding a handler that is already present appends a second copy, which
                // then runs twice.
                evh_new += value;
                // CompareExchange writes evh_new only if the field still holds evh_old, and
                // returns what it actually found; if another thread changed the field meanwhile,
                // that differs from evh_old and the loop retries with the fresh list, so no
                // concurrent subscription is lost.
                evh = System.Threading.Interlocked.CompareExchange(ref Acknowledged, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
        remove
        {
            EventHandler evh_old = null;
            EventHandler evh = Acknowledged;
            do
            {
                evh_old = evh;
                EventHandler evh_new = evh_old;
                // The -= operator removes the last occurrence of value; removing a handler that is
                // not subscribed leaves the list unchanged, and removing the only handler yields
                // null.
                evh_new -= value;
                evh = System.Threading.Interlocked.CompareExchange(ref Acknowledged, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
    }
    /// <summary>
    /// Handlers go into ChunkReceived; the loop works the same way as the one for Disconnected.
    /// </summary>
    public event EventHandler<byte[]> DataReceived3
    {
        add
        {
            EventHandler<byte[]> evh_old = null;
            EventHandler<byte[]> evh = ChunkReceived;
            do
            {
                evh_old = evh;
                EventHandler<byte[]> evh_new = evh_old;
                evh_new += value;
                evh = System.Threading.Interlocked.CompareExchange(ref ChunkReceived, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
        remove
        {
            EventHandler<byte[]> evh_old = null;
            EventHandler<byte[]> evh = ChunkReceived;
            do
            {
                evh_old = evh;
                EventHandler<byte[]> evh_new = evh_old;
                evh_new -= value;
                evh = System.Threading.Interlocked.CompareExchange(ref ChunkReceived, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
    }
    /// <summary>
    /// Stores into Ready, using the same retry loop.
    /// </summary>
    public event EventHandler Disconnected2
    {
        add
        {
            EventHandler evh_old = null;
            EventHandler evh = Ready;
            do
            {
                evh_old = evh;
                EventHandler evh_new = evh_old;
                evh_new += value;
                evh = System.Threading.Interlocked.CompareExchange(ref Ready, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
        remove
        {
            EventHandler evh_old = null;
            EventHandler evh = Ready;
            do
            {
                evh_old = evh;
                EventHandler evh_new = evh_old;
                evh_new -= value;
                evh = System.Threading.Interlocked.CompareExchange(ref Ready, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
    }
    /// <summary>
    /// Stores into Finished.
    /// </summary>
    public event EventHandler Faulted
    {
        add
        {
            EventHandler evh_old = null;
            EventHandler evh = Finished;
            do
            {
                evh_old = evh;
                EventHandler evh_new = evh_old;
                evh_new += value;
                evh = System.Threading.Interlocked.CompareExchange(ref Finished, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
        remove
        {
            EventHandler evh_old = null;
            EventHandler evh = Finished;
            do
            {
                evh_old = evh;
                EventHandler evh_new = evh_old;
                evh_new -= value;
                evh = System.Threading.Interlocked.CompareExchange(ref Finished, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
    }
    /// <summary>
    /// Stores into ResponseReceived; its handlers receive a Packet argument.
    /// </summary>
    public event EventHandler<Packet> StatusChanged
    {
        add
        {
            EventHandler<Packet> evh_old = null;
            EventHandler<Packet> evh = ResponseReceived;
            do
            {
                evh_old = evh;
                EventHandler<Packet> evh_new = evh_old;
                evh_new += value;
                evh = System.Threading.Interlocked.CompareExchange(ref ResponseReceived, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
        remove
        {
            EventHandler<Packet> evh_old = null;
            EventHandler<Packet> evh = ResponseReceived;
            do
            {
                evh_old = evh;
                EventHandler<Packet> evh_new = evh_old;
                evh_new -= value;
                // If no other thread raced, evh equals evh_old here and the loop runs once.
                evh = System.Threading.Interlocked.CompareExchange(ref ResponseReceived, evh_new, evh_old);
            }
            while (evh != evh_old);
        }
    }
}
