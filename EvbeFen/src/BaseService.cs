using System;

abstract class BaseService
{
    private readonly IEcuSession vehicleInterface;
    private readonly EcuProvider dataSource;
    private readonly bool isReadOnly;
    private bool enabled;

    protected IEcuSession VehicleInterface { get { return vehicleInterface; } }
    protected EcuProvider DataSource { get { return dataSource; } }
    /// <summary>
    /// IsReadOnly reports a field that no constructor shown here sets, so it stays
    /// false unless overridden.
    /// </summary>
    public virtual bool IsReadOnly { get { return isReadOnly; } }
    public bool IsActive { get { return enabled; } private set { enabled = value; } }


    protected BaseService (IEcuSession vi, EcuProvider c)
    {
        vehicleInterface = vi;
        dataSource = c;
    }

    public static BaseService Create (string serviceType, IEcuSession vi, EcuProvider cf)
    {
        var svc = SessionFactory.Create(serviceType, vi, cf);
        return svc;
    }

    /// <summary>
    /// Enable the service
    /// </summary>
    public void Start ()
    {
        if (IsActive)
            throw new Exception("Service already enabled");

        OnStart();

        IsActive = true;
    }

    /// <summary>
    /// Disable the service
    /// </summary>
    public void Stop()
    {
        if (!IsActive)
            throw new Exception("Service already disabled");

        OnStop();

        IsActive = false;
    }

    protected virtual void OnStart ()
    {
    }

    protected virtual void OnStop ()
    {
    }

    /// <summary>
    /// Connects and replays the success group, disconnecting only on failure; on success the
    /// connection is left open for the caller, normally closed later by CloseConnection.
    /// </summary>
    protected void OpenConnection(EcuInfo2 op, ProtocolHandler2 runner)
    {
        runner.Connect();
        try
        {
            PayloadReplayer grp = op.OnSuccessGroup;
            grp?.Replay(runner);
        }
        catch
        {
            runner.Disconnect();
            throw;
        }
    }

    /// <summary>
    /// Always disconnects, even when the completion replay throws, so it must follow a successful
    /// OpenConnection on the same runner.
    /// </summary>
    protected void CloseConnection(EcuInfo2 op, ProtocolHandler2 runner)
    {
        try
        {
            PayloadReplayer grp = op.OnCompletionGroup;
            grp?.Replay(runner);
        }
        finally
        {
            runner.Disconnect();
        }
    }


    protected ProtocolHandler2 CreateRequest(EcuInfo2 op)
    {
        return CreateRequest(op, ReadContext.Default);
    }

    /// <summary>
    /// An address range takes precedence over access options; when neither is present the operation
    /// cannot run on this interface and an exception is thrown.
    /// </summary>
    protected ProtocolHandler2 CreateRequest(EcuInfo2 op, ReadContext context)
    {
        ProtocolHandler2 atomicOp = null;

        AddressRange2 range = op.GetAddressRange(context);
        AccessOptions options = op.GetAccessOptions(context);

        if (range != null)
        {
            atomicOp = new SlotStore(VehicleInterface, op.SlotLayout, range);
        }
        else if (options != null)
        {
            atomicOp = new DeviceSession(VehicleInterface, op.GetAccessTarget(context), options);
        }

        if (atomicOp == null)
        {
            throw new Exception($"Operation named '{op.Name}' not supported by the supplied vehicle interface");
        }

        return atomicOp;
    }
}
