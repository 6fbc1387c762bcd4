// Stand-in of the vehicle interface (the adapter): a console program that listens on TCP on
// 127.0.0.1 and answers the app's adapter protocol (7E-delimited, escaped, checksummed frames; the
// device, raw CAN, ISO-TP, K-line and batch logging commands the app sends) for the simulated vehicle
// of a file. Usage: VehicleInterface <port> <vehicle file>   (port 0 picks a free one; the first line
// printed is "listening on 127.0.0.1:<port>").
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: VehicleInterface <port> <vehicle file>");
            return 2;
        }
        var vehicle = Vehicle.Load(args[1]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Console.WriteLine("vehicle " + vehicle.Vin + ": " + string.Join(", ", vehicle.Ecus.Select(e => e.Name)));
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new AdapterSession(vehicle, client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One connection from the app: frames in, replies and asynchronous frames out.</summary>
class AdapterSession
{
    readonly Vehicle vehicle;
    readonly Stream stream;
    readonly object writeLock = new object();
    bool unlocked, canOpen, canPaused, isoTpOpen, klineOpen, closed;
    int isoTpRequestId, isoTpResponseId;
    readonly List<(bool extended, uint id, uint mask)> canFilters = new List<(bool, uint, uint)>();
    List<byte> firmware, file;
    string fileName;
    int fileSize;
    CancellationTokenSource batch;
    Thread batchThread;

    public AdapterSession(Vehicle vehicle, Stream stream)
    {
        this.vehicle = vehicle;
        this.stream = stream;
    }

    public void Run()
    {
        new Thread(BroadcastCan) { IsBackground = true }.Start();
        var buffer = new byte[16384];
        var frame = new List<byte>();
        bool inFrame = false, escape = false;
        try
        {
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i < count; i++)
                {
                    byte b = buffer[i];
                    if (b == 0x7E) { frame.Clear(); inFrame = true; escape = false; continue; }
                    if (!inFrame) continue;
                    if (b == 0x7D) { escape = true; continue; }
                    if (escape) { b = b == 0x5E ? (byte)0x7E : b == 0x5D ? (byte)0x7D : b; escape = false; }
                    frame.Add(b);
                    // 00, LEN (2), LEN bytes, checksum, 00
                    if (frame.Count >= 3 && frame.Count == 3 + (frame[1] | frame[2] << 8) + 2)
                    {
                        inFrame = false;
                        byte[] f = frame.ToArray();
                        byte sum = 0;
                        for (int k = 0; k < f.Length - 2; k++) sum += f[k];
                        if (f[0] == 0 && sum == f[^2] && f.Length >= 8 && f[4] == 0)
                            Handle(f[3], f.Skip(7).Take(f[5] | f[6] << 8).ToArray());
                    }
                }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        closed = true;
        StopBatch();
    }

    void Send(byte type, params byte[] payload)
    {
        var body = new List<byte> { 0 };
        int length = 4 + payload.Length;
        body.Add((byte)length);
        body.Add((byte)(length >> 8));
        body.Add(type);
        body.Add(0);
        body.Add((byte)payload.Length);
        body.Add((byte)(payload.Length >> 8));
        body.AddRange(payload);
        byte sum = 0;
        foreach (byte b in body) sum += b;
        body.Add(sum);
        body.Add(0);
        var wire = new List<byte> { 0x7E };
        foreach (byte b in body)
            if (b == 0x7E || b == 0x7D) { wire.Add(0x7D); wire.Add((byte)(b ^ 0x20)); }
            else wire.Add(b);
        lock (writeLock)
        {
            if (closed) return;
            try { stream.Write(wire.ToArray()); } catch (IOException) { closed = true; }
        }
    }

    static uint U32(byte[] p, int offset) => (uint)(p[offset] | p[offset + 1] << 8 | p[offset + 2] << 16 | p[offset + 3] << 24);

    static byte[] Le32(uint v) => new[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24) };

    static byte[] With(byte command, params byte[] data) => new[] { command }.Concat(data).ToArray();

    void Handle(byte type, byte[] p)
    {
        if (p.Length == 0) return;
        Console.WriteLine("<- type " + type + ": " + Convert.ToHexString(p.Take(24).ToArray()) + (p.Length > 24 ? "..." : ""));
        switch (type)
        {
            case 0: Device(p); break;
            case 1: break; // protocol choice and flush: nothing to answer
            case 2: RawCan(p); break;
            case 3: IsoTp(p); break;
            case 4: Kline(p); break;
        }
    }

    void Device(byte[] p)
    {
        byte c = p[0];
        // the batch thread asks the modules under the vehicle's lock: start and stop it outside that lock
        if (c == 50) StartBatch(p.Skip(1).ToArray());
        if (c == 51) StopBatch();
        if (c == 4 || c == 48 || c == 242) CloseChannels(); // reinitialise, reboot (no reply), reset
        lock (vehicle)
            switch (c)
            {
                case 0: Send(0, With(c, Encoding.UTF8.GetBytes(vehicle.AdapterVersion))); break;
                case 1: Send(0, With(c, Encoding.UTF8.GetBytes(vehicle.AdapterSerial))); break;
                case 3: Send(0, c, 1); break;
                case 2: break; // calibrate: no reply
                case 6: Send(0, With(c, vehicle.HardwareId)); break;
                case 7: Send(0, c, vehicle.Model); break;
                case 8: Send(0, With(c, Le32(vehicle.Counter))); break;
                case 9: vehicle.Counter = U32(p, 1); Send(0, c, 1); break;
                case 10: Send(0, With(c, Encoding.UTF8.GetBytes(vehicle.Label))); break;
                case 11: vehicle.Label = Encoding.UTF8.GetString(p, 1, p.Length - 1); Send(0, c, 1); break;
                case 14: Send(0, With(c, Le32(vehicle.Index))); break;
                case 15: vehicle.Index = U32(p, 1); Send(0, c, 1); break;
                case 16: firmware = new List<byte>(); Send(0, c, 0); break;
                case 17:
                    bool inOrder = firmware != null && U32(p, 1) * 1024 == firmware.Count;
                    if (inOrder) firmware.AddRange(p.Skip(5));
                    Send(0, c, (byte)(inOrder ? 0 : 1));
                    break;
                case 18:
                    Console.WriteLine("firmware received: " + (firmware?.Count ?? 0) + " bytes");
                    vehicle.Firmware = firmware?.ToArray();
                    firmware = null;
                    Send(0, c, 0);
                    break;
                case 19:
                {
                    string name = Encoding.UTF8.GetString(p, 1, p.Length - 1);
                    Send(0, vehicle.Info.TryGetValue(name, out var info) ? With(c, new[] { info.kind }.Concat(Le32(info.value)).ToArray()) : new[] { c });
                    break;
                }
                case 20: vehicle.Info[Encoding.UTF8.GetString(p, 6, p.Length - 6)] = (p[1], U32(p, 2)); Send(0, c, 1); break;
                case 21:
                {
                    // a new passcode is taken when there is none yet or the interface is unlocked
                    bool allowed = vehicle.Pin == "" || unlocked;
                    if (allowed) vehicle.Pin = Encoding.UTF8.GetString(p, 1, p.Length - 1);
                    Console.WriteLine(allowed ? "passcode set" : "passcode change refused (locked)");
                    Send(0, c, (byte)(allowed ? 1 : 0));
                    break;
                }
                case 32:
                {
                    int end = Array.IndexOf(p, (byte)0, 1);
                    fileName = Encoding.ASCII.GetString(p, 1, end - 1);
                    fileSize = (int)U32(p, end + 1);
                    file = new List<byte>();
                    Send(0, c, 0);
                    break;
                }
                case 33: file?.AddRange(p.Skip(1)); Send(0, c, (byte)(file == null ? 1 : 0)); break;
                case 34:
                {
                    bool complete = file != null && file.Count >= fileSize;
                    if (complete) vehicle.Files[fileName] = file.Take(fileSize).ToArray();
                    Console.WriteLine(complete ? "file " + fileName + " stored (" + fileSize + " bytes)" : "file incomplete");
                    file = null;
                    Send(0, c, (byte)(complete ? 0 : 1));
                    break;
                }
                case 35:
                {
                    // 0: the passcode is right and the interface unlocked; 1: wrong; 2: locked out (three
                    // wrong ones in a row lock it for ten seconds)
                    bool right = vehicle.Pin != "" && Encoding.UTF8.GetString(p, 1, p.Length - 1) == vehicle.Pin;
                    byte answer = DateTime.UtcNow < vehicle.LockedUntil ? (byte)2 : right ? (byte)0 : (byte)1;
                    if (answer == 0) { unlocked = true; vehicle.WrongPins = 0; }
                    if (answer == 1 && ++vehicle.WrongPins >= 3) { vehicle.LockedUntil = DateTime.UtcNow.AddSeconds(10); vehicle.WrongPins = 0; answer = 2; }
                    Console.WriteLine(answer == 0 ? "passcode accepted" : answer == 1 ? "wrong passcode refused" : "passcode locked out");
                    Send(0, c, answer);
                    break;
                }
                case 49: Send(0, With(c, p.Skip(2).Select(b => (byte)(b ^ p[1])).ToArray())); break;
                case 52: Send(0, c, (byte)(unlocked ? 1 : 0)); break;
                case 54: Send(0, c, (byte)(vehicle.Pin != "" ? 1 : 0)); break;
                case 241: Send(0, c, 0); break;
                case 242: Send(0, c, 0); break;
            }
    }

    void CloseChannels()
    {
        canOpen = isoTpOpen = klineOpen = false;
        StopBatch();
    }

    IEnumerable<Ecu> EcusFor(int requestId) =>
        vehicle.Ecus.Where(e => e.RequestId == requestId || (requestId == 0x7DF && e.RequestId >= 0));

    void IsoTp(byte[] p)
    {
        byte c = p[0];
        switch (c)
        {
            case 0: isoTpOpen = true; Send(3, c, 1); break;
            case 1: isoTpOpen = false; break;
            case 2: isoTpRequestId = (int)U32(p, 3); isoTpResponseId = (int)U32(p, 8); break;
            case 4: Send(3, c, (byte)Math.Min(p[1] | p[2] << 8, 32)); break;
            case 32:
                Send(3, c, (byte)(isoTpOpen ? 1 : 0));
                if (isoTpOpen) AnswerIsoTp(p.Skip(1).ToArray());
                break;
            case 33: case 35: Send(3, c, (byte)(isoTpOpen ? 1 : 0)); break;
            case 34: if (isoTpOpen) AnswerIsoTp(p.Skip(1).ToArray()); break;
        }
    }

    void AnswerIsoTp(byte[] request)
    {
        foreach (var ecu in EcusFor(isoTpRequestId))
            foreach (var reply in ecu.Handle(request, false))
                Send(3, With(16, reply));
    }

    Ecu KlineEcu(byte target) => vehicle.Ecus.FirstOrDefault(e => e.KlineAddress == target);

    void Kline(byte[] p)
    {
        byte c = p[0];
        switch (c)
        {
            case 0: klineOpen = true; Send(4, c, 1); break;
            case 1: klineOpen = false; break;
            case 2:
                // init (5-baud or fast) of the module addressed by the last argument: its key bytes
                bool found = klineOpen && KlineEcu(p[7]) != null;
                Send(4, found ? new byte[] { c, 1, 0xEF, 0x8F } : new byte[] { c, 0, 0, 0 });
                break;
            case 4: Send(4, c, 1); break;
            case 32:
            {
                var ecu = KlineEcu(p[4]);
                Send(4, c, (byte)(klineOpen ? 1 : 0));
                if (klineOpen && ecu != null)
                    foreach (var reply in ecu.Handle(p.Skip(5).ToArray(), true))
                        Send(4, new byte[] { 16, p[1], p[4], p[3] }.Concat(reply).ToArray());
                break;
            }
        }
    }

    void RawCan(byte[] p)
    {
        byte c = p[0];
        switch (c)
        {
            case 0: canOpen = true; canPaused = false; canFilters.Clear(); Send(2, c, 1); break;
            case 1: canOpen = false; break;
            case 2: canPaused = true; break;
            case 3: case 4:
                lock (canFilters) canFilters.Add((p[2] != 0, U32(p, 3), U32(p, 7)));
                Send(2, c, 1);
                break;
            case 32:
            {
                int n = p[1];
                Send(2, c, (byte)(canOpen ? n : 0));
                for (int i = 0, at = 2; canOpen && i < n && at + 14 <= p.Length; i++, at += 14)
                {
                    int id = (int)U32(p, at), length = Math.Min((int)p[at + 5], 8);
                    byte[] data = p.Skip(at + 6).Take(length).ToArray();
                    // a single-frame ISO-TP request to a module: its reply as ISO-TP frames
                    if (length > 1 && data[0] >> 4 == 0 && (data[0] & 15) > 0)
                        foreach (var ecu in EcusFor(id))
                            foreach (var reply in ecu.Handle(data.Skip(1).Take(data[0] & 15).ToArray(), false))
                                SendCan(ecu.ResponseId, IsoTpFrames(reply));
                }
                break;
            }
        }
    }

    static List<byte[]> IsoTpFrames(byte[] message)
    {
        var frames = new List<byte[]>();
        if (message.Length <= 7)
        {
            frames.Add(new[] { (byte)message.Length }.Concat(message).ToArray());
            return frames;
        }
        frames.Add(new[] { (byte)(0x10 | message.Length >> 8), (byte)message.Length }.Concat(message.Take(6)).ToArray());
        for (int at = 6, sequence = 1; at < message.Length; at += 7, sequence++)
            frames.Add(new[] { (byte)(0x20 | sequence & 15) }.Concat(message.Skip(at).Take(7)).ToArray());
        return frames;
    }

    bool Passes(uint id)
    {
        lock (canFilters)
            return canFilters.Count == 0 || canFilters.Any(f => (id & f.mask) == (f.id & f.mask));
    }

    /// <summary>Received CAN frames: 16, count, then 14-byte records (id, complete flag, length, 8 data bytes).</summary>
    void SendCan(int id, List<byte[]> frames)
    {
        if (!canOpen || canPaused || !Passes((uint)id)) return;
        var payload = new List<byte> { 16, (byte)frames.Count };
        foreach (var data in frames)
        {
            payload.AddRange(Le32((uint)id));
            payload.Add(1);
            payload.Add((byte)data.Length);
            payload.AddRange(data.Concat(new byte[8]).Take(8));
        }
        Send(2, payload.ToArray());
    }

    /// <summary>While the raw CAN channel is open, each module sends its broadcast values ten times a second.</summary>
    void BroadcastCan()
    {
        while (!closed)
        {
            Thread.Sleep(100);
            if (!canOpen) continue;
            lock (vehicle)
                foreach (var ecu in vehicle.Ecus)
                    foreach (var value in ecu.Values.Where(v => v.CanId >= 0))
                        SendCan(value.CanId, new List<byte[]> { value.Encode(vehicle.Seconds) });
        }
    }

    /// <summary>
    /// Batch logging: the request list (records 0,0 + ISO-TP or K-line addressing, then 1, length, request)
    /// is run over and over; each round's replies come between a start and a time frame (type 5), until Save.
    /// </summary>
    static bool Parses(byte[] list, int at) =>
        at == list.Length || at < list.Length && (list[at] == 1 ? at + 1 < list.Length && Parses(list, at + 2 + list[at + 1])
            : at + 1 < list.Length && list[at] == 0 && list[at + 1] == 0 && (Parses(list, at + 13) || Parses(list, at + 6)));

    void StartBatch(byte[] list)
    {
        Func<byte[], List<byte[]>> ask = null;
        byte type = 3;
        byte[] prefix = { 16 };
        var requests = new List<(Func<byte[], List<byte[]>>, byte, byte[], byte[])>();
        for (int at = 0; at < list.Length;)
        {
            if (list[at] == 1)
            {
                byte[] request = list.Skip(at + 2).Take(list[at + 1]).ToArray();
                requests.Add((ask, type, prefix, request));
                at += 2 + list[at + 1];
            }
            else if (!Parses(list, at + 13))
            {
                // K-line record: 0, 0, fast init, kind, tester, module
                var ecu = KlineEcu(list[at + 5]);
                ask = r => ecu?.Handle(r, true) ?? new List<byte[]>();
                type = 4;
                prefix = new byte[] { 16, list[at + 3], list[at + 5], list[at + 4] };
                at += 6;
            }
            else
            {
                // ISO-TP record: 0, 0, flags, request id (4, big-endian), priority, response id (4), retries
                int requestId = (list[at + 3] << 24) | (list[at + 4] << 16) | (list[at + 5] << 8) | list[at + 6];
                var ecus = EcusFor(requestId).ToList();
                ask = r => ecus.SelectMany(e => e.Handle(r, false)).ToList();
                type = 3;
                prefix = new byte[] { 16 };
                at += 13;
            }
        }
        StopBatch();
        var cancel = batch = new CancellationTokenSource();
        Send(0, 50, 1);
        batchThread = new Thread(() =>
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Send(5, 4);
            while (!cancel.IsCancellationRequested && !closed)
            {
                foreach (var (answer, frameType, head, request) in requests)
                {
                    var replies = answer?.Invoke(request) ?? new List<byte[]>();
                    Send(frameType, head.Concat(replies.FirstOrDefault() ?? new byte[] { 0x7F, request[0], 0x11 }).ToArray());
                }
                Send(5, new byte[] { 5 }.Concat(Le32((uint)clock.ElapsedMilliseconds)).ToArray());
                Thread.Sleep(50);
            }
            Send(5, new byte[] { 6 }.Concat(Le32((uint)clock.ElapsedMilliseconds)).Append((byte)0).ToArray());
        }) { IsBackground = true };
        batchThread.Start();
    }

    /// <summary>Ends a running batch: its end frame goes out before the answer to anything that follows.</summary>
    void StopBatch()
    {
        batch?.Cancel();
        batchThread?.Join();
        batchThread = null;
    }
}
