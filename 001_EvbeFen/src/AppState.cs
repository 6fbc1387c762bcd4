using System;
using System.Threading.Tasks;

/// <summary>
/// The ROM flash and ROM read session the flash screens take as the current session (registered by
/// the settings manager). Only its making is here: flashing, reading and the lock and original-ROM
/// checks need the modules' flash engines, which are not in the code.
/// </summary>
internal class AppState : BaseService
{
    public AppState(IEcuSession vehicleInterface, EcuProvider provider) : base(vehicleInterface, provider)
    {
    }

    // What the flash screen (FlashPage) and the flash file list (ItemListController2) call.
    public event EventHandler<DiagnosticInfo> DiagnosticReportReady;
    public event EventHandler<PromptDialog> PromptRequested;
    public string LogFilePath { get; set; }
    public CachedFileStore FileStore { get; set; }

    public Task FlashAsync(EcuInfo2 ecu, string firmwarePath, IProgress<NameIndexPair> progress) => throw new NotSupportedException(NoEngine);

    public Task ReadRomAsync(EcuInfo2 ecu, string dumpPath, IProgress<NameIndexPair> progress) => throw new NotSupportedException(NoEngine);

    public string[] GetSoftwareVersions(EcuInfo2 ecu, string binaryHash) => throw new NotSupportedException(NoEngine);

    const string NoEngine = "The module's flash engine is not in the code";
}
