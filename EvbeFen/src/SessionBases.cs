/// <summary>
/// Session bases that the code's sessions derive from and that it does not hold, on BaseService
/// like the other sessions made with (IEcuSession, EcuProvider):
/// - SessionError: a session that stands for an error (ConfigurationError, ResourceError); it
///   keeps the title its subclass sets.
/// - FlashSessionBase: the ROM flash session of a module image (FlashBlockA, FlashBlockB name the
///   image); the flashing workflow is not in the code, so it has none.
/// - ObfuscatedFileProtocol: the session of a loader payload (GenericImage, LookupDescriptor,
///   PrimaryRequestHandler name its resource, where it starts and where it loads in the unit's
///   memory; its checksum is on unless they turn it off); nothing names those sessions and their
///   workflow is not in the code, so it has none.
/// </summary>
internal abstract class SessionError : BaseService
{
    protected SessionError(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    public string Title { get; private set; }

    protected void SetTitle(string title)
    {
        Title = title;
    }
}

internal abstract class FlashSessionBase : BaseService
{
    protected FlashSessionBase(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected abstract string ImageName { get; }
}

internal abstract class ObfuscatedFileProtocol : BaseService
{
    protected ObfuscatedFileProtocol(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected abstract string ResourceName { get; }

    protected abstract uint StartAddress { get; }

    protected abstract uint BaseAddress { get; }

    protected virtual bool ChecksumEnabled => true;
}
