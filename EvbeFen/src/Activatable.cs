#nullable enable

using System;

/// <summary>
/// Base class for a handler that can be enabled and disabled
/// </summary>
internal abstract class Activatable
{
    private readonly IEcuConnection context;

    private readonly EcuProfile descriptor;

    private readonly bool isFixed;

    /// <summary>
    /// Changed only through Enable and Disable, which make the handler's states alternate strictly.
    /// </summary>
    private bool isActive;

    /// <summary>
    /// Gets the connection this handler works with
    /// </summary>
    protected IEcuConnection Context => context;

    /// <summary>
    /// Gets the profile this handler was created for
    /// </summary>
    protected EcuProfile Descriptor => descriptor;

    /// <summary>
    /// Virtual so a subclass can report a fixed state. The backing field is only read here and is
    /// never assigned in this class.
    /// </summary>
    public virtual bool IsFixed => isFixed;

    /// <summary>
    /// Gets a bool value indicating if this handler is enabled
    /// </summary>
    public bool IsActive
    {
        get => isActive;
        private set => isActive = value;
    }

    protected Activatable(IEcuConnection connection, EcuProfile profile)
    {
        context = connection;
        descriptor = profile;
    }

    /// <summary>
    /// Create a new handler instance
    /// </summary>
    /// <param name="name">Handler name</param>
    /// <param name="connection">The connection to use</param>
    /// <param name="profile">The profile to use</param>
    public static Activatable Create(string name, IEcuConnection connection, EcuProfile profile)
    {
        return HandlerRegistry.CreateHandler(name, connection, profile);
    }

    /// <inheritdoc cref="IsActive" />
    public void Enable()
    {
        // A double enable throws instead of being ignored, so OnEntered never runs twice in a row.
        if (IsActive)
        {
            throw new Exception("Unable to enable already enabled data source.");
        }

        // Call overridable event handler
        OnEntered();

        // Mark as enabled
        IsActive = true;
    }

    /// <inheritdoc cref="IsActive" />
    public void Disable()
    {
        if (!IsActive)
        {
            throw new Exception("Unable to disable already non-enabled data source.");
        }

        // Call overridable event handler
        OnLeft();

        // Mark as non-enabled
        IsActive = false;
    }

    /// <summary>
    /// Called when the handler is enabled.
    /// </summary>
    protected virtual void OnEntered()
    {
    }

    /// <summary>
    /// Called when the handler is disabled.
    /// </summary>
    protected virtual void OnLeft()
    {
    }

    /// <summary>
    /// Connects the session and runs the definition's probe handler, disconnecting again if that fails
    /// </summary>
    protected void ExecuteProbe(EcuDefinition definition, ProtocolSession session)
    {
        // Connect sits outside the try: if it throws, no Disconnect is attempted. On success the
        // session is left connected for the caller.
        session.Connect();

        try
        {
            // A null probe handler is skipped, leaving the session connected with no probe run.
            definition.ProbeHandler?.Interpret(session);
        }
        catch
        {
            // Disconnect runs only on failure, and the original exception is rethrown with its
            // stack preserved.
            session.Disconnect();
            throw;
        }
    }

    /// <summary>
    /// Runs the definition's read handler and always disconnects the session afterwards
    /// </summary>
    protected void ExecuteFinally(EcuDefinition definition, ProtocolSession session)
    {
        try
        {
            definition.ReadHandler?.Interpret(session);
        }
        finally
        {
            // This disconnects even when the read succeeds, so the session must not be reused
            // afterwards without reconnecting.
            session.Disconnect();
        }
    }

    /// <summary>
    /// Creates the protocol session that suits the supplied definition
    /// </summary>
    protected ProtocolSession CreateHandler(EcuDefinition definition)
    {
        ProtocolSession? session = null;

        // A memory layout takes priority, so ConnectionSettings are ignored when both are set.
        if (definition.MemoryLayout != null)
        {
            session = new ChannelTransport(Context, definition.MaxBufferSize, definition.MemoryLayout);
        }
        else if (definition.ConnectionSettings != null)
        {
            session = new EcuSession(Context, definition.BaudRate, definition.ConnectionSettings);
        }

        if (session == null)
        {
            // Thrown when the definition has neither a memory layout nor connection settings.
            throw new Exception(string.Format(ResourceText.GetString(24784), definition.ShortName));
        }

        return session;
    }
}
