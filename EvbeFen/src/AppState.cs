using System;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// The ROM flash and ROM read session the flash screens take as the current session (registered by
/// the settings manager). A module's ROM (RomSize bytes from address 0) is read and written through
/// the memory session the code holds (DiagnosticSession): read by block transfer (0x35, 0x36, 0x37),
/// written after the erase routine by request download (0x34, 0x36, 0x37), then the module is reset.
/// A tune is the image of a tunes archive; a ROM read is kept in a ROM dump archive.
/// </summary>
internal class AppState : BaseService
{
    public AppState(IEcuSession vehicleInterface, EcuProvider provider) : base(vehicleInterface, provider)
    {
    }

    public event EventHandler<DiagnosticInfo> DiagnosticReportReady;
    public event EventHandler<PromptDialog> PromptRequested;
    public string LogFilePath { get; set; }
    public CachedFileStore FileStore { get; set; }

    /// <summary>
    /// Writes the tune's image to the module once the user has confirmed it; a refusal cancels
    /// before anything is sent.
    /// </summary>
    public async Task FlashAsync(EcuInfo2 ecu, string firmwarePath, IProgress<NameIndexPair> progress)
    {
        byte[] image;
        using (PackageArchive archive = PackageArchive.OpenFileVerified(firmwarePath, StringTable.GetString(15954), 0, true))
            image = archive.GetBytes(StringTable.GetString(8396));
        if (image.Length != ecu.RomSize)
            throw new TransferException();

        var prompt = new PromptDialog(ecu.Name, Path.GetFileNameWithoutExtension(firmwarePath));
        PromptRequested?.Invoke(this, prompt);
        if (!await prompt.Answer)
            throw new OperationCanceledException();

        await Task.Run(() => OnModule(ecu, memory =>
        {
            memory.EraseMemory(0, (uint)image.Length);
            memory.WriteImageChecked(image, 0, false, false, done => progress.Report(new NameIndexPair(ecu.Name, (int)(100L * done / image.Length))));
            memory.WaitForReset();
        }));
    }

    /// <summary>
    /// Reads the module's ROM into a ROM dump archive with the interface it was read through.
    /// </summary>
    public async Task ReadRomAsync(EcuInfo2 ecu, string dumpPath, IProgress<NameIndexPair> progress)
    {
        byte[] image = null;
        await Task.Run(() => OnModule(ecu, memory => image = memory.ReadImage(0, (uint)ecu.RomSize, done => progress.Report(new NameIndexPair(ecu.Name, (int)(100L * done / ecu.RomSize))))));
        using (PackageArchive archive = PackageArchive.CreateFile(dumpPath, 3, StringTable.GetString(92719), 0))
        {
            archive.WriteText(StringTable.GetString(92711), VehicleInterface.ReadVersion());
            archive.WriteText(StringTable.GetString(92773), VehicleInterface.ReadSerial());
            archive.WriteEntry(StringTable.GetString(8396), image);
        }
    }

    /// <summary>
    /// The software versions the ROM database knows for the module's calibration: the database is
    /// not in the code, so none are known.
    /// </summary>
    public string[] GetSoftwareVersions(EcuInfo2 ecu, string binaryHash)
    {
        return new string[0];
    }

    /// <summary>
    /// Whether the tuner has the original ROM of this calibration (the ROM database): none is
    /// known, so a ROM dump is asked for.
    /// </summary>
    public bool SupportsTable(EcuInfo2 ecu, string tableNames)
    {
        // The ROM database would tell which map tables can be flashed; it is not in the code.
        return false;
    }

    public bool HasOriginalRom(EcuInfo2 ecu, string calId)
    {
        return GetSoftwareVersions(ecu, calId).Length != 0;
    }

    /// <summary>
    /// Whether the module's ROM can be read (the twin of TestRunner.CanRun): it has a ROM size.
    /// </summary>
    public bool IsLocked(EcuInfo2 ecu)
    {
        return ecu.RomSize > 0;
    }

    private void OnModule(EcuInfo2 ecu, Action<ModuleMemory> work)
    {
        ProtocolHandler2 handler = CreateRequest(ecu);
        OpenConnection(ecu, handler);
        try
        {
            work(new ModuleMemory(handler));
        }
        finally
        {
            CloseConnection(ecu, handler);
        }
    }

    /// <summary>
    /// The memory session of a module: reads by block transfer, writes uncompressed.
    /// </summary>
    internal class ModuleMemory : DiagnosticSession
    {
        public ModuleMemory(ProtocolHandler2 handler) : base(handler)
        {
        }

        public override bool SupportsBlockTransfer => true;
        public override bool SupportsAddressRead => false;
        public override bool SupportsWrite => false;
        public override bool SupportsIdentifier => false;
    }
}
