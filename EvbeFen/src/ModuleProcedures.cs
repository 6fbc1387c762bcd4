using System;

/// <summary>
/// The procedures the module profiles and vehicles name by type (ParserType, ExtraModuleType,
/// DataType, AltModuleType, VinDataType, ItemType, Options) and that the code does not hold: the
/// ROM flash, upload and security-access steps and the vehicles' session procedures. What they
/// send to a module is not in the code, so each runs as not supported.
/// </summary>
internal class BlockDecoderA : ProcedureBase
{
    public BlockDecoderA(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("BlockDecoderA: its commands are not in the code");
}

internal class DownloadCommand : ProcedureBase
{
    public DownloadCommand(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("DownloadCommand: its commands are not in the code");
}

internal class FileUploader : ProcedureBase
{
    public FileUploader(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("FileUploader: its commands are not in the code");
}

internal class FirmwareWriter : ProcedureBase
{
    public FirmwareWriter(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("FirmwareWriter: its commands are not in the code");
}

internal class FlashImageParser : ProcedureBase
{
    public FlashImageParser(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("FlashImageParser: its commands are not in the code");
}

internal class FlashImageWriter : ProcedureBase
{
    public FlashImageWriter(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("FlashImageWriter: its commands are not in the code");
}

internal class FlashImageWriter2 : ProcedureBase
{
    public FlashImageWriter2(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("FlashImageWriter2: its commands are not in the code");
}

internal class ForwardTransform : ProcedureBase
{
    public ForwardTransform(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("ForwardTransform: its commands are not in the code");
}

internal class FrameRequest : ProcedureBase
{
    public FrameRequest(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("FrameRequest: its commands are not in the code");
}

internal class InverseTransform : ProcedureBase
{
    public InverseTransform(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("InverseTransform: its commands are not in the code");
}

internal class PaddingTransform : ProcedureBase
{
    public PaddingTransform(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("PaddingTransform: its commands are not in the code");
}

internal class ProgramFlashTertiary : ProcedureBase
{
    public ProgramFlashTertiary(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("ProgramFlashTertiary: its commands are not in the code");
}

internal class ResetCommand : ProcedureBase
{
    public ResetCommand(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("ResetCommand: its commands are not in the code");
}

internal class SecurityAccessService : ProcedureBase
{
    public SecurityAccessService(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("SecurityAccessService: its commands are not in the code");
}

internal class SeedKeyAccess : ProcedureBase
{
    public SeedKeyAccess(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("SeedKeyAccess: its commands are not in the code");
}

internal class SessionProcedureTwo : ProcedureBase
{
    public SessionProcedureTwo(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("SessionProcedureTwo: its commands are not in the code");
}

internal class TwoPhaseBetaProcedure : ProcedureBase
{
    public TwoPhaseBetaProcedure(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("TwoPhaseBetaProcedure: its commands are not in the code");
}

internal class UploadCommand : ProcedureBase
{
    public UploadCommand(IEcuSession session) : base(session)
    {
    }

    public override void Execute() => throw new NotSupportedException("UploadCommand: its commands are not in the code");
}

internal class DiagnosticSessionTask : SessionTask
{
    public override void Run(IEcuSession session) => throw new NotSupportedException("DiagnosticSessionTask: its commands are not in the code");
}

/// <summary>The session steps the ECU profiles replay (OnSuccessGroup, OnCompletionGroup) and do not hold.</summary>
internal class ResetOperation : PayloadReplayer
{
    public ResetOperation() : base(null)
    {
    }

    public override void Replay(ProtocolHandler2 handler) => throw new NotSupportedException("ResetOperation: its commands are not in the code");
}

internal class StatusCheckOperation : PayloadReplayer
{
    public StatusCheckOperation() : base(null)
    {
    }

    public override void Replay(ProtocolHandler2 handler) => throw new NotSupportedException("StatusCheckOperation: its commands are not in the code");
}

/// <summary>The session a Volkswagen ECM enters before it is logged (ProtocolSettings.Validator); not held.</summary>
internal class SecureChannelCommand : FrameValidator
{
    public SecureChannelCommand() : base(null)
    {
    }

    public override void Validate(Message connection) => throw new NotSupportedException("SecureChannelCommand: its commands are not in the code");
}

/// <summary>The code table (DecoderType) ObdEcmProfile names; its entries are not in the code.</summary>
internal class KeyValueStore : KeyValueStoreBase
{
}
