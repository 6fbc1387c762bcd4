/// <summary>
/// Base for ECM sessions that send command data as request code 48. Transmit sends a request, and
/// on a Reg39 status it calls the subclass's HandleResponse and resends once. SendCommand builds on
/// Transmit. It retries only on Reg10, for at most three attempts, and throws on any other
/// non-default status.
/// </summary>
internal abstract class SmartCardSessionBase : QueuedWorker
{
  private readonly ProtocolSession channel;
  private readonly EcuDefinition configuration;

  /// <summary>
  /// Transmit calls this between its first and second send when the first status is Reg39.
  /// </summary>
  protected abstract void HandleResponse();

  protected ProtocolSession SessionChannel => this.channel;

  protected EcuDefinition SessionConfiguration => this.configuration;

  public SmartCardSessionBase(IEcuConnection connection, EcuProfile profile)
    : base(connection, profile)
  {
    this.configuration = profile.Ecm;
    this.channel = this.CreateHandler(this.SessionConfiguration);
  }

  protected override void OnEntered()
  {
    base.OnEntered();
    this.ExecuteProbe(this.SessionConfiguration, this.SessionChannel);
  }

  protected override void OnLeft()
  {
    this.ExecuteFinally(this.SessionConfiguration, this.SessionChannel);
    base.OnLeft();
  }

  protected void SendCommand(byte[] data)
  {
    Request request = new Request((byte) 48, data);
    int attempts = 0;
    RegisterId result;
    do
    {
      result = this.Transmit(request, out Reply _);
      attempts++;
      // Any status other than success or Reg10 throws at once and is not retried.
      if (result != default(RegisterId) && result != RegisterId.Reg10)
        throw ProtocolSession.CreateError(result);
    }
    while (result == RegisterId.Reg10 && attempts < 3);
    // Only Reg10 can reach this point, so three Reg10 results in a row throw here.
    if (result != default(RegisterId))
      throw ProtocolSession.CreateError(result);
  }

  protected RegisterId Transmit(
    Request request,
    out Reply reply)
  {
    RegisterId result = this.SessionChannel.SendAndReceive(request, out reply);
    if (result == RegisterId.Reg39)
    {
      this.HandleResponse();
      // The second result is returned as it is, even if it is Reg39 again.
      result = this.SessionChannel.SendAndReceive(request, out reply);
    }
    return result;
  }
}
