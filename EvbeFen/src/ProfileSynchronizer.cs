/*
 * Tracks an on/off status of the ABS module on the connected ECU. On entry it probes the module,
 * reads the status once, raises StateChanged and starts the worker. OnRun then polls the status
 * and posts StateChanged through the Dispatcher when it changes. SetActive queues a write, and
 * leaving stops the worker before the final exchange.
 */
using System;

class ProfileSynchronizer : QueuedWorker
{
    private bool isActive;
    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    public event EventHandler<bool>? StateChanged;

    private ProtocolSession Session => session;
    private EcuDefinition Definition => definition;

    public ProfileSynchronizer(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        definition = profile.FindModule(EvbeFen.EcuType.Abs);
        session = CreateHandler(Definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(Definition, Session);
        isActive = ReadStatus();
        var eventHandler = StateChanged;
        eventHandler?.Invoke(this, isActive);
        StartWorker();
    }

    protected override void OnLeft()
    {
        StopWorker();
        ExecuteFinally(Definition, Session);
        base.OnLeft();
    }

    public bool IsActive4()
    {
        return isActive;
    }

    public void SetActive(bool active)
    {
        Enqueue(() =>
        {
            WriteStatus(active);
            // The cached flag changes only after Exchange returns, so a write that throws leaves
            // it as it was.
            isActive = active;
        }, ResourceText.GetString(28311));
    }

    protected override void OnRun()
    {
        bool value = false;
        bool flag = false;
        // When IsActive2 is false, value and flag both stay false, so the flag is reset to false
        // and an event is posted on every such run.
        if (IsActive2)
        {
            value = ReadStatus();
            flag = value == isActive;
        }
        if (!flag)
        {
            isActive = value;
            Dispatcher.Post(() =>
            {
                var eventHandler = StateChanged;
                if (eventHandler == null) return;
                eventHandler(this, value);
            });
        }
    }

    private bool ReadStatus()
    {
        var request = new Request((byte)0x10, new byte[] { 0x5F });
        Reply response = Session.Exchange(request);
        // Only a one-byte reply is accepted: 0x40 decodes to false, 0x01 to true, and any other
        // byte throws.
        if (response.Payload.Length != 1)
        {
            throw new Exception("Invalid response while trying to read abs status");
        }
        byte result = response.Payload[0];
        if (result == 0x40)
        {
            return false;
        }
        else if (result == 0x01)
        {
            return true;
        }
        else
        {
            throw new Exception("Invalid result");
        }
    }

    private void WriteStatus(bool active)
    {
        // Uses the same bytes that ReadStatus decodes, so writing true sends 0x01 and writing
        // false sends 0x40.
        byte value = active ? (byte)0x01 : (byte)0x40;
        var request = new Request((byte)0x10, new byte[] { value });
        Session.Exchange(request);
    }
}
