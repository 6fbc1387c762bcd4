/*
 * Runs a start and a stop sequence against the profile's ECM definition on a background thread.
 * The handler is built once in the constructor, a probe runs on it when the session is entered,
 * and the final step runs on it when the session is left. Each sequence writes 192, enables, waits
 * for a reply code (6 for start, 3 for stop), then disables with that same code and writes 129.
 */
using System;
using System.Threading.Tasks;




internal class SmartCardSession : DeviceCommandBase
{
  public const int ShortTimeoutMs = 15000;
  public const int LongTimeoutMs = 45000;
  private readonly ProtocolSession session;
  private readonly EcuDefinition definition;

  private ProtocolSession Session => this.session;

  private EcuDefinition Definition => this.definition;

  public SmartCardSession(IEcuConnection connection, EcuProfile profile)
    : base(connection, profile)
  {
    this.definition = profile.Ecm;
    // The handler is built from Definition, so definition must be assigned first.
    this.session = this.CreateHandler(this.Definition);
  }

  protected override void OnEntered()
  {
    base.OnEntered();
    // The base entry runs before the probe, and the base exit runs after the final step, so the
    // handler work is nested inside them.
    this.ExecuteProbe(this.Definition, this.Session);
  }

  protected override void OnLeft()
  {
    this.ExecuteFinally(this.Definition, this.Session);
    base.OnLeft();
  }

  public async Task StartAsync()
  {
    // Task.Run moves the blocking write, enable and wait off the caller's thread.
    await Task.Run(new Action(this.RunStartSequence));
  }

  public async Task StopAsync()
  {
    await Task.Run(new Action(this.RunStopSequence));
  }

  private void RunStartSequence()
  {
    this.Session.WriteValue16OrThrow((byte) 192);
    DeviceCommandBase.SendEnable(this.Session);
    try
    {
      // Waits up to 15000 ms; the disable and mode restore below run even if this throws.
      DeviceCommandBase.WaitForReply(this.Session, (byte) 6, ShortTimeoutMs);
    }
    finally
    {
      // The disable uses the same code 6 that the wait used.
      DeviceCommandBase.SendDisable(this.Session, (byte) 6);
      this.Session.WriteValue16OrThrow((byte) 129);
    }
  }

  private void RunStopSequence()
  {
    this.Session.WriteValue16OrThrow((byte) 192);
    DeviceCommandBase.SendEnable(this.Session);
    try
    {
      // Waits up to 45000 ms, three times the start timeout; the disable and mode restore below run
      // even if this throws.
      DeviceCommandBase.WaitForReply(this.Session, (byte) 3, LongTimeoutMs);
    }
    finally
    {
      DeviceCommandBase.SendDisable(this.Session, (byte) 3);
      this.Session.WriteValue16OrThrow((byte) 129);
    }
  }
}
