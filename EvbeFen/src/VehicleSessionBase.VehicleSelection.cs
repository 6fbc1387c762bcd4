using System;
using System.Threading;
using System.Threading.Tasks;

using EvbeFen.App;

/// <summary>
/// The members the other parts of VehicleSessionBase call and none of them writes.
/// </summary>
internal abstract partial class VehicleSessionBase<TSettings> where TSettings : SettingsBase
{
	/// <summary>
	/// The link of the demo vehicle, which runs in-process.
	/// </summary>
	protected abstract IEcuConnection CreateDemoConnection(EcuProfile profile);

	/// <summary>
	/// A lost link releases the session and tells listeners; inside a batch this waits for the
	/// outermost EndBatch.
	/// </summary>
	void HandleStatusChanged(object sender, EventArgs e)
	{
		if (batchDepth > 0)
		{
			linkLossPending = true;
			return;
		}
		RaiseStateChanged ();
	}

	/// <summary>
	/// Work on the vehicle needs an open session.
	/// </summary>
	protected void EnsureInitialised()
	{
		if (!HasSession)
			throw new InvalidOperationException ("No vehicle interface is connected");
	}

	/// <summary>
	/// The protocol session that suits the module's definition (as Activatable.CreateHandler).
	/// </summary>
	protected ProtocolSession CreateRequest(EcuDefinition definition)
	{
		if (definition.MemoryLayout != null)
			return new ChannelTransport (Transport, definition.MaxBufferSize, definition.MemoryLayout);
		if (definition.ConnectionSettings != null)
			return new EcuSession (Transport, definition.BaudRate, definition.ConnectionSettings);
		throw new Exception (string.Format (ResourceText.GetString (24784), definition.ShortName));
	}

	/// <summary>
	/// Takes the demo vehicle, or the vehicle the interface recognises (remembered as the last one);
	/// an unrecognised vehicle throws, leaving the choice to the user.
	/// </summary>
	protected void ApplyVehicleSelection(CancellationToken cancellationToken)
	{
		EnsureInitialised ();
		string name = Settings.DemoVehicle;
		if (name == null)
		{
			name = new EcuCalibrationReader (Transport).LookupCalibrationIdCore (cancellationToken);
			if (name == null)
				throw new Exception ("The vehicle was not recognised");
			Settings.LastRecognisedVehicleId = name;
			Settings.Save ();
		}
		SelectedName = name;
		Catalog = EcuProfile.Create (name);
	}

	/// <summary>
	/// Reads what the interface tells about itself: name, firmware version and serial number.
	/// </summary>
	protected void ReadInterfaceInfo()
	{
		InterfaceName = ActiveSession.DeviceName;
		InterfaceVersion = ActiveSession.GetVersion ();
		InterfaceSerialNumber = ActiveSession.GetSerialNumber ();
	}

	/// <summary>
	/// What the interface reports of itself and the open link, in the rows of the interface screen
	/// (those of generation A's interface settings in the same order): registered, the vehicle it is
	/// bound to (its label), its calibration id, burn count (counter) and firmware version.
	/// </summary>
	ConnectionOptions BuildSnapshot()
	{
		return new ConnectionOptions
		{
			IsEnabled = ActiveSession.IsAuthenticated (),
			Label = ActiveSession.GetLabel (),
			Address = ActiveKey,
			Token = ActiveSession.GetLabel (),
			Secret = ActiveSession.GetCalibrationId (),
			Realm = ActiveSession.GetCounter ().ToString (),
			Description = ActiveSession.GetVersion (),
			Timeout = ActiveSession.Timeout
		};
	}

	/// <summary>
	/// What must happen before the vehicle can be read: the interface's passcode (Engine), or
	/// registering an interface that is not authorised (Body); None when nothing is needed.
	/// </summary>
	public async Task<ModuleKind> LoadVehicleAsync()
	{
		EnsureInitialised ();
		if (!await CheckPasscodeAsync ())
			return ModuleKind.Engine;
		ConnectionOptions state = await GetVehicleStateAsync ();
		return state.IsEnabled ? ModuleKind.None : ModuleKind.Body;
	}

	/// <summary>
	/// Looks the passcode up in the interface's store (NotFound is the accepted one, as the
	/// passcode check reads it).
	/// </summary>
	public LookupResult GetVehicleInfo(string passcode)
	{
		return ((IFileStore)ActiveSession).FindLookup (passcode);
	}

	/// <summary>
	/// Sets the interface's passcode.
	/// </summary>
	public void SelectVehicle(string passcode)
	{
		((IFileStore)ActiveSession).Select (passcode);
	}

	/// <summary>
	/// Clears the interface's passcode: the command that does it is not in the code.
	/// </summary>
	public void ResetProfile()
	{
		throw new NotSupportedException ("The interface's passcode reset command is not known");
	}

	/// <summary>
	/// Reads the vehicle chosen by name instead of the one the interface recognises.
	/// </summary>
	public Task SwitchVehicleAsync(string name, StatusHandler notify, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested ();
		return SetActiveProfileAsync (name, notify);
	}

	/// <summary>
	/// An interface with a passcode is accepted once it is unlocked, or with the passcode stored for it.
	/// </summary>
	class PasscodeValidator
	{
		public VehicleSessionBase<TSettings> Owner;
		public IFileStore Scanner;

		public bool IsPasscodeAccepted()
		{
			if (!Scanner.IsValid () || Scanner.IsConnected ())
				return true;
			string passcode = Owner.Settings.PasscodeForInterface (Owner.ActiveKey);
			return passcode != null && Scanner.FindLookup (passcode) == LookupResult.NotFound;
		}
	}

	/// <summary>
	/// Interface names: the USB ones carry a kind prefix, which is dropped for display when
	/// there is only one such name.
	/// </summary>
	class FilterCache
	{
		public static readonly FilterCache Instance = new FilterCache ();

		public bool MatchesPrefix(string name)
		{
			return name.StartsWith (ResourceText.GetString (849236), StringComparison.Ordinal);
		}
	}

	class FilterClosure
	{
		public int ActiveFlag;

		public string NormalizeName(string name)
		{
			if (ActiveFlag != 1 || !FilterCache.Instance.MatchesPrefix (name))
				return name;
			return name.Substring (ResourceText.GetString (849236).Length);
		}
	}
}
