using System;
/// <summary>
/// The session handlers SettingsManager registers (SessionFactory.RegisterAll) and that the code does
/// not hold, one family in one file: sessions on BaseService, the base the other registered types
/// share, made with its (IEcuSession, EcuProvider) constructor, with no behaviour beyond it. The
/// feature sessions whose screens read and write the ECM's tables (AbsStateSwitch, SampleProcessor,
/// SensorValues) are in FeatureSessions.cs.
/// </summary>
internal class CaptureHandler : BaseService
{
    public CaptureHandler(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}

internal class DefaultHandler : BaseService
{
    public DefaultHandler(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}

internal class DeviceConfigurator : BaseService
{
    public DeviceConfigurator(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    // The page list configuration screen's commands (PageListScreen); their names and what they
    // send are not in the code.
    public string[] GetCommandNames() => throw new NotSupportedException();
    public System.Threading.Tasks.Task ConfigureDeviceAsync() => throw new NotSupportedException();
    public System.Threading.Tasks.Task SendCommandAsync(int index) => throw new NotSupportedException();
}

internal class NetworkHandler : BaseService
{
    public NetworkHandler(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}

internal class QueueHandler : BaseService
{
    public QueueHandler(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}

internal class SharedPortSession : BaseService
{
    public SharedPortSession(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    // The device setup screen's command and failure check (DeviceSetupScreen); what they send is not in the code.
    public System.Threading.Tasks.Task SendCommandAsync() => throw new NotSupportedException();
    public System.Threading.Tasks.Task<bool> HasFailedAsync() => throw new NotSupportedException();
}

internal class SharedPortWriter : BaseService
{
    public SharedPortWriter(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    // The device setup screen's send (ActionScreen); what it sends is not in the code.
    public System.Threading.Tasks.Task SendAsync() => throw new NotSupportedException();
}

internal class SyncHandler : BaseService
{
    public SyncHandler(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}

internal class TpmsController : BaseService
{
    public TpmsController(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}

internal class TraceHandler : BaseService
{
    public TraceHandler(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }
}
