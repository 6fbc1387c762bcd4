using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Defines the <see cref="DiagnosticSession" />
/// </summary>
internal abstract class DiagnosticSession
{
	#region Fields

	/// <summary>
	/// Defines the protocol handler used for all exchanges
	/// </summary>
	private readonly ProtocolHandler2 handler;

	#endregion

	#region Properties

	/// <summary>
	/// Gets a value indicating whether memory is read by block transfer
	/// </summary>
	public abstract bool SupportsBlockTransfer { get; }

	/// <summary>
	/// Gets a value indicating whether counters can be read
	/// </summary>
	public abstract bool SupportsAddressRead { get; }

	/// <summary>
	/// Gets a value indicating whether formatted writes are supported
	/// </summary>
	public abstract bool SupportsWrite { get; }

	/// <summary>
	/// Gets a value indicating whether the identifier can be read
	/// </summary>
	public abstract bool SupportsIdentifier { get; }

	/// <summary>
	/// Gets the bytes put in front of custom requests
	/// </summary>
	protected virtual byte[] RequestPrefix
	{
		// Null means custom requests carry no prefix.
		get { return null; }
	}

	/// <summary>
	/// Gets the largest payload sent in one block
	/// </summary>
	protected virtual int MaxBlockSize
	{
		// The default is no cap, so the payload size is then set only by the limit the unit
		// reports.
		get { return int.MaxValue; }
	}

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="DiagnosticSession"/> class.
	/// </summary>
	/// <param name="handler">The protocol handler<see cref="ProtocolHandler2"/></param>
	/// <exception cref="ArgumentNullException">Thrown if handler is null</exception>
	protected DiagnosticSession(ProtocolHandler2 handler)
	{
		if (handler == null)
			throw new ArgumentNullException(StringTable.GetString(6050));

		this.handler = handler;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Writes an image and throws if the transfer fails
	/// </summary>
	/// <param name="image">The image<see cref="byte[]"/></param>
	/// <param name="address">The address<see cref="uint"/></param>
	/// <param name="compressed">The compressed flag<see cref="bool"/></param>
	/// <param name="scrambled">The scrambled flag<see cref="bool"/></param>
	/// <param name="progress">The progress callback<see cref="Action{int}"/></param>
	public void WriteImageChecked(byte[] image, uint address, bool compressed = false, bool scrambled = false, Action<int> progress = null)
	{
		FaultCode result = WriteImage(image, address, compressed, scrambled, progress);

		// Any code other than Fault0 is turned into an exception, so callers need no result check.
		if (result != FaultCode.Fault0)
			throw ProtocolHandler2.ToException(result);
	}

	/// <summary>
	/// Writes an image in blocks
	/// </summary>
	/// <param name="image">The image<see cref="byte[]"/></param>
	/// <param name="address">The address<see cref="uint"/></param>
	/// <param name="compressed">The compressed flag<see cref="bool"/></param>
	/// <param name="scrambled">The scrambled flag<see cref="bool"/></param>
	/// <param name="progress">The progress callback<see cref="Action{int}"/></param>
	/// <returns>The <see cref="FaultCode"/></returns>
	public FaultCode WriteImage(byte[] image, uint address, bool compressed = false, bool scrambled = false, Action<int> progress = null)
	{
		FaultCode result;
		Response response;
		//the first block of data to send to the flasher which contains information about the size and type of binary chunks being sent
		byte[] header;

		if (compressed)
		{
			// A compressed write is allowed only when the session supports formatted writes.
			if (!SupportsWrite)
				throw new ArgumentException(StringTable.GetString(6098), StringTable.GetString(6124));
		}

		uint key = 0;

		if (scrambled)
		{
			key = CreateKey();

			// If the unit refuses the key, the image is sent unscrambled rather than the write
			// failing.
			scrambled = TrySetKey(key);
		}

		var length = (uint)image.Length;

		// Header layout: byte 0 is 16 when compressed and 0 otherwise, byte 1 is 0x44, bytes 2-5
		// hold the big-endian address and bytes 6-9 the big-endian length.
		header = new byte[10];
		header[0] = (byte)(compressed ? 16 : 0);
		EndianBitConverter.WriteUInt32(length, EvbeFen.Endian.Big, header, 6);
		EndianBitConverter.WriteUInt32(address, EvbeFen.Endian.Big, header, 2);
		header[1] = 0x44;

		result = handler.TryExchange(new Request(0x34, header), out response);

		if (result != FaultCode.Fault0)
			return result;

		// Work out our own payload size
		ushort maxPayload = EndianBitConverter.ReadUInt16(response.Data, EvbeFen.Endian.Big, 1);

		// The unit reports its maximum payload, and two bytes of it are not available for image
		// data. Example: a reported 0x0402 gives 1024-byte chunks unless MaxBlockSize is smaller.
		int blockSize = Math.Min(maxPayload - 2, MaxBlockSize);

		progress?.Invoke(0);

		int offset = 0;

		byte[] block = null;

		int chunkSize = 0;

		byte[] chunk = null;

		byte sequenceCounter = 0;

		while (offset < image.Length)
		{
			// The counter is incremented before use, so the first block is numbered 1. As a byte,
			// it wraps from 255 to 0.
			sequenceCounter++;

			chunkSize = Math.Min(image.Length - offset, blockSize);

			chunk = ArrayExtensions.Slice(image, offset, chunkSize);

			if (scrambled)
				Scramble(chunk, ref key);

			block = new byte[1 + chunk.Length];

			block[0] = sequenceCounter;

			Array.Copy(chunk, 0, block, 1, chunk.Length);

			result = handler.TryExchange(new Request(0x36, block), out response);

			if (result != FaultCode.Fault0)
				return result;

			offset += chunkSize;

			// Progress is reported as a count of bytes sent, not as a percentage.
			progress?.Invoke(offset);
		}

		// The exit request is sent only after every block has been accepted. An earlier failure
		// returns without closing the transfer.
		result = handler.TryExchange(new Request(0x37), out response);

		if (result != FaultCode.Fault0)
			return result;

		return FaultCode.Fault0;
	}

	/// <summary>
	/// Reads an image from memory
	/// </summary>
	/// <param name="address">The address<see cref="uint"/></param>
	/// <param name="length">The length<see cref="uint"/></param>
	/// <param name="progress">The progress callback<see cref="Action{int}"/></param>
	/// <returns>The <see cref="byte[]"/></returns>
	public byte[] ReadImage(uint address, uint length, Action<int> progress = null)
	{
		if (SupportsBlockTransfer)
			return ReadImageBlockTransfer(address, length, progress);

		return ReadImageByAddress(address, length, progress);
	}

	/// <summary>
	/// Reads an image by block transfer
	/// </summary>
	/// <param name="address">The address<see cref="uint"/></param>
	/// <param name="length">The length<see cref="uint"/></param>
	/// <param name="progress">The progress callback<see cref="Action{int}"/></param>
	/// <returns>The <see cref="byte[]"/></returns>
	private byte[] ReadImageBlockTransfer(uint address, uint length, Action<int> progress = null)
	{
		bool scrambled;
		byte[] block;

		// The key is created and agreed with the unit before the upload request, so the first
		// returned block is already scrambled with it.
		uint key = CreateKey();

		byte[] header = new byte[10];

		header[0] = 0;
		header[1] = 0x44;
		EndianBitConverter.WriteUInt32(address, EvbeFen.Endian.Big, header, 2);

		scrambled = TrySetKey(key);

		EndianBitConverter.WriteUInt32(length, EvbeFen.Endian.Big, header, 6);

		handler.SendAndReceive(new Request(0x35, header));

		var data = new List<byte>();

		if (progress != null)
			progress(0);

		byte sequenceCounter = 0;

		while (length != 0)
		{
			sequenceCounter++;

			block = handler.ExchangeByteCommand(0x36, sequenceCounter);

			if (scrambled)
				Scramble(block, ref key);

			data.AddRange(block);

			length -= (uint)block.Length;

			if (progress != null)
				progress(data.Count);
		}

		handler.ReadCommand(0x37);//0x37 means request transfer exit

		return data.ToArray();
	}

	/// <summary>
	/// Reads an image address by address
	/// </summary>
	/// <param name="address">The address<see cref="uint"/></param>
	/// <param name="length">The length<see cref="uint"/></param>
	/// <param name="progress">The progress callback<see cref="Action{int}"/></param>
	/// <returns>The <see cref="byte[]"/></returns>
	private byte[] ReadImageByAddress(uint address, uint length, Action<int> progress = null)
	{
		bool scrambled;
		List<byte> data;
		uint currentAddress;
		byte[] header;
		Response response;
		byte[] block;

		uint key = CreateKey();

		scrambled = TrySetKey(key);

		data = new List<byte>();

		if (progress != null)
			progress(0);

		while (length != 0)
		{
			// The next address is derived from the bytes received so far, so a short reply only
			// shifts the following request forward.
			currentAddress = address + (uint)data.Count;

			header = new byte[7];

			header[0] = 0xD0;

			// Each request asks for up to 0x200 (512) bytes, never more than remain.
			EndianBitConverter.WriteUInt16((ushort)Math.Min(length, 0x200u), EvbeFen.Endian.Big, header, 5);

			EndianBitConverter.WriteUInt32(currentAddress, EvbeFen.Endian.Big, header, 1);

			response = handler.SendAndReceive(CreateRequest(header));

			block = response.Data;

			if (scrambled)
				Scramble(block, ref key);

			data.AddRange(block);

			length -= (uint)block.Length;

			if (progress != null)
				progress(data.Count);
		}

		return data.ToArray();
	}

	/// <summary>
	/// Starts the erase routine for a memory range
	/// </summary>
	/// <param name="address">The address<see cref="uint"/></param>
	/// <param name="size">The size<see cref="uint"/></param>
	public void EraseMemory(uint address, uint size)
	{
		byte[] header = new byte[11];

		header[0] = 1;
		header[1] = 255;

		// Header layout: bytes 0-2 are the routine selector, bytes 3-6 the big-endian start
		// address and bytes 7-10 the big-endian size.
		EndianBitConverter.WriteUInt32(address, EvbeFen.Endian.Big, header, 3);

		header[2] = 0;

		EndianBitConverter.WriteUInt32(size, EvbeFen.Endian.Big, header, 7);

		handler.SendAndReceive(new Request(0x31, header)); //0x31 means start memory routine
	}

	/// <summary>
	/// Starts the routine
	/// </summary>
	public void SendStartRoutine()
	{
		byte[] header = new byte[]
		{
			1,
			3,
			4
		};

		handler.SendAndReceive(new Request(0x31, header)); //0x31 means start memory routine
	}

	/// <summary>
	/// Requests a reset and waits for it
	/// </summary>
	public void WaitForReset()
	{
		byte[] data;

		// The 3-second wait happens only when the reset request succeeds. A failed request returns
		// at once without throwing.
		if (handler.TryExchangeByteCommand(0x11, 1, out data) == FaultCode.Fault0)
			System.Threading.Thread.Sleep(3000);
	}

	/// <summary>
	/// Reads the raw data
	/// </summary>
	public void ReadDataRaw()
	{
		handler.TryReadCommand(0x3E, out _);
	}

	/// <summary>
	/// Tries to read a counter
	/// </summary>
	/// <param name="counter">The counter<see cref="byte"/></param>
	/// <param name="value">The value<see cref="uint"/></param>
	/// <returns>The <see cref="bool"/></returns>
	public bool TryReadCounter(byte counter, out uint value)
	{
		if (!SupportsAddressRead)
			throw new NotSupportedException();

		value = 0;

		byte[] header;

		header = new byte[2];
		header[0] = 0x45;
		header[1] = counter;

		var result = handler.TryExchange(CreateRequest(header), out Response response);

		if (result != FaultCode.Fault0)
			return false;

		// A valid reply is exactly 5 bytes: it echoes the counter number, followed by a big-endian
		// 32-bit value. Any other reply reports failure and leaves value at 0.
		if (response.Data.Length != 5 || response.Data[0] != counter)
			return false;

		value = EndianBitConverter.ReadUInt32(response.Data, EvbeFen.Endian.Big, 1);

		return true;
	}

	/// <summary>
	/// Reads the vehicle identification number
	/// </summary>
	/// <returns>The <see cref="string"/></returns>
	/// <exception cref="Exception">Thrown if the response has an incorrect number of bytes</exception>
	public string ReadVin()
	{

		if (!SupportsIdentifier)
			throw new NotSupportedException();

		byte[] header = new byte[] { 0x47 };

		var response = handler.SendAndReceive(CreateRequest(header));

		// A vehicle identification number is always 17 characters, so any other length is rejected
		// before decoding.
		if (response.Data.Length != 17)
			throw new Exception(StringTable.GetString(5420));

		string vin = Encoding.ASCII.GetString(response.Data);

		return vin;
	}

	/// <summary>
	/// Tries to set the scrambling key
	/// </summary>
	/// <param name="key">The key<see cref="uint"/></param>
	/// <returns>The <see cref="bool"/></returns>
	private bool TrySetKey(uint key)
	{
		byte[] header;

		header = new byte[5];
		header[0] = 0x46;
		EndianBitConverter.WriteUInt32(key, EvbeFen.Endian.Big, header, 1);

		return handler.TryExchange(CreateRequest(header), out Response _) == FaultCode.Fault0;
	}

	/// <summary>
	/// Creates a scrambling key
	/// </summary>
	/// <returns>The <see cref="uint"/></returns>
	private static uint CreateKey()
	{
		// A fresh random key is used for every transfer. Byte order in BitConverter does not
		// matter here because the bytes are random.
		using (var random = RandomNumberGenerator.Create())
		{
			var bytes = new byte[4];
			random.GetBytes(bytes);
			return BitConverter.ToUInt32(bytes, 0);
		}
	}

	/// <summary>
	/// Scrambles data in place with a rolling key
	/// </summary>
	/// <param name="data">The data<see cref="byte[]"/></param>
	/// <param name="key">The key<see cref="uint"/></param>
	private static void Scramble(byte[] data, ref uint key)
	{
		int remaining;

		var offset = 0;

		while (offset < data.Length)
		{
			// Advance the key before every 4-byte word, so the same key never covers two words.
			// Because the key is passed by ref, the sequence carries on across blocks, and blocks
			// must be scrambled in exactly the order they are sent or received. Example: a 6-byte
			// block steps the key twice, once for the full word and once for the 2-byte tail.
			key = key * 65793u + 4282663u;

			remaining = data.Length - offset;

			// A short tail is copied into a zero-padded word, XORed, and only the real bytes are
			// copied back, so the data never grows.
			if (remaining < 4)
			{
				byte[] tail;

				tail = new byte[4];

				Array.Copy(data, offset, tail, 0, remaining);

				XorWord(tail, 0, key);

				Array.Copy(tail, 0, data, offset, remaining);

				offset += remaining;

				break;
			}

			XorWord(data, offset, key);

			offset += 4;
		}
	}

	/// <summary>
	/// XORs a big-endian word with the key
	/// </summary>
	/// <param name="data">The data<see cref="byte[]"/></param>
	/// <param name="offset">The offset<see cref="int"/></param>
	/// <param name="key">The key<see cref="uint"/></param>
	private static void XorWord(byte[] data, int offset, uint key)
	{
		// XOR is its own inverse, so the same routine both scrambles outgoing data and unscrambles
		// incoming data.
		uint word = EndianBitConverter.ReadUInt32(data, EvbeFen.Endian.Big, offset);

		word ^= key;

		EndianBitConverter.WriteUInt32(word, EvbeFen.Endian.Big, data, offset);
	}

	/// <summary>
	/// Creates a custom request with the prefix
	/// </summary>
	/// <param name="payload">The payload<see cref="byte[]"/></param>
	/// <returns>The <see cref="Request"/></returns>
	private Request CreateRequest(byte[] payload)
	{
		byte[] data;

		// Every custom request goes out as service 0x3E, with the subclass prefix, if any, placed
		// in front of the payload.
		if (RequestPrefix != null)
			data = RequestPrefix.Concat(payload).ToArray();
		else
			data = payload;

		return new Request(0x3E, data);
	}

	#endregion
}
