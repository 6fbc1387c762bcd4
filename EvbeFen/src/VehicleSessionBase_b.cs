/*
 * Opens, closes and backgrounds a vehicle communication channel, keeping the raw session in
 * ActiveSession, a LoggingConnection wrapper in Transport and the connection string in ActiveKey.
 * Open and ConnectAsync fill these fields in order and clear the session and key again if any step
 * throws, while ReleaseResources nulls them along with the cached vehicle and interface data.
 * EnterBackground either runs SuspendForBackground at once or, inside a batch, only marks it
 * pending. SuspendForBackground records in deviceDisabled and connectionsStarted what it changed,
 * and ResumeFromBackground reads those flags to undo exactly those steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using EvbeFen.App;

internal abstract partial class VehicleSessionBase<TSettings> where TSettings : SettingsBase
{
    /// <summary>
    /// open the communication channel
    /// </summary>
    /// <param name="connectionInfo">the connection info</param>
    public void Open(string connectionInfo)
    { if (connectionInfo == null) { throw new ArgumentNullException(ResourceText.GetString(16018)); }

      System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16000));

      // If any step throws, the catch drops an assigned session and key, closes an active
      // connection manager and rethrows the original exception.
      try
      { isInitialised = false;
        bool isDemoVehicle = connectionInfo == ResourceText.GetString(15986);
        TcpTransport adapterInfo = null;
        if (isDemoVehicle)
        { var demoVehicle = EcuProfile.Create(Settings.DemoVehicle);
          ActiveSession = CreateDemoConnection(demoVehicle);
        }
        else if (connectionInfo.StartsWith(ResourceText.GetString(15977), StringComparison.InvariantCulture))
        { var splitAdapter = connectionInfo.Substring(7).Split(':');
          if (splitAdapter.Length != 2)
          { throw new Exception(ResourceText.GetString(15969)); }
          var name = splitAdapter[0];
          var port = int.Parse(splitAdapter[1]);
          adapterInfo = new TcpTransport(name, port);
          ActiveSession = new SecureChannel(adapterInfo); }
        else
        { ActiveSession = Connections.Open(connectionInfo); }

        // Initialize runs on the raw session before it is wrapped, so Transport is only replaced
        // once initialisation has succeeded.
        ActiveSession.Initialize();

        Transport = new LoggingConnection(ActiveSession);

        // Logging into buffer starts only for non-demo connections while IsLoading is set, and
        // here it passes true where both async paths pass false.
        if (IsLoading && isDemoVehicle == false && connectionInfo != ResourceText.GetString(15986))
        { Transport.BeginLogging(buffer, true); }

        // ActiveKey is assigned only after every earlier step has succeeded.
        ActiveKey = connectionInfo;

        // The reader cache is cleared here only on success, whereas ConnectAsync clears it in a
        // finally block for both outcomes.
        CalibrationIdReader.ClearCache(); }
      catch
      { if (ActiveSession != null)
        { ActiveSession = null;
          ActiveKey = null;

          if (Connections.IsActive)
          { Connections.Close(); } }

        throw; } }

    /// <summary>
    /// close the communication channel
    /// </summary>
    public void Disconnect()
    { if (IsInBackground)
      { throw new InvalidOperationException(ResourceText.GetString(15928)); }

      // Passing false marks this as an external close, which lets ReleaseResources attempt the
      // adapter reset.
      ReleaseResources(false); }

    /// <summary>
    /// close the communication channel
    /// </summary>
    /// <param name="isInternal">is this an internal logic close?</param>
    private void ReleaseResources(bool isInternal)
    {
        System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(15875));

        // The adapter reset runs only for an external close while isClosed is set. A failure is
        // just logged so the teardown below still runs.
        if (isInternal == false && isClosed)
        {
            try
            {
                ActiveSession.ResetAdapter();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning(ResourceText.GetString(16373) + e.Message);
            }
        }

        isClosed = false;
        {
            // Logging is ended before Transport is nulled. Then the session references and the
            // cached catalog, record and interface fields are reset, and OnInitialized is raised
            // so listeners observe the cleared state.
            if (Transport.IsLogging)
            {
                Transport.EndLogging();
            }

            ActiveSession.StartSession();

            ActiveSession = null;
            Transport = null;
            ActiveKey = null;

            if (Connections.IsActive)
            {
                Connections.Close();
            }

            Catalog = null;
            IsInitialized = false;
            CalibrationIds = null;
            SelectedName = null;
            Records = null;
            ActiveRecord = null;
            InterfaceName = null;
            InterfaceVersion = null;
            InterfaceBluetoothVersion = null;
            InterfaceSerialNumber = null;
            CalibrationIdReader.ClearCache();
            OnInitialized();
        }
    }

    /// <summary>
    /// async: open the communication channel
    /// </summary>
    /// <param name="handler">the connection type</param>
    /// <param name="filter">the filter</param>
    /// <param name="cancellationToken">the cancellation token</param>
    /// <returns>the task</returns>
    public async Task<bool> FilterAsync(LogMessageHandler handler, Func<string, bool> filter, CancellationToken cancellationToken)
    {
        // When no matching connection is found, ActiveSession stays null, Transport is not
        // replaced and false is returned.
        ActiveSession = await Connections.OpenMatchingAsync(handler, filter, cancellationToken);
        if (ActiveSession == null) { return false; }

        Transport = new LoggingConnection(ActiveSession);

        if (IsLoading)
        { Transport.BeginLogging(buffer, false); }

        return true;
    }

    /// <summary>
    /// async: open the communication channel
    /// </summary>
    /// <param name="connectionInfo">the connection info</param>
    public async Task ConnectAsync(string connectionInfo)
    { if (connectionInfo == null) { throw new ArgumentNullException(nameof(connectionInfo)); }

      System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(60556));

      try
      { bool isDemoVehicle = connectionInfo == ResourceText.GetString(15986);
        TcpTransport adapterInfo = null;
        Connections.Prepare(Settings.DemoVehicle);
        // The same "host:port" parsing as in Open is applied, and a malformed value throws before
        // OpenAsync is reached.
        if (connectionInfo.StartsWith(Settings.DemoVehicle))
        { var splitAdapter = connectionInfo.Substring(7).Split(':');
          if (splitAdapter.Length != 2)
          { throw new Exception(ResourceText.GetString(60567)); }
          var name = splitAdapter[0];
          var port = int.Parse(splitAdapter[1]);
          adapterInfo = new TcpTransport(name, port); }

        // The whole connectionInfo string goes to OpenAsync, whichever branch above ran.
        ActiveSession = await Connections.OpenAsync(connectionInfo);
        ActiveSession.Initialize();

        Transport = new LoggingConnection(ActiveSession);

        // Listeners are notified only when calibration IDs already exist from an earlier session.
        if (CalibrationIds != null) { OnInitialized(); }

        if (IsLoading && isDemoVehicle == false && connectionInfo != ResourceText.GetString(15986))
        { Transport.BeginLogging(buffer, false); }

        ActiveKey = connectionInfo; }
      catch
      { if (ActiveSession != null)
        { ActiveSession = null;
          ActiveKey = null;

          if (Connections.IsActive == false)
          { Connections.Start(); } }

        throw; }

      finally
      { CalibrationIdReader.ClearCache(); } }

    /// <summary>
    /// is called when we reconnect to the vehicle
    /// </summary>
    public virtual void OnReset()
    {
        // By default a reconnect only triggers RefreshIfStale; overrides can add more steps.
        RefreshIfStale();
    }

    /// <summary>
    /// the app has been in the background for a while (MainApplication)
    /// </summary>
    public void EnterBackground()
    { System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16314));

      // IsInBackground is set before the batch check, so Disconnect refuses to run even while the
      // suspension itself is deferred.
      IsInBackground = true;

      // Inside a batch this is only marked pending, for the outermost EndBatch.
      if (batchDepth > 0)
      { System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16290));

        suspendPending = true;
        return; }

      SuspendForBackground(); }

    /// <summary>
    /// disable the device and start the connections while the app is in the background
    /// </summary>
    private void SuspendForBackground()
    { if (HasDevice)
      { if (Device.IsFixed == false)
        { Device.Disable();

          // These flags tell ResumeFromBackground which steps to undo once the app is back.
          deviceDisabled = true;

          if (Connections.IsActive)
          { Connections.Start();
            connectionsStarted = true; } }

        return; }

      if (HasSession && Connections.IsActive)
      { Connections.Start();
        connectionsStarted = true; } }

    /// <summary>
    /// the app is back from the background (MainApplication)
    /// </summary>
    public void LeaveBackground()
    { System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16226));

      IsInBackground = false;

      // A pending suspension never ran, so clearing the flag is enough and there is nothing to
      // undo.
      if (suspendPending)
      { System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16202));

        suspendPending = false; }
      else
      { ResumeFromBackground(); }

      // RefreshIfStale runs in both branches.
      RefreshIfStale(); }

    /// <summary>
    /// undo SuspendForBackground
    /// </summary>
    private void ResumeFromBackground()
    { try
      { if (connectionsStarted)
        { Connections.Stop(); }

        if (deviceDisabled)
        { Device.Enable(); } }
      catch (Exception e)
      { System.Diagnostics.Trace.TraceError(e.Message);

        if (HasDevice)
        { Unload(); }

        Disconnect();

        StatusChanged?.Invoke(this, null); }

      deviceDisabled = false;
      connectionsStarted = false; }

    /// <summary>
    /// release the session and notify listeners
    /// </summary>
    private void RaiseStateChanged()
    { if (HasDevice)
      { Unload(); }

      // Passing true marks an internal close, which skips the adapter reset in ReleaseResources.
      if (HasSession)
      { ReleaseResources(true); }

      deviceDisabled = false;
      connectionsStarted = false;

      StatusChanged?.Invoke(this, null); }

    public bool IsValid()
    { var adapter = ActiveSession;
      if (adapter == null) { return false; }

      return adapter.IsAuthenticated(); }

    public bool CheckWritable()
    { if (HasSession == false) { throw new Exception(ResourceText.GetString(15612)); }

      // The method throws when there is no session or the session is not an IFileStore. Otherwise
      // it returns that store's IsValid result.
      var adapter = ActiveSession as IFileStore;
      if (adapter != null)
      { return adapter.IsValid(); }

      throw new Exception(ResourceText.GetString(15589)); }
}
