using System;
using System.Threading.Tasks;

/// <summary>
/// The module flash runner the flash screens take as the vehicle's device (registered by the
/// logging preferences manager). The flash and ROM read engines are not in the code, so running
/// either is not supported; the file search members the file screens call are not written yet.
/// </summary>
internal class TestRunner : Activatable
{
    public TestRunner(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
    }

    /// <summary>
    /// The file a run writes its report to.
    /// </summary>
    public string ReportName { get; set; }

    /// <summary>
    /// Raised with the session's settings for telemetry.
    /// </summary>
    public event EventHandler<SessionSettings> MessageReceived;

    /// <summary>
    /// Raised when a run needs the user to confirm a step; the run waits for the answer.
    /// </summary>
    public event EventHandler<ConfirmationEventArgs> StatusChanged;

    public Task RunAsync(EcuDefinition ecu, string filePath, IProgress<NamedValue> progress)
    {
        throw new NotSupportedException("Flashing " + ecu.ShortName + " is not supported: the flash engine is not in the code");
    }

    public Task RunSessionAsync(EcuDefinition ecu, string filePath, IProgress<NamedValue> progress)
    {
        throw new NotSupportedException("Reading the ROM of " + ecu.ShortName + " is not supported: the ROM read engine is not in the code");
    }
}
