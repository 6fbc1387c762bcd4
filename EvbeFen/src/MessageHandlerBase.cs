using EvbeFen.Logging;
using System;

/// <summary>
/// A device simulation of the generation that uses IEcuConnection: EcuProtocol under the names
/// MessageHandlerRouter and this generation's simulators use. Subclasses override the request
/// entry under one of several names (ProcessMessage, HandleRequest, HandlePacket, Decode), which
/// reach one another in that order.
/// </summary>
internal abstract class MessageHandlerBase : EcuProtocol
{
	// The simulated device's values; the simulators override each under one of the names of
	// its chain.
	protected override uint DeviceId => ModuleId;
	protected virtual uint ModuleId => BaseAddressCode;
	protected virtual uint BaseAddressCode => base.DeviceId;

	protected override string DeviceName => HardwareName;
	protected virtual string HardwareName => KeyLabel;
	protected virtual string KeyLabel => base.DeviceName;

	protected override string DataFileName => SoftwareName;
	protected virtual string SoftwareName => ModeLabel;
	protected virtual string ModeLabel => base.DataFileName;

	protected override uint BaseAddress => RegionStartAddress;
	protected virtual uint RegionStartAddress => PrimaryCode;
	protected virtual uint PrimaryCode => base.BaseAddress;

	protected override uint PageSize => RegionEndAddress;
	protected virtual uint RegionEndAddress => SecondaryCode;
	protected virtual uint SecondaryCode => base.PageSize;

	protected override bool UsesExtendedAddressing => SupportsSecureAccess;
	protected virtual bool SupportsSecureAccess => base.UsesExtendedAddressing;

	protected override string ParamFileName => DescriptionText;
	protected virtual string DescriptionText => StatusLabel;
	protected virtual string StatusLabel => ServiceLabel;
	protected virtual string ServiceLabel => ProtocolLabel;
	protected virtual string ProtocolLabel => base.ParamFileName;

	public override byte[] CalibrationData => MemoryImage;
	public virtual byte[] MemoryImage => base.CalibrationData;

	/// Log parameters to use as the Extended Log (ControlLogParams).
	public LogParam[] LogParams
	{
		get { return ControlLogParams; }
		set { ControlLogParams = value; }
	}

	/// Raised when a message is received.
	public new event EventHandler<Segment> MessageReceived;

	/// Raised when a response payload is sent.
	public event EventHandler<byte[]> PayloadReceived
	{
		add { RawDataReceived += value; }
		remove { RawDataReceived -= value; }
	}

	/// Raised when a response frame is sent.
	public event EventHandler<Packet> ControlReceived
	{
		add { FrameSent += value; }
		remove { FrameSent -= value; }
	}

	/// Get a simulation device for the given module name.
	public static new MessageHandlerBase Create(string name)
	{
		return MessageHandlerFactory.CreateByName(name);
	}

	public virtual void HandleMessage(Segment message)
	{
	}
	public virtual void HandlePayload(byte[] request)
	{
		ProcessMessage(request);
	}
	public virtual void ProcessMessage(byte[] request)
	{
		HandleRequest(request);
	}
	public virtual void HandleRequest(byte[] request)
	{
		HandlePacket(request);
	}
	public virtual void HandlePacket(byte[] request)
	{
		Decode(request);
	}
	public virtual void Decode(byte[] request)
	{
		throw new SettingsDataException(request);
	}
	public virtual bool TryForwardRequest(int first, int second, out byte high, out byte low)
	{
		return TryReadHeader(first, second, out high, out low);
	}
	public virtual bool TryReadHeader(int first, int second, out byte high, out byte low)
	{
		return TryRead(first, second, out high, out low);
	}
	public virtual void HandleControl(Packet header)
	{
		Dispatch(header);
	}
	public virtual void Dispatch(Packet header)
	{
		throw new SettingsDataException(header.Payload);
	}
	/// <summary>
	/// Raise the message received event.
	/// </summary>
	/// <param name="message">The message data.</param>
	protected void RaiseMessageReceived(Segment message)
	{
		EventHandler<Segment> eventHandler = this.MessageReceived;
		if (eventHandler == null)
			return;

		eventHandler(this, message);
	}

	// The names the simulators call these helpers by.
	protected void SendNegativeResponse(byte[] request, byte code) => SendCommand(request, code);
	protected void UnrecognisedRequest(byte[] request, byte code) => SendCommand(request, code);
	protected void SendPositiveResponse(byte[] request, byte[] data) => SendPayload(request, data);
	protected void SendResponse(byte[] request, byte[] data) => SendPayload(request, data);
	protected void dropInBuffer(byte[] request, byte[] data) => SendPayload(request, data);
	protected void SendPacketResponse(Packet header, byte[] data) => SendFrameWithData(header, data);
	protected void SendNegativeResponse(byte[] request) => HandleSubCommand(request);
	protected void OnRequestCurrentData(byte[] request) => HandleSubCommand(request);
	protected void RejectRequest(byte[] request) => HandleSubCommand(request);
	protected void dropTextInBuffer(byte[] request, string name) => SendNamedValue(request, name);
	protected void HandleTesterPresent(byte[] request) => SendEmpty(request);
	protected void OnTesterPresent(byte[] request) => SendEmpty(request);
	protected void HandleReadDtcStatus(byte[] request) => HandleWriteParams(request);
	protected void OnReadDtcStatus(byte[] request) => HandleWriteParams(request);
	protected void HandleReadDiagnostics(byte[] request) => HandleWriteFlags(request);
	protected void SendAcknowledge(byte[] request) => HandleReadFlags(request);
	protected void SendRaw(byte[] request, ushort? expected) => HandleSetAddress(request, expected);
	protected void ClearDiagnosticGroup(byte[] request, ushort? expected) => HandleSetAddress(request, expected);
	protected void OnClearDiagnostics(byte[] request, ushort? expected) => HandleSetAddress(request, expected);
	protected void HandleClearDiagnostics(byte[] request) => HandleBlockRequest(request);
	protected byte EnableSecureComms(byte[] request, out byte[] response) => Dispatch(request, out response);
	protected void KeepAlive() => UpdateSampling();
	protected void RefreshParameters() => UpdateSampling();
	protected void BeginResponse() => UpdateSampling();
	protected byte[] ReadParameter(string readMethod, uint address, int baseOffset) => BuildReadPayload(readMethod, address, baseOffset);
	protected byte[] GetBundledBlock(string readMethod, uint address, int baseOffset) => BuildReadPayload(readMethod, address, baseOffset);
}
