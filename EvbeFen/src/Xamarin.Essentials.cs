/*
 * Declares attribute types that tag code with a byte array or a single byte flag. It also declares
 * an abstract channel provider whose blocking Open is wrapped in thread-pool tasks, and a static
 * hub that passes messages and exceptions to subscribed handlers. A ChannelBase caller lists
 * candidates through GetNames and opens one through Open. Diagnostics2 keeps two process-wide
 * delegate fields, which its event accessors update without locks and each report reads once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

[MarkerAttribute]
internal sealed class MarkerAttribute : Attribute
{
    public MarkerAttribute()
    {
    }
}

[MarkerAttribute]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
internal sealed class DataAttribute : Attribute
{
    /// <summary>
    /// Holds the array given to the constructor as is, or a new one-element array built from the
    /// single byte.
    /// </summary>
    public readonly byte[] Data;

    public DataAttribute(byte value)
    {
        Data = new byte[] { value };
    }

    public DataAttribute(byte[] data)
    {
        Data = data;
    }
}

[MarkerAttribute]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
internal sealed class FlagAttribute : Attribute
{
    public readonly byte Value;

    public FlagAttribute(byte value)
    {
        Value = value;
    }
}

internal abstract class ChannelBase
{
    public abstract bool IsActive { get; }

    public abstract event EventHandler StateChanged;

    public abstract string[] GetNames();

    public abstract SecureChannel Open(string name);

    public abstract void Start();

    public abstract void Stop();

    public abstract void Close();

    protected ChannelBase()
    {
    }

    /// <summary>
    /// Readies the provider before a link is opened.
    /// </summary>
    public void Prepare(string name)
    {
        // Hands off entirely to the derived Start.
        Start();
    }

    public Task<IEcuConnection> OpenAsync(string name)
    {
        // Runs the blocking Open on the thread pool, so an exception thrown by Open surfaces when
        // the task is awaited.
        return Task.Run<IEcuConnection>(() => Open(name));
    }

    /// <summary>
    /// Opens the first interface whose name passes the filter; null if none does.
    /// </summary>
    public Task<IEcuConnection> OpenMatchingAsync(LogMessageHandler log, Func<string, bool> filter, CancellationToken cancellationToken)
    {
        // The token also goes to Task.Run, so cancelling before the delegate starts leaves the
        // task cancelled without calling GetNames.
        return Task.Run<IEcuConnection>(() =>
        {
            foreach (string name in GetNames())
            {
                // Checked before each name, so cancelling stops the scan between candidates but
                // not an Open already under way.
                cancellationToken.ThrowIfCancellationRequested();
                if (!filter(name))
                    continue;
                // Reports the chosen name, with 0 as the second argument, before opening it.
                log?.Invoke(name, 0);
                // Returns on the first match: for names A, B and C where only B and C pass, B is
                // opened and C is never tried.
                return Open(name);
            }
            // Reached when GetNames yields no names or the filter rejects every one.
            return null;
        }, cancellationToken);
    }
}

internal static class Diagnostics2
{
    /// <summary>
    /// Null while nothing is subscribed; each update replaces the whole delegate, because delegates
    /// are immutable.
    /// </summary>
    private static MessageHandler messageHandler;
    private static ExceptionHandler exceptionHandler;

    public static event MessageHandler MessageReported
    {
        add
        {
            MessageHandler current = messageHandler;
            MessageHandler previous;
            // If another thread changed the field between the read and the exchange,
            // CompareExchange returns that newer value, which becomes the base for the next
            // attempt, so no concurrent subscription is lost.
            do
            {
                previous = current;
                MessageHandler combined = (MessageHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref messageHandler, combined, previous);
            }
            while ((object)current != (object)previous);
        }
        remove
        {
            MessageHandler current = messageHandler;
            MessageHandler previous;
            do
            {
                previous = current;
                // Delegate.Remove drops the last occurrence of value and yields null once the list
                // is empty; removing a handler that is absent leaves the list unchanged.
                MessageHandler reduced = (MessageHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref messageHandler, reduced, previous);
            }
            while ((object)current != (object)previous);
        }
    }

    public static event ExceptionHandler ExceptionReported
    {
        // Uses the same compare-and-swap loop as MessageReported, applied to the exception field.
        add
        {
            ExceptionHandler current = exceptionHandler;
            ExceptionHandler previous;
            do
            {
                previous = current;
                ExceptionHandler combined = (ExceptionHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref exceptionHandler, combined, previous);
            }
            while ((object)current != (object)previous);
        }
        remove
        {
            ExceptionHandler current = exceptionHandler;
            ExceptionHandler previous;
            do
            {
                previous = current;
                ExceptionHandler reduced = (ExceptionHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref exceptionHandler, reduced, previous);
            }
            while ((object)current != (object)previous);
        }
    }

    public static void ReportMessage(string message, IDictionary<string, string> properties)
    {
        // Copying to a local means a concurrent unsubscribe can't set the field to null between
        // the check and the call.
        MessageHandler handler = messageHandler;
        if (handler == null)
        {
            return;
        }
        // Handlers run synchronously on the caller's thread; if one throws, later handlers are
        // skipped and the exception reaches the caller.
        handler(message, properties);
    }

    public static void ReportException(Exception exception, IDictionary<string, string> properties = null)
    {
        // Properties default to null and are passed to handlers unchanged.
        ExceptionHandler handler = exceptionHandler;
        if (handler == null)
        {
            return;
        }
        handler(exception, properties);
    }

    public delegate void MessageHandler(string message, IDictionary<string, string> properties);

    public delegate void ExceptionHandler(Exception exception, IDictionary<string, string> properties);
}
