using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// The module flash runner the flash screens take as the vehicle's device (registered by the
/// logging preferences manager). The flash and ROM read engines are not in the code, so running
/// either, and finding the flash files that suit a module, is not supported.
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

    /// <summary>
    /// Whether the module's ROM can be read: no ROM read engine is in the code.
    /// </summary>
    public bool CanRun(EcuDefinition ecu)
    {
        return false;
    }

    /// <summary>
    /// The hashes of the flash files that suit the module with this calibration label.
    /// </summary>
    public IEnumerable<string> Search(EcuDefinition ecu, string label)
    {
        throw new NotSupportedException("Finding the flash files for " + ecu.ShortName + " is not supported: the flash engine's file matching is not in the code");
    }

    public bool HasMatches(EcuDefinition ecu, string label)
    {
        return Search(ecu, label).Any();
    }
}
