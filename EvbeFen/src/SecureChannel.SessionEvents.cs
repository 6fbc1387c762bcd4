/*
 * Exposes the channel's public events, flags, counters and open calls, each mapped onto a private
 * field, a lazily made key or a transport object. Every event keeps its handlers in a private
 * delegate field with a different name from the event, and adds or removes them with a lock-free
 * compare-and-swap loop. The two RSA keys are made on first read and cached. The flag and number
 * properties read and write backing fields directly, and the open calls pass straight to their
 * core methods.
 */
using System;

internal partial class SecureChannel : IEcuSession, IDataChannel {
    /// <summary>
    /// Handlers added here live in FragmentReceived, so code raising data must invoke that field.
    /// </summary>
    public event System.EventHandler<byte[]> DataReceived {
        add {
            System.EventHandler<byte[]> current = FragmentReceived;
            System.EventHandler<byte[]> original;
            // Each pass takes a snapshot, builds a new list and swaps it in only if the field
            // still holds that snapshot. If another thread changed it first, CompareExchange
            // returns the newer list and the loop retries with it, so neither change is lost.
            do {
                original = current;
                // Combine returns a new delegate and leaves the old list untouched, so a raiser
                // holding the old list is not affected. With a null original the result is just
                // value.
                System.EventHandler<byte[]> combined = (System.EventHandler<byte[]>)System.Delegate.Combine(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref FragmentReceived, combined, original);
            } while ((object)current != (object)original);
        }
        remove {
            System.EventHandler<byte[]> current = FragmentReceived;
            System.EventHandler<byte[]> original;
            do {
                original = current;
                // Remove takes out the last occurrence of value and returns null once the final
                // handler is gone. If value is absent, the original comes back unchanged and the
                // swap still succeeds.
                System.EventHandler<byte[]> reduced = (System.EventHandler<byte[]>)System.Delegate.Remove(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref FragmentReceived, reduced, original);
            } while ((object)current != (object)original);
        }
    }
    /// <summary>
    /// Connected subscribers are stored in the Stopped field, using the same retry loop.
    /// </summary>
    public event System.EventHandler Connected {
        add {
            System.EventHandler current = Stopped;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref Stopped, combined, original);
            } while ((object)current != (object)original);
        }
        remove {
            System.EventHandler current = Stopped;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler reduced = (System.EventHandler)System.Delegate.Remove(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref Stopped, reduced, original);
            } while ((object)current != (object)original);
        }
    }
    /// <summary>
    /// Closed subscribers are stored in the Ended field.
    /// </summary>
    public event System.EventHandler Closed {
        add {
            System.EventHandler current = Ended;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref Ended, combined, original);
            } while ((object)current != (object)original);
        }
        remove {
            System.EventHandler current = Ended;
            System.EventHandler original;
            do {
                original = current;
                System.EventHandler reduced = (System.EventHandler)System.Delegate.Remove(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref Ended, reduced, original);
            } while ((object)current != (object)original);
        }
    }
    /// <summary>
    /// MessageReceived subscribers are stored in the RequestReceived field.
    /// </summary>
    public event System.EventHandler<Packet> MessageReceived {
        add {
            System.EventHandler<Packet> current = RequestReceived;
            System.EventHandler<Packet> original;
            do {
                original = current;
                System.EventHandler<Packet> combined = (System.EventHandler<Packet>)System.Delegate.Combine(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref RequestReceived, combined, original);
            } while ((object)current != (object)original);
        }
        remove {
            System.EventHandler<Packet> current = RequestReceived;
            System.EventHandler<Packet> original;
            do {
                original = current;
                System.EventHandler<Packet> reduced = (System.EventHandler<Packet>)System.Delegate.Remove(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref RequestReceived, reduced, original);
            } while ((object)current != (object)original);
        }
    }
    /// <summary>
    /// StatusUpdated subscribers are stored in the StatusChanged field.
    /// </summary>
    public event System.EventHandler<StatusLevel> StatusUpdated {
        add {
            System.EventHandler<StatusLevel> current = StatusChanged;
            System.EventHandler<StatusLevel> original;
            do {
                original = current;
                System.EventHandler<StatusLevel> combined = (System.EventHandler<StatusLevel>)System.Delegate.Combine(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref StatusChanged, combined, original);
            } while ((object)current != (object)original);
        }
        remove {
            System.EventHandler<StatusLevel> current = StatusChanged;
            System.EventHandler<StatusLevel> original;
            do {
                original = current;
                System.EventHandler<StatusLevel> reduced = (System.EventHandler<StatusLevel>)System.Delegate.Remove(original, value);
                current = System.Threading.Interlocked.CompareExchange(ref StatusChanged, reduced, original);
            } while ((object)current != (object)original);
        }
    }
    /// <summary>
    /// The first read calls CreateLocalKey and keeps the result in localRsa. Later reads return
    /// that same instance until the field is cleared.
    /// </summary>
    private System.Security.Cryptography.RSA LocalKey {
        get {
            if (localRsa == null) {
                localRsa = CreateLocalKey();
            }
            return localRsa;
        }
    }
    /// <summary>
    /// Built on first read by CreatePeerKey and cached in remoteRsa.
    /// </summary>
    private System.Security.Cryptography.RSA PeerRsaKey {
        get {
            if (remoteRsa == null) {
                remoteRsa = CreatePeerKey();
            }
            return remoteRsa;
        }
    }
    /// <summary>
    /// Read live from transport each time, so it follows the connection state without a cached
    /// copy.
    /// </summary>
    public bool IsOpen {
        get {
            return transport.IsConnected;
        }
    }
    /// <summary>
    /// Backed by isAuthenticated. The setter is private, so only this class changes it.
    /// </summary>
    public bool IsBusy {
        get {
            return isAuthenticated;
        }
        private set {
            isAuthenticated = value;
        }
    }
    /// <summary>
    /// Backed by isEncrypted.
    /// </summary>
    public bool IsConnected {
        get {
            return isEncrypted;
        }
        private set {
            isEncrypted = value;
        }
    }
    /// <summary>
    /// Backed by isHandshakeDone.
    /// </summary>
    public bool IsHandshakeDone {
        get {
            return isHandshakeDone;
        }
        private set {
            isHandshakeDone = value;
        }
    }
    /// <summary>
    /// Backed by isClosing.
    /// </summary>
    public bool IsClosing {
        get {
            return isClosing;
        }
        private set {
            isClosing = value;
        }
    }
    /// <summary>
    /// Backed by isPaused.
    /// </summary>
    public bool IsReady {
        get {
            return isPaused;
        }
        private set {
            isPaused = value;
        }
    }
    /// <summary>
    /// Stored in readOffset with no range check, so zero or negative values are kept as given.
    /// </summary>
    public int Timeout {
        get {
            return readOffset;
        }
        set {
            readOffset = value;
        }
    }
    /// <summary>
    /// Backed by retryCount with no range check.
    /// </summary>
    public int RetryCount {
        get {
            return retryCount;
        }
        set {
            retryCount = value;
        }
    }
    /// <summary>
    /// Stored in lastError.
    /// </summary>
    public int BaseOffset {
        get {
            return lastError;
        }
        set {
            lastError = value;
        }
    }
    /// <summary>
    /// Returns transport2.BytesReceived on each read.
    /// </summary>
    public int BaudRate {
        get {
            return transport2.BytesReceived;
        }
    }
    /// <summary>
    /// Returns transport2.BytesWritten on each read.
    /// </summary>
    public int PortNumber {
        get {
            return transport2.BytesWritten;
        }
    }
    /// <summary>
    /// Returns whatever OpenCore reports for the address.
    /// </summary>
    public bool Open(string address) {
        return OpenCore(address);
    }
    /// <summary>
    /// Static, so it can be called before any channel exists. It returns CanOpenCore's answer.
    /// </summary>
    public static bool CanOpen(string address) {
        return CanOpenCore(address);
    }
}
