using EvbeFen;
using EvbeFen.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// A device simulation.
/// </summary>
internal abstract class EcuProtocol
{
	// Private fields save action values for consistent sim. responses
	private DateTime unlockTime = DateTime.MinValue;
	private byte selectedNode;
	private byte[] nodeTimeouts = new byte[4] { 0, 0, 0, 0 };
	private byte[] nodePauses = new byte[4] { 0, 0, 0, 0 };
	private ushort messagePause = (ushort)0x0000;
	private bool retryOverride = false;
	private bool nativeRetryEnabled = false;
	private float[] streamValues;
	private string[] channelNames;
	private List<float[]> samples;
	private int samplePeriod;
	private int sampleIndex;
	private LogParam[] controlLogParams = new LogParam[0];
	private LogParam[] headerParams = new LogParam[0];
	private byte[] memoryImage;
	private readonly ushort[] availableSpeeds = new ushort[] { 0x0010, 0x0020, 0x0030, 0x0040 };
	private readonly string[] extendedIds = new string[]
	{
		StringTable.GetString(26236),
		StringTable.GetString(26255),
		StringTable.GetString(25859),
	};
	private readonly byte[] defaultPauses = new byte[] { 5, 5, 5 };
	private readonly byte[] defaultTimeouts = new byte[] { 10, 12, 14 };
	private readonly string[] paramLists = new string[]
	{
		StringTable.GetString(25944),
		StringTable.GetString(25964),
		StringTable.GetString(25994),
		StringTable.GetString(26086),
		StringTable.GetString(25788),
	};
	private LogParam[] activeLogParams = new LogParam[0];
	private bool readsDisabled;

	/// Indicates whether the simulated unlock is still active.
	private bool IsUnlocked
	{
		get
		{
			// unlockTime starts at DateTime.MinValue, so a new instance is locked until a matching
			// key arrives.
			return DateTime.Now.Subtract(unlockTime).TotalSeconds < 5;
		}
	}
	/// An array of supported identification numbers.
	protected ushort[] AvailableSpeeds
	{
		get
		{
			return availableSpeeds;
		}
	}
	/// Gets the identification of this device.
	protected string ProtocolName
	{
		get { return StringTable.GetString(26131); }
	}
	/// An array of supported extended identification strings.
	private string[] ExtendedIds
	{
		get
		{
			return extendedIds;
		}
	}
	/// The number of supported extended identification strings
	private int NodeCount
	{
		get
		{
			return this.ExtendedIds.Length;
		}
	}
	/// Determines if this device supports simulated time-outs.
	private bool SupportsTimeouts
	{
		get
		{
			return true;
		}
	}
	/// Minimum threshold for per node time-outs
	private byte MinTimeout
	{
		get
		{
			return (byte)0;
		}
	}
	/// Maximum threshold for per node time-outs.
	private byte MaxTimeout
	{
		get
		{
			return (byte)10;
		}
	}
	/// Maximum number of retry attempts (0-n) allowed per node.
	private byte MaxRetries
	{
		get
		{
			return (byte)2;
		}
	}
	/// Minimum pause between sending messages to a node
	private ushort MinPause
	{
		get
		{
			return (ushort)3000;
		}
	}
	/// Maximum pause between sending  messages to a node.
	private ushort MaxPause
	{
		get
		{
			return (ushort)6000;
		}
	}
	/// Per node default inter message pause.
	private byte[] DefaultPauses
	{
		get
		{
			return defaultPauses;
		}
	}
	/// Per node default time-out values.
	private byte[] DefaultTimeouts
	{
		get
		{
			return defaultTimeouts;
		}
	}
	/// Per node default retry attempts (0-n).
	private byte DefaultRetries
	{
		get
		{
			return (byte)0x03;
		}
	}
	/// Determines if this device supports native per node retry strategies.
	private bool SupportsNativeRetry
	{
		get
		{
			return true;
		}
	}
	/// The number of supported paramList values
	private int ParamListCount
	{
		get
		{
			return this.ParamLists.Length;
		}
	}
	/// An array of supported paramLists.
	private string[] ParamLists
	{
		get
		{
			return paramLists;
		}
	}
	/// Identifier the simulated device reports.
	protected virtual uint DeviceId
	{
		get { return 123456; }
	}
	/// Gets the name the simulated device reports.
	protected virtual string DeviceName
	{
		get { return StringTable.GetString(26146); }
	}
	/// Gets the name of the memory image file to load, or null for none.
	protected virtual string DataFileName
	{
		get { return null; }
	}
	/// Gets starting address of the memory image.
	protected virtual uint BaseAddress
	{
		get { return 0x00000; }
	}
	/// Gets the value passed to the parameter list parser of the memory image.
	protected virtual uint PageSize
	{
		get { return 0x000000; }
	}
	/// True if the timing limits response includes the per node values.
	protected virtual bool UsesExtendedAddressing
	{
		get { return false; }
	}
	/// Gets the name of the calibration CSV file to load, or null for none.
	protected virtual string ParamFileName
	{
		get { return null; }
	}
	/// Gets the byte order used for encoded values.
	protected virtual Endian ByteOrder
	{
		get { return Endian.Big; }
	}
	/// <summary>
	/// Log parameters to use as the Extended Log
	/// </summary>
	/// <value>The control logging.</value>
	public LogParam[] ControlLogParams
	{
		get
		{
			return controlLogParams;
		}
		set
		{
			controlLogParams = value;

			// Default list is always the concatenation of controllog and the header parameters
			ActiveLogParams = controlLogParams.Concat(headerParams).ToArray();
		}
	}
	/// <summary>
	/// Log parameters to send with any log reads during simulation
	/// </summary>
	/// <value>The selection of logparams to run within the extended log.</value>
	public LogParam[] ActiveLogParams
	{
		get
		{
			return activeLogParams;
		}
		private set
		{
			activeLogParams = value;
		}
	}
	/// Optional calibration data of the device.
	public virtual byte[] CalibrationData
	{
		get
		{
			return null;
		}
	}
	/// <summary>
	/// Raised when a message is received.
	/// </summary>
	public event EventHandler<PacketHeader> MessageReceived;

	/// Raised when a response payload is sent.
	public event EventHandler<byte[]> RawDataReceived;

	/// Raised when a response frame is sent.
	public event EventHandler<Packet> FrameSent;

	protected EcuProtocol()
	{
		// Field initializers have already run, so ResetSettings can fill the node arrays. Virtual
		// members called from here use the derived class's overrides.
		ResetSettings();
		// Loading runs after the reset, so the defaults are in place even if loading throws.
		LoadSimulationData();
	}

	/// <summary>
	/// Get a simulation device for the given host.
	/// </summary>
	/// <returns>The simulation relevant to the given host.</returns>
	/// <param name="host">The host device to simulate.</param>
	public static EcuProtocol Create(string host)
	{
		return TypeRegistry.Create(host);
	}
	/// <summary>
	/// Loads required simulation data (from cal file, and header) into memory.
	/// </summary>
	private void LoadSimulationData()
	{
		if (this.ParamFileName != null)
		{
			LoadCalibrationData(this.ParamFileName);
		}
		if (this.DataFileName != null)
		{
			LoadMemoryImage(this.DataFileName);
		}
	}
	/// <summary>
	/// Load specified calibration CSV data
	/// </summary>
	/// <param name="fileName">The filename of the CSV file</param>
	private void LoadCalibrationData(string fileName)
	{
		var path = Path.Combine(StringTable.GetString(25775), fileName);
		var stream = AppHost.OpenFile(path);

		using (TableReader reader = new TableReader(stream))
		{
			this.channelNames = reader.Columns;
			this.samples = new List<float[]>();

			string[] row;
			while ((row = reader.ReadRow()) != null)
			{
				// Values are parsed with the invariant culture, so the decimal point works
				// whatever the device locale.
				float[] values = row.Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				this.samples.Add(values);
			}
			// The sample period is the first column of the last row, which needs at least one data
			// row. When the first header contains the marker string, the value is multiplied by
			// 1000, so 12.5 becomes 12500.
			float period = this.samples[this.samples.Count - 1][0];
			var firstColumn = reader.Columns[0];

			if (firstColumn.Contains(StringTable.GetString(27639)))
				this.samplePeriod = (int)(period * 1000);
			else
				this.samplePeriod = (int)period;
		}
	}
	/// <summary>
	/// Loads header data from memory image
	/// </summary>
	/// <param name="fileName"></param>
	private void LoadMemoryImage(string fileName)
	{
		var path = Path.Combine(StringTable.GetString(27626), fileName);

		using (var stream = AppHost.OpenFile(path))
		using (MemoryStream buffer = new MemoryStream())
		{
			stream.CopyTo(buffer);
			this.memoryImage = buffer.ToArray();
		}

		var reader = BinaryDataReader.FromLzmaCompressed(this.memoryImage, this.BaseAddress);
		var parser = new ParamListParser(reader, this.PageSize);
		this.headerParams = parser.Params;
		// The active list is rebuilt here because headerParams has just changed. The
		// ControlLogParams setter keeps the same concatenation order, control parameters first.
		this.ActiveLogParams = this.controlLogParams.Concat(this.headerParams).ToArray();
	}
	/// <summary>
	/// Returns the encoded values of the log parameters matching the read method and address,
	/// or null if there are none.
	/// </summary>
	protected byte[] BuildReadPayload(string readMethod, uint address, int baseOffset)
	{
		var payload = new byte[0];
		var matches = this.FilterLogParams(readMethod, address);

		foreach (var param in matches)
		{
			var size = param.DataSize;
			var offset = ComputeOffset(readMethod, param.ReadAddress, baseOffset);
			var end = offset + size;

			// The payload grows to the furthest end any parameter reaches. Gaps stay zero, and a
			// later parameter overwrites an earlier one where they overlap.
			if (end > payload.Length)
			{
				Array.Resize(ref payload, end);
			}
			var value = EncodeParamValue(param);
			value.CopyTo(payload, offset);
		}
		// When nothing matches, the result is null rather than an empty array.
		return (payload.Length == 0) ? null : payload;
	}
	/// <summary>
	/// Returns the log parameters with the given read method and read address
	/// </summary>
	/// <param name="readMethod"></param>
	/// <param name="address"></param>
	/// <returns></returns>
	protected IEnumerable<LogParam> FilterLogParams(string readMethod, uint address)
	{
		IEnumerable<LogParam> query = this.ActiveLogParams.Where(p => p.ReadMethod == readMethod);

		if (readMethod == ErrorMessages.Message515
			|| readMethod == ErrorMessages.Message8707
			|| readMethod == ErrorMessages.Message8708
			|| readMethod == ErrorMessages.Message12803
			|| readMethod == ErrorMessages.Message4610
			|| readMethod == ErrorMessages.Message4611
			|| readMethod == ErrorMessages.Message4643
			|| readMethod == ErrorMessages.Message16899
			|| readMethod == ErrorMessages.Message20995
			|| readMethod == ErrorMessages.Message12547)
		{
			// Methods in this list must match the full address, and ComputeOffset puts their
			// values at offset 0.
			return query.Where(p => p.ReadAddress == address);
		}
		// Methods outside the list above match only on the low 16 bits, because the upper bits
		// carry the response offset read by ComputeOffset. For example, 0x00120034 matches a
		// request for 0x0034.
		return query.Where(p => (p.ReadAddress & 0xffff) == address);
	}
	/// <summary>
	/// Returns the offset of a parameter within a read response.
	/// </summary>
	/// <param name="readMethod"></param>
	/// <param name="address"></param>
	/// <param name="baseOffset"></param>
	/// <returns></returns>
	protected int ComputeOffset(string readMethod, uint address, int baseOffset)
	{
		if (readMethod == ErrorMessages.Message515
			|| readMethod == ErrorMessages.Message8707
			|| readMethod == ErrorMessages.Message8708
			|| readMethod == ErrorMessages.Message12803
			|| readMethod == ErrorMessages.Message4610
			|| readMethod == ErrorMessages.Message4611
			|| readMethod == ErrorMessages.Message4643
			|| readMethod == ErrorMessages.Message16899
			|| readMethod == ErrorMessages.Message20995
			|| readMethod == ErrorMessages.Message12547)
		{
			return 0;
		}
		// Bits 16 to 23 of the address give the byte position inside the response, relative to
		// baseOffset. For example, address 0x00120034 with baseOffset 0x10 gives offset 2.
		var offset = (byte)((address & 0x00ff0000) >> 16);
		return offset - baseOffset;
	}
	/// <summary>
	/// Returns the raw value bytes of the parameter at the current sample.
	/// </summary>
	/// <param name="param"></param>
	/// <returns></returns>
	protected byte[] EncodeParamValue(LogParam param)
	{
		var value = this.GetChannelValue(param);
		// This always encodes in Big endian, whatever ByteOrder says.
		return param.ScaleToRawValue(value, Endian.Big);
	}
	/// <summary>
	/// Returns the scaled data for the supplied channel at the current sample index
	/// </summary>
	/// <param name="param"></param>
	/// <returns></returns>
	private float GetChannelValue(LogParam param)
	{
		if (this.channelNames == null)
			throw new InvalidOperationException(StringTable.GetString(27250));

		var column = Array.IndexOf(this.channelNames, param.CsvHeaderString);
		// A parameter with no matching CSV column reads as 0 instead of failing.
		if (column == -1)
			return (float)0;

		var row = this.sampleIndex;
		return this.samples[row][column];
	}
	/// <summary>
	/// Selects the current sample from the time of day and the sample period.
	/// </summary>
	protected void UpdateSampling()
	{
		// Without loaded calibration data the period is zero, so the index stays at 0 and the
		// modulo below never divides by zero.
		if (this.samplePeriod == 0)
			return;

		var now = DateTime.Now;
		var timeOfDay = now.TimeOfDay;
		int elapsed = (int)timeOfDay.TotalMilliseconds;
		elapsed %= this.samplePeriod;

		// The time of day, folded into one period, is scaled to a row index. For example, 1000
		// rows, a 10000 ms period and 2500 ms elapsed give row 250. The multiplication is done in
		// long so the product cannot overflow int. Because elapsed is always less than the period,
		// the index stays below Count. The replay also restarts at midnight, when TimeOfDay wraps.
		this.sampleIndex = (int)((long)this.samples.Count * elapsed / this.samplePeriod);
	}
	public virtual void OnMessage(PacketHeader message)
	{
	}
	public virtual void ProcessRequest(byte[] request)
	{
		throw new ProtocolException(request);
	}
	public virtual bool TryRead(int first, int second, out byte high, out byte low)
	{
		throw new InvalidOperationException(StringTable.GetString(27297));
	}
	public virtual void HandleResponse(Packet header)
	{
		throw new ProtocolException(header.Payload);
	}
	/// <summary>
	/// Raise the message received event.
	/// </summary>
	/// <param name="message">The message data.</param>
	protected void RaiseMessageReceived(PacketHeader message)
	{
		EventHandler<PacketHeader> eventHandler = this.MessageReceived;
		if (eventHandler == null)
			return;

		eventHandler(this, message);
	}
	/// <summary>
	/// Send a negative response to the request.
	/// </summary>
	/// <param name="request">The request</param>
	/// <param name="code">The response code</param>
	protected void SendCommand(byte[] request, byte code)
	{
		byte[] response = BuildNegativeResponse(request, code);
		this.RaiseRawDataReceived(response);
	}

	/// <summary>
	/// Send a negative response frame to the request frame.
	/// </summary>
	/// <param name="header">The request frame.</param>
	/// <param name="code">The response code</param>
	protected void SendFrame(Packet header, byte code)
	{
		Packet packet = new Packet();

		packet.Payload = BuildNegativeResponse(header.Payload, code);
		packet.IsCompressed = header.IsCompressed;
		// Flags and Version are swapped between request and reply on purpose. SendFrameWithData
		// does the same.
		packet.Flags = header.Version;
		packet.Version = header.Flags;
		packet.Kind = header.Kind;

		this.RaiseFrameSent(packet);
	}

	/// <summary>
	/// Send a positive response to the request.
	/// </summary>
	/// <param name="request">The request</param>
	/// <param name="data">The response data</param>
	protected void SendPayload(byte[] request, byte[] data)
	{
		byte[] response = BuildPositiveResponse(request, data);
		this.RaiseRawDataReceived(response);
	}

	/// <summary>
	/// Send a positive response frame to the request frame.
	/// </summary>
	/// <param name="header">The request frame.</param>
	/// <param name="data">The response data</param>
	protected void SendFrameWithData(Packet header, byte[] data)
	{
		Packet packet = new Packet();

		packet.Kind = header.Kind;
		// Flags and Version are swapped here as well, matching SendFrame.
		packet.Flags = header.Version;
		packet.IsCompressed = header.IsCompressed;
		packet.Payload = BuildPositiveResponse(header.Payload, data);
		packet.Version = header.Flags;

		this.RaiseFrameSent(packet);
	}
	/// <summary>
	/// Answer a sub command request.
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void HandleSubCommand(byte[] request)
	{
		byte subCommand = request[1];
		switch (subCommand)
		{
			case 0x01:
				{
					byte[] response = new byte[] { 0x01, 0x8b, 0x07, 0xe1, 0xe1 };
					SendPayload(request, response);
					break;
				}
			case 0x41:
				{
					byte[] response = new byte[] { 0x41, 0x00, 0x77, 0xe0, 0xe1 };
					SendPayload(request, response);
					break;
				}
			default:
				throw new ProtocolException(request);
		}
	}
	/// <summary>
	/// Answer with a name value.
	/// </summary>
	/// <param name="request">The data received.</param>
	/// <param name="name">The name to send for sub command 0x04.</param>
	protected void SendNamedValue(byte[] request, string name)
	{
		byte subCommand = request[1];
		switch (subCommand)
		{
			case 0x02:
				{
					byte[] response = new byte[19];
					response[0] = subCommand;
					response[1] = 1;
					// This copies exactly 17 ASCII characters after the subcommand and the count
					// byte, filling all 19 bytes.
					Encoding.ASCII.GetBytes(StringTable.GetString(27374), 0, 17, response, 2);
					SendPayload(request, response);
					break;
				}
			case 0x04:
				{
					byte[] response = new byte[18];
					response[0] = subCommand;
					response[1] = 1;
					// The name must fit the 16 bytes after the subcommand and the count byte.
					Encoding.ASCII.GetBytes(name, 0, name.Length, response, 2);
					SendPayload(request, response);
					break;
				}
			default:
				throw new ProtocolException(request);
		}
	}
	/// <summary>
	/// Answer with an empty positive response.
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void SendEmpty(byte[] request)
	{
		this.SendPayload(request, new byte[0]);
	}
	/// <summary>
	/// Answer with the list of identification numbers, 3 bytes per entry.
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void HandleWriteParams(byte[] request)
	{
		var record = EndianBitConverter.ToUInt16(request, Endian.Big, 1);
		if (record == 0xff00)
		{
			// After reads are disabled, the list is reported empty, with a count of 0. Nothing in
			// this class sets readsDisabled back to false.
			ushort[] ids = this.readsDisabled ? new ushort[] { } : this.AvailableSpeeds;
			byte[] output = new byte[1 + 3 * ids.Length];

			output[0] = (byte)ids.Length;

			for (int i = 0; i < ids.Length; i++)
			{
				// Each entry takes 3 bytes, and the third byte is always zero.
				EndianBitConverter.WriteUInt16(ids[i], Endian.Big, output, 1 + 3 * i);
			}
			this.SendPayload(request, output);
		}
		else
			throw new ProtocolException(request);
	}
	/// <summary>
	/// Answer with the list of identification numbers, 4 bytes per entry.
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void HandleWriteFlags(byte[] request)
	{
		var subCommand = request[1];
		if (subCommand == 0x02)
		{
			var mask = request[2];
			ushort[] ids = this.readsDisabled ? new ushort[] { } : this.AvailableSpeeds;
			byte[] output = new byte[2 + 4 * ids.Length];

			output[0] = subCommand;
			output[1] = mask;

			for (int i = 0; i < ids.Length; i++)
			{
				// Each entry takes 4 bytes after the subcommand and mask, and the last two bytes
				// are always zero.
				EndianBitConverter.WriteUInt16(ids[i], Endian.Big, output, 2 + 4 * i);
			}
			this.SendPayload(request, output);
		}
		else
			throw new ProtocolException(request);
	}
	/// <summary>
	/// Answer with the list of identification numbers, 2 bytes per entry.
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void HandleReadFlags(byte[] request)
	{
		var ids = this.readsDisabled ? new ushort[] { } : this.AvailableSpeeds;
		byte[] output = new byte[1 + 2 * ids.Length];

		output[0] = (byte)ids.Length;

		for (int i = 0; i < ids.Length; i++)
		{
			EndianBitConverter.WriteUInt16(ids[i], Endian.Big, output, 1 + 2 * i);
		}
		this.SendPayload(request, output);
	}
	/// <summary>
	/// Answer with the list of identification numbers, 2 bytes per entry.
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void HandleWriteItemNames(byte[] request)
	{
		var ids = this.readsDisabled ? new ushort[] { } : this.AvailableSpeeds;
		byte[] output = new byte[1 + 2 * ids.Length];

		output[0] = (byte)ids.Length;

		for (int i = 0; i < ids.Length; i++)
		{
			EndianBitConverter.WriteUInt16(ids[i], Endian.Big, output, 1 + 2 * i);
		}
		this.SendPayload(request, output);
	}
	/// <summary>
	/// Empty the reported lists
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void DisableReads(byte[] request)
	{
		this.readsDisabled = true;
		this.SendPayload(request, new byte[] { });
	}
	/// <summary>
	/// Empty the reported lists when the request matches the expected address
	/// </summary>
	/// <param name="request">The data received.</param>
	/// <param name="expected">The expected address, or null for a request without one.</param>
	protected void HandleSetAddress(byte[] request, ushort? expected)
	{
		if (!expected.HasValue)
		{
			// Without an expected address, the request must be the identifier alone.
			if (request.Length != 0x01)
			{
				throw new ProtocolException(request);
			}
		}
		else
		{
			var record = EndianBitConverter.ToUInt16(request, Endian.Big, 1);
			if (record != expected)
				throw new ProtocolException(request);
		}
		this.readsDisabled = true;
		// The reply echoes the request minus its identifier.
		this.SendPayload(request, ArrayExtensions.SkipFirst(request, 1));
	}
	/// <summary>
	/// Empty the reported lists when the request holds the full block marker
	/// </summary>
	/// <param name="request">The data received.</param>
	protected void HandleBlockRequest(byte[] request)
	{
		var record = EndianBitConverter.ToUInt24(request, Endian.Big, 1);
		// Only the all-ones 24-bit marker is accepted. Any other value throws.
		if (record == 0xffffff)
		{
			this.readsDisabled = true;
			this.SendPayload(request, ArrayExtensions.SkipFirst(request, 1));
		}
		else
			throw new ProtocolException(request);
	}
	/// <summary>
	/// Gets a response relevant to the given request.
	/// </summary>
	/// <returns>0=positive response, other = negative response</returns>
	/// <param name="request">The request.</param>
	/// <param name="response">The response.</param>
	protected byte Dispatch(byte[] request, out byte[] response)
	{
		// Callers read the return value, not the response, to tell success from failure; a
		// non-zero code may leave the response empty or unset.
		response = new byte[0];
		byte identifier = request[0];

		// Identifiers 0x00 and 0x01 always pass this gate. Every higher identifier needs an unlock
		// from the last 5 seconds and then refreshes it, so steady traffic keeps the device
		// unlocked. A gap of 5 seconds or more locks it again and returns 0x22.
		if (identifier >= 0x02)
		{
			if (this.IsUnlocked)
			{
				this.Unlock();
			}
			else
			{
				return 0x22;
			}
		}
		switch (identifier)
		{
			case 0x00:
				{
					uint seed = 0x0D9BBB7E;
					response = EndianBitConverter.GetBytes(seed, this.ByteOrder);
					break;
				}
			case 0x01:
				{
					// The received bytes after the identifier must equal this constant encoded in
					// ByteOrder, with the same length. Anything else returns 0x35 and leaves the
					// unlock time alone.
					uint key = 0x00B044E1;
					var expected = EndianBitConverter.GetBytes(key, this.ByteOrder);
					var received = ArrayExtensions.SkipFirst(request, 1);

					if (received.SequenceEqual(expected))
					{
						this.Unlock();
						break;
					}
					else
						return 0x35; // InvalidKey
				}
			case 0x02: //memory block
				{
					return this.ReadMemoryBlock(request, out response);
				}
			case 0x03: //device name
				{
					response = Encoding.ASCII.GetBytes(this.DeviceName);
					break;
				}
			case 0x04: //serial
				{
					response = new byte[] { 0x0A, 0x00, 0xb2, 0xf1, 0x4c, 0x08, 0xf8, 0xd4, 0xe4, 0x40, 0x65, 0x40, 0x01, 0x00, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
					break;
				}
			case 0x10: //selected node
				{
					// The second byte is the highest valid node index, NodeCount - 1, not the
					// count.
					response = new byte[] { selectedNode, (byte)(this.NodeCount - 1) };
					break;
				}
			case 0x11: //select node
				{
					var node = request[1];
					// Node numbers must be below the number of extended ids. Anything else is a
					// format error and keeps the current node.
					if (node >= this.ExtendedIds.Length)
						return 0x10; // FormatError

					selectedNode = node;
					break;
				}
			case 0x12: //node data
				{
					// The layout is a timeout flag, the node count, then for each node a triplet
					// of current, minimum and maximum timeout, and finally the selected node. With
					// 3 nodes that is 12 bytes.
					response = new byte[2 + 3 * this.NodeCount + 1];
					response[0] = this.SupportsTimeouts ? (byte)1 : (byte)0;
					response[1] = (byte)this.NodeCount;
					for (int i = 0; i < this.NodeCount; i++)
					{
						response[2 + 3 * i] = nodeTimeouts[i];
						response[2 + 3 * i + 1] = this.MinTimeout;
						response[2 + 3 * i + 2] = this.MaxTimeout;
					}
					response[2 + 3 * this.NodeCount] = selectedNode;
					break;
				}
			case 0x13: //set timeout
				{
					var node = request[1];
					var timeout = request[2];
					if (node >= this.NodeCount)
						return 0x10; // FormatError
					// The timeout must lie in the inclusive range MinTimeout to MaxTimeout, which
					// is 0 to 10.
					if (timeout < this.MinTimeout || timeout > this.MaxTimeout)
						return 0x10; // FormatError
					nodeTimeouts[node] = timeout;
					break;
				}
			case 0x14: //timing limits
				{
					if (this.UsesExtendedAddressing)
					{
						// The layout is max retries, the message pause, the minimum pause and the
						// maximum pause (each pause 2 bytes), the node count, then a triplet per
						// node of current pause, default pause and default timeout, and finally
						// the selected node.
						response = new byte[8 + 3 * this.NodeCount + 1];
						response[0] = this.MaxRetries;
						EndianBitConverter.WriteUInt16(messagePause, this.ByteOrder, response, 1);
						EndianBitConverter.WriteUInt16(this.MinPause, this.ByteOrder, response, 3);
						EndianBitConverter.WriteUInt16(this.MaxPause, this.ByteOrder, response, 5);
						response[7] = (byte)this.NodeCount;
						for (int i = 0; i < this.NodeCount; i++)
						{
							response[8 + 3 * i] = nodePauses[i];
							response[8 + 3 * i + 1] = this.DefaultPauses[i];
							response[8 + 3 * i + 2] = this.DefaultTimeouts[i];
						}
						response[8 + 3 * this.NodeCount] = selectedNode;
						break;
					}
					else
					{
						response = new byte[7];
						response[0] = this.MaxRetries;
						EndianBitConverter.WriteUInt16(messagePause, this.ByteOrder, response, 1);
						EndianBitConverter.WriteUInt16(this.MinPause, this.ByteOrder, response, 3);
						EndianBitConverter.WriteUInt16(this.MaxPause, this.ByteOrder, response, 5);
					}
					break;
				}
			case 0x15: //set pause
				{
					ushort pause = EndianBitConverter.ToUInt16(request, this.ByteOrder, 1);
					// The pause must lie in the inclusive range 3000 to 6000. Values outside it
					// are rejected and the old value is kept.
					if (pause < this.MinPause || pause > this.MaxPause)
						return 0x10; // FormatError
					messagePause = pause;
					break;
				}
			case 0x16: //caps
				{
					response = new byte[] { (this.SupportsNativeRetry ? (byte)1 : (byte)0), (nativeRetryEnabled ? (byte)1 : (byte)0) };
					break;
				}
			case 0x17: //set native retry
				{
					var enabled = request[1] != 0;
					nativeRetryEnabled = enabled;
					break;
				}
			case 0x18: //extended ids
				{
					// Each id sits in a fixed, zero-padded 64-byte slot after the count byte.
					response = new byte[1 + 64 * this.NodeCount];
					response[0] = (byte)this.NodeCount;
					for (int i = 0; i < this.NodeCount; i++)
					{
						var text = this.ExtendedIds[i];
						Encoding.UTF8.GetBytes(text, 0, text.Length, response, 1 + 64 * i);
					}
					break;
				}
			case 0x19: //param lists
				{
					// Each param list name sits in a fixed, zero-padded 32-byte slot after the
					// count byte.
					response = new byte[1 + 32 * this.ParamListCount];
					response[0] = (byte)this.ParamListCount;
					for (int i = 0; i < this.ParamListCount; i++)
					{
						var text = this.ParamLists[i];
						Encoding.UTF8.GetBytes(text, 0, text.Length, response, 1 + 32 * i);
					}
					break;
				}
			case 0x1a: //stream query
				{
					var index = request[1];
					// An index above 4 falls through with the empty response and still returns
					// success.
					switch (index)
					{
						case 0x00:
							response = BuildScaledValue(0.0f, 1.0f, 0.5f, StringTable.GetString(27060), StringTable.GetString(27099));
							break;
						case 0x01:
							response = BuildScaledValue(0.0f, 1.0f, 0.5f, StringTable.GetString(26635), StringTable.GetString(26627));
							break;
						case 0x02:
							response = BuildTextValue(StringTable.GetString(26658));
							break;
						case 0x03:
							response = BuildQueryMode(false);
							break;
						case 0x04:
							response = BuildStatistics();
							break;
					}
					break;
				}
			case 0x1b: //stream values
				{
					// Each stream value takes 4 bytes as a float in ByteOrder, after the count
					// byte.
					response = new byte[1 + 4 * this.ParamListCount];
					response[0] = (byte)this.ParamListCount;
					for (int i = 0; i < this.ParamListCount; i++)
					{
						EndianBitConverter.WriteSingle(this.streamValues[i], this.ByteOrder, response, 1 + 4 * i);
					}
					break;
				}
			case 0x1c:
				{
					var index = request[1];
					this.streamValues[index] = EndianBitConverter.ToSingle(request, this.ByteOrder, 2);
					break;
				}
			case 0x1d:
				{
					var node = request[1];
					var pause = request[2];
					this.nodePauses[node] = pause;
					break;
				}
			case 0x1e:
				{
					response = new byte[] { this.DefaultRetries, this.selectedNode, (this.retryOverride ? (byte)1 : (byte)0) };
					break;
				}
			case 0x1f:
				{
					this.retryOverride = request[1] != 0x00;
					break;
				}
			case 0x20:
				{
					response = new byte[] { 0, 1, 1, 2, 2, 4 };
					break;
				}
			case 0x21:
			case 0x28:
				break;
			case 0x25:
				{
					response = Encoding.UTF8.GetBytes(StringTable.GetString(26750));
					break;
				}
			case 0x26:
				{
					var index = request[1];

					string text;
					switch (index)
					{
						case 0:
							text = StringTable.GetString(26841);
							break;
						case 1:
						case 2:
							text = StringTable.GetString(28421);
							break;
						default:
							// An unknown index answers with an empty positive response.
							text = "";
							break;
					}

					response = Encoding.UTF8.GetBytes(text);
					break;
				}
			case 0x27:
				{
					var index = request[1];
					byte[] data;
					switch (index)
					{
						case 0:
							data = new byte[] { 0x00, 0x00, 0x01 };
							break;
						case 1:
							data = new byte[] { 0x00, 0x00, 0x02, 0x00 };
							break;
						case 2:
							data = new byte[] { 0x01, 0x00, 0x02, 0x02 };
							break;
						default:
							// An unknown index answers with three zero bytes.
							data = new byte[3];
							break;
					}
					response = data;
					break;
				}
			default:
				// Any identifier not handled above returns 0x12.
				return 0x12;
		}
		return 0;
	}
	/// <summary>
	/// Reads a block of up to 128 bytes of the memory image.
	/// </summary>
	/// <param name="request">The request.</param>
	/// <param name="response">The response.</param>
	private byte ReadMemoryBlock(byte[] request, out byte[] response)
	{
		response = null;
		// A BaseAddress of zero counts as no memory image, even when data was loaded.
		if (this.memoryImage == null || this.BaseAddress == 0)
			return 0x11; // serviceNotSupported

		ushort block = EndianBitConverter.ToUInt16(request, this.ByteOrder, 1);
		// Blocks are 128 bytes. For example, block 3 starts at offset 384 and reports address
		// BaseAddress + 384. The last block is shorter when the image length is not a multiple of
		// 128.
		uint offset = block * 128u;

		if (offset >= this.memoryImage.Length)
			return 0x31; // request out of range

		uint address = this.BaseAddress + offset;
		uint remaining = (uint)(this.memoryImage.Length - offset);
		uint length = Math.Min(remaining, 128u);

		// The response holds a 2-byte block number, a 4-byte address, then up to 128 data bytes,
		// with both numbers in ByteOrder.
		response = new byte[6 + length];
		EndianBitConverter.WriteUInt16(block, this.ByteOrder, response, 0);
		EndianBitConverter.WriteUInt32(address, this.ByteOrder, response, 2);
		Array.Copy(this.memoryImage, (long)offset, response, 6, (long)length);

		return 0;
	}
	/// <summary>
	/// Resets the node settings and stream values.
	/// </summary>
	private void ResetSettings()
	{
		// NodeCount comes from ExtendedIds and is 3, which fits the 4-element node arrays.
		for (int i = 0; i < this.NodeCount; i++)
		{
			nodeTimeouts[i] = this.MinTimeout;
		}

		messagePause = this.MinPause;

		for (int i = 0; i < this.NodeCount; i++)
			nodePauses[i] = this.DefaultPauses[i];

		// streamValues has one slot per param list. The assignments below assume exactly five
		// slots.
		streamValues = new float[this.ParamListCount];

		streamValues[0] = 0.5f;
		streamValues[1] = 0;
		streamValues[2] = 0;
		streamValues[3] = 0;
		streamValues[4] = 0;
	}
	/// <summary>
	/// Builds the query mode.
	/// </summary>
	/// <param name="hasValues">Whether values are present.</param>
	private byte[] BuildQueryMode(bool hasValues)
	{
		byte[] response = new byte[72];

		// numBytes
		response[0] = 1;
		// hasValues 
		response[4] = (byte)(hasValues ? 1 : 0);

		return response;
	}
	/// <summary>
	/// Builds a query byte array for a scaled value
	/// </summary>
	/// <param name="min">The minimum value.</param>
	/// <param name="max">The maximum value.</param>
	/// <param name="scaling">The scaling.</param>
	/// <param name="units">The units description.</param>
	/// <param name="extendedId">The extended ID description.</param>
	private byte[] BuildScaledValue(float min, float max, float scaling, string units, string extendedId)
	{
		byte[] response = new byte[72];

		// numBytes
		response[0] = 2;
		// scaling
		EndianBitConverter.WriteSingle(scaling, this.ByteOrder, response, 4 * 3);
		// max
		EndianBitConverter.WriteSingle(max, this.ByteOrder, response, 4 * 2);
		// min
		EndianBitConverter.WriteSingle(min, this.ByteOrder, response, 4 * 1);
		// units
		Encoding.UTF8.GetBytes(units, 0, units.Length, response, 4 * 4);
		// extendedids
		Encoding.UTF8.GetBytes(extendedId, 0, extendedId.Length, response, 40);

		return response;
	}
	/// <summary>
	/// Builds a text value with its line count
	/// </summary>
	/// <param name="text">Text to set as the value in the result</param>
	private byte[] BuildTextValue(string text)
	{
		byte[] response = new byte[72];

		// numBytes
		response[0] = 4;
		// Text
		Encoding.UTF8.GetBytes(text, 0, text.Length, response, 4 * 1);
		// Status
		response[4 * 17] = (byte)(1 + text.Count(c => c == '\n'));

		return response;
	}
	/// <summary>
	/// Query Current statistic request
	/// </summary>
	/// <returns>The current statistic values.</returns>
	private byte[] BuildStatistics()
	{
		byte[] response = new byte[72];

		// numbytes
		response[0] = 5;

		return response;
	}
	/// <summary>
	/// Simulated unlock trigger
	/// </summary>
	private void Unlock()
	{
		unlockTime = DateTime.Now;
	}
	/// <summary>
	/// Raise the raw data event.
	/// </summary>
	/// <param name="data">The data to send.</param>
	private void RaiseRawDataReceived(byte[] data)
	{
		EventHandler<byte[]> eventHandler = this.RawDataReceived;
		if (eventHandler == null)
			return;

		eventHandler(this, data);
	}
	/// <summary>
	/// Raise the frame sent event.
	/// </summary>
	/// <param name="header">The frame.</param>
	private void RaiseFrameSent(Packet header)
	{
		EventHandler<Packet> eventHandler = this.FrameSent;
		if (eventHandler == null)
			return;

		eventHandler(this, header);
	}
	/// <summary>
	/// Generate a negative response.
	/// </summary>
	/// <param name="request">The request.</param>
	/// <param name="code">Response code.</param>
	/// <returns>Negative response.</returns>
	private static byte[] BuildNegativeResponse(byte[] request, byte code)
	{
		// A negative reply is always three bytes: 0x7F, the request identifier, then the code.
		return new byte[] { 0x7F, request[0], code };
	}
	/// <summary>
	/// Generate a positive response.
	/// </summary>
	/// <param name="request">The request.</param>
	/// <param name="data">Response data.</param>
	/// <returns>Positive response.</returns>
	private static byte[] BuildPositiveResponse(byte[] request, byte[] data)
	{
		byte[] response = new byte[1 + data.Length];
		// A positive reply echoes the request identifier plus 0x40. For example, 0x22 becomes
		// 0x62.
		response[0] = (byte)(request[0] + 0x40);
		Array.Copy(data, 0, response, 1, data.Length);
		return response;
	}
}
