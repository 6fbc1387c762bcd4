using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// The module flash runner the flash screens take as the vehicle's device (registered by the
/// logging preferences manager). Each module is read and written by the programmer its definition
/// names (ProtocolType); a ROM read is saved as the plain image, and a flash file holds its image
/// under ImageEntry.
/// </summary>
internal class TestRunner : Activatable
{
    /// <summary>
    /// The flash file's entry that holds the ROM image (the code names none; entry names are at most
    /// eight characters).
    /// </summary>
    public const string ImageEntry = "ROM";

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

    /// <summary>
    /// Flashes the image of the flash file to the module once the user confirms it; a refusal
    /// cancels the run before anything is sent.
    /// </summary>
    public async Task RunAsync(EcuDefinition ecu, string filePath, IProgress<NamedValue> progress)
    {
        byte[] image;
        using (PackedArchive archive = PackedArchive.OpenFile(filePath, true))
            image = archive.GetBytes(ImageEntry);

        var confirmation = new ConfirmationEventArgs(ecu.DisplayName, Path.GetFileNameWithoutExtension(filePath));
        StatusChanged?.Invoke(this, confirmation);
        if (!await confirmation.Result)
            throw new OperationCanceledException();

        FlashProgrammer programmer = CreateProgrammer(ecu);
        await Task.Run(() => programmer.WriteRom(ecu, image, (name, percent) => progress.Report(new NamedValue(name, percent))));
    }

    /// <summary>
    /// Reads the module's ROM into the file.
    /// </summary>
    public async Task RunSessionAsync(EcuDefinition ecu, string filePath, IProgress<NamedValue> progress)
    {
        FlashProgrammer programmer = CreateProgrammer(ecu);
        byte[] image = await Task.Run(() => programmer.ReadRom(ecu, percent => progress.Report(new NamedValue(ecu.DisplayName, percent))));
        File.WriteAllBytes(filePath, image);
    }

    /// <summary>
    /// Whether the module's ROM can be read: its definition names a programmer.
    /// </summary>
    public bool CanRun(EcuDefinition ecu)
    {
        return ecu.HasProtocolType;
    }

    /// <summary>
    /// The hashes of the original ROMs the ROM database knows for the module's calibration label,
    /// which the flash files made for them keep: the database is not in the code, so none are known.
    /// </summary>
    public IEnumerable<string> Search(EcuDefinition ecu, string label)
    {
        return new string[0];
    }

    public bool HasMatches(EcuDefinition ecu, string label)
    {
        return Search(ecu, label).Any();
    }

    private FlashProgrammer CreateProgrammer(EcuDefinition ecu)
    {
        if (!ecu.HasProtocolType)
            throw new TransferException();
        return (FlashProgrammer)Activator.CreateInstance(ecu.ProtocolType, Context, Descriptor);
    }
}
