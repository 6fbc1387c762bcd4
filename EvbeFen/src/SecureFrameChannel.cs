/*
 * Frames outgoing data for a byte stream and parses incoming bytes back into frames, encrypting
 * the payload when the frame's metadata is On. Send builds the frame in one buffer: start byte, a
 * zero marker, a two-byte length, the kind, metadata, payload length and data, a checksum byte and
 * a zero trailer, each byte escaped. Incoming bytes reach ProcessBytes through the transport's
 * DataReceived event, which is subscribed only between Start and Stop. A state machine kept in
 * fields walks each frame, checks the additive checksum and passes the frame body to ParseFrame.
 * Bytes that fall outside a frame are raised through ByteReceived.
 */
using System;
using System.Security.Cryptography;

/// <summary>
/// Sends and receives escaped, checksummed frames over a transport, optionally AES-encrypting the payload.
/// </summary>
internal class SecureFrameChannel
{
    private const int MaxPayloadLength = 16384;
    private const int ReceiveBufferLength = 16385;
    private const int SendBufferLength = 32782;
    private const int BlockLength = 16;
    private const int KeyLength = 32;

    /// <summary>
    /// The start byte is never sent inside a frame: 0x7E goes out as 7D 5E and 0x7D as 7D 5D, so a
    /// bare 0x7E always marks a frame boundary for the receiver.
    /// </summary>
    private const byte FrameStart = 0x7E;
    private const byte EscapeByte = 0x7D;
    private const byte EscapedFrameStart = 0x5E;
    private const byte EscapedEscape = 0x5D;

    private Transport2 _transport;
    /// <summary>
    /// These parser fields keep their values between DataReceived calls, so a frame may arrive
    /// split across several transport chunks.
    /// </summary>
    private bool _escapeNext;
    private ParseState _state;
    private byte[] _receiveBuffer;
    private int _expectedLength;
    private int _receiveIndex;
    private byte _checksum;
    private byte[] _key;
    private Aes _aes;

    /// <summary>
    /// Raised when a complete, valid frame has been received.
    /// </summary>
    public event EventHandler<Frame> MessageReceived;

    /// <summary>
    /// Raised for bytes received outside of a frame.
    /// </summary>
    public event EventHandler<byte> ByteReceived;

    public bool IsStarted { get; private set; }

    public int BytesReceived { get; private set; }

    public int BytesWritten { get; private set; }

    /// <summary>
    /// The 256-bit key used for encrypted payloads.
    /// </summary>
    /// <exception cref="ArgumentException">Thrown when the key is null or not 32 bytes long.</exception>
    public byte[] Key
    {
        get
        {
            return _key;
        }
        // Key and cipher are replaced together; until a 32-byte key is set, _aes stays null and
        // encrypted frames are refused in both directions.
        set
        {
            if (value == null || value.Length != KeyLength)
                throw new ArgumentException();
            _key = value;
            // CBC with no padding means every transform input must be a whole number of 16-byte
            // blocks, which WritePayload and ParseBody enforce.
            _aes = new AesManaged()
            {
                KeySize = 256,
                BlockSize = 128,
                Key = _key,
                IV = new byte[BlockLength],
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None,
            };
        }
    }

    public SecureFrameChannel(Transport2 transport)
    {
        _receiveBuffer = new byte[ReceiveBufferLength];
        _transport = transport;
    }

    public void ResetCounters()
    {
        BytesReceived = 0;
        BytesWritten = 0;
    }

    public void Start()
    {
        if (IsStarted)
            throw new InvalidOperationException(StringTable.GetString(41218));
        _transport.DataReceived += new EventHandler<DataReceivedEventArgs>(OnDataReceived);
        IsStarted = true;
    }

    public void Stop()
    {
        if (!IsStarted)
            throw new InvalidOperationException(StringTable.GetString(41299));
        // Removing a newly built delegate works because delegates compare equal by target and
        // method, so this undoes the subscription made in Start.
        _transport.DataReceived -= new EventHandler<DataReceivedEventArgs>(OnDataReceived);
        IsStarted = false;
    }

    public void Send(Frame frame)
    {
        SendWithTimeout(frame, 1000);
    }

    public void SendWithTimeout(Frame frame, int timeout)
    {
        if (!IsStarted)
            throw new InvalidOperationException(StringTable.GetString(41321));
        if (frame == null)
            throw new ArgumentNullException();
        if (frame.Payload == null)
            throw new ArgumentException(StringTable.GetString(41388));
        if (frame.Payload.Length > MaxPayloadLength)
            throw new ArgumentException(StringTable.GetString(41427));

        // The checksum is the byte sum, wrapping mod 256, of every unescaped byte from the marker
        // through the last data byte; the receiver rebuilds it the same way.
        byte checksum = 0;
        byte marker = 0;
        // For a 5-byte payload with metadata Off this is 1 + 3 + 5 = 9; with On the data is padded
        // to 16, giving 20, sent as low 0x14, high 0x00.
        ushort length = (ushort)GetFrameLength(frame);
        byte lengthLow = (byte)(length & 0xFF);
        byte lengthHigh = (byte)(length >> 8);

        byte[] buffer = new byte[SendBufferLength];
        int position = 0;
        WriteStart(buffer, ref position);
        WriteEscaped(buffer, ref position, marker);
        checksum += marker;
        WriteEscaped(buffer, ref position, lengthLow);
        checksum += lengthLow;
        WriteEscaped(buffer, ref position, lengthHigh);
        checksum += lengthHigh;
        WriteFrame(buffer, ref position, frame, ref checksum);
        WriteEscaped(buffer, ref position, checksum);
        // The receiver's Finish state takes this zero trailer as the end of the frame; a nonzero
        // byte there is forwarded as a raw byte.
        WriteEscaped(buffer, ref position, 0);

        _transport.Timeout = timeout;
        _transport.Write2(buffer, 0, position);
        BytesWritten += position;
    }

    private void ResetParser()
    {
        _escapeNext = false;
        _checksum = 0;
        _receiveIndex = 0;
        _state = ParseState.Raw;
    }

    private void OnDataReceived(object sender, DataReceivedEventArgs e)
    {
        BytesReceived += e.Payload.Length;
        ProcessBytes(e.Payload);
    }

    /// <summary>
    /// A 0x7E always restarts parsing, even mid-frame, dropping any partial frame. After an escape
    /// byte, anything other than 5E or 5D is dropped along with the escape.
    /// </summary>
    private void ProcessBytes(byte[] data)
    {
        foreach (byte received in data)
        {
            byte value = received;
            bool accepted = false;

            if (value == FrameStart)
            {
                ResetParser();
                _state = ParseState.Wait;
            }
            else if (!_escapeNext)
            {
                if (value != EscapeByte)
                    accepted = true;
                else
                    _escapeNext = true;
            }
            else
            {
                if (value == EscapedFrameStart)
                {
                    value = FrameStart;
                    accepted = true;
                }
                else if (value == EscapedEscape)
                {
                    value = EscapeByte;
                    accepted = true;
                }
                _escapeNext = false;
            }

            if (!accepted)
                continue;

            switch (_state)
            {
                case ParseState.Wait:
                    // Only a zero marker starts a frame; any other first byte sends the parser to
                    // Raw until the next 0x7E.
                    _state = value == 0 ? ParseState.LengthLow : ParseState.Raw;
                    break;
                case ParseState.LengthLow:
                    _expectedLength = value;
                    _state = ParseState.LengthHigh;
                    break;
                case ParseState.LengthHigh:
                    _expectedLength |= value << 8;
                    // A length above the receive buffer size abandons the frame to Raw rather than
                    // writing past _receiveBuffer; a zero length skips straight to Verify.
                    if (_expectedLength > ReceiveBufferLength)
                        _state = ParseState.Raw;
                    else if (_expectedLength > 0)
                        _state = ParseState.ReadBody;
                    else
                        _state = ParseState.Verify;
                    break;
                case ParseState.ReadBody:
                    _receiveBuffer[_receiveIndex] = value;
                    _receiveIndex++;
                    if (_receiveIndex >= _expectedLength)
                        _state = ParseState.Verify;
                    break;
                case ParseState.Verify:
                    // The comparison happens before this byte is added below, so _checksum holds
                    // the sum of marker, length and body bytes only; on a mismatch the frame is
                    // dropped silently.
                    if (value == _checksum)
                    {
                        Frame frame = new Frame();
                        if (ParseFrame(_receiveBuffer, 0, _expectedLength, frame))
                            MessageReceived?.Invoke(this, frame);
                    }
                    _state = ParseState.Finish;
                    break;
                case ParseState.Finish:
                    if (value != 0)
                        ByteReceived?.Invoke(this, value);
                    ResetParser();
                    break;
                case ParseState.Raw:
                    ByteReceived?.Invoke(this, value);
                    break;
            }
            // Every accepted byte is summed, including bytes in Raw state; this is harmless since
            // a 0x7E resets the sum before each frame.
            _checksum += value;
        }
    }

    private bool ParseFrame(byte[] buffer, int offset, int count, Frame frame)
    {
        if (count < 1)
            return false;
        frame.Kind = buffer[offset];
        return ParseBody(buffer, offset + 1, count - 1, frame);
    }

    private bool ParseBody(byte[] buffer, int offset, int count, Frame frame)
    {
        if (count < 3)
            return false;
        // Body layout: metadata byte, payload length low then high, then data; Off needs the data
        // length to equal the stated length exactly.
        ToggleState metadata = (ToggleState)buffer[offset];
        ushort length = buffer[offset + 1];
        length |= (ushort)(buffer[offset + 2] << 8);
        int available = count - 3;

        if (metadata == ToggleState.Off)
        {
            if (length != available)
                return false;
            frame.Metadata = metadata;
            frame.Payload = new byte[length];
            Array.Copy(buffer, offset + 3, frame.Payload, 0, length);
            return true;
        }

        if (metadata != ToggleState.On)
            return false;

        if (_key == null)
            return false;
        if (length > available)
            return false;
        // Encrypted data must fill whole blocks and may be longer than the stated length, since
        // the sender pads it up to a multiple of 16.
        if (available % BlockLength != 0)
            return false;

        byte[] encrypted = new byte[available];
        Array.Copy(buffer, offset + 3, encrypted, 0, available);
        ICryptoTransform decryptor;
        lock (_aes)
        {
            // The lock covers only creating the transform; each call gets its own decryptor, so
            // decryption itself runs outside it.
            decryptor = _aes.CreateDecryptor();
        }
        byte[] decrypted = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
        frame.Metadata = metadata;
        // Only the stated length is kept, which drops the padding bytes added before encryption.
        frame.Payload = new byte[length];
        Array.Copy(decrypted, 0, frame.Payload, 0, length);
        return true;
    }

    private void WriteStart(byte[] buffer, ref int position)
    {
        buffer[position] = FrameStart;
        position = position + 1;
    }

    private void WriteEscaped(byte[] buffer, ref int position, byte value)
    {
        if (value == FrameStart)
        {
            buffer[position] = EscapeByte;
            buffer[position + 1] = EscapedFrameStart;
            position = position + 2;
            return;
        }
        if (value == EscapeByte)
        {
            buffer[position] = EscapeByte;
            buffer[position + 1] = EscapedEscape;
            position = position + 2;
            return;
        }
        buffer[position] = value;
        position = position + 1;
    }

    /// <summary>
    /// Returns the number of unescaped bytes written for kind, header and data, or 0 when the
    /// metadata is neither Off nor On; the header bytes have still been written in that case.
    /// </summary>
    private int WriteFrame(byte[] buffer, ref int position, Frame frame, ref byte checksum)
    {
        byte kind = frame.Kind;
        WriteEscaped(buffer, ref position, kind);
        checksum = (byte)(checksum + kind);
        int written = WritePayload(buffer, ref position, frame, ref checksum);
        if (written == 0)
            return 0;
        return 1 + written;
    }

    private int WritePayload(byte[] buffer, ref int position, Frame frame, ref byte checksum)
    {
        byte metadataByte = (byte)frame.Metadata;
        byte lengthLow = (byte)(frame.Payload.Length & 0xFF);
        byte lengthHigh = (byte)(frame.Payload.Length >> 8);

        WriteEscaped(buffer, ref position, metadataByte);
        checksum = (byte)(checksum + metadataByte);
        WriteEscaped(buffer, ref position, lengthLow);
        checksum = (byte)(checksum + lengthLow);
        WriteEscaped(buffer, ref position, lengthHigh);
        checksum = (byte)(checksum + lengthHigh);

        ToggleState metadata = frame.Metadata;
        if (metadata == ToggleState.Off)
        {
            foreach (byte value in frame.Payload)
            {
                WriteEscaped(buffer, ref position, value);
                checksum = (byte)(checksum + value);
            }
            return 3 + frame.Payload.Length;
        }

        if (metadata != ToggleState.On)
            return 0;

        if (_key == null)
            throw new Exception(StringTable.GetString(41052));

        // A 20-byte payload has remainder 4, so it is padded by 12 to 32; the new array supplies
        // zero bytes for the padding.
        int remainder = frame.Payload.Length % BlockLength;
        int paddedLength = frame.Payload.Length;
        if (remainder != 0)
            paddedLength += BlockLength - remainder;

        byte[] plain = new byte[paddedLength];
        Array.Copy(frame.Payload, 0, plain, 0, frame.Payload.Length);
        ICryptoTransform encryptor;
        lock (_aes)
        {
            encryptor = _aes.CreateEncryptor();
        }
        // The ciphertext is escaped and summed like plain data, so the checksum covers the
        // encrypted bytes rather than the original payload.
        byte[] encrypted = encryptor.TransformFinalBlock(plain, 0, plain.Length);
        foreach (byte value in encrypted)
        {
            WriteEscaped(buffer, ref position, value);
            checksum = (byte)(checksum + value);
        }
        return 3 + encrypted.Length;
    }

    /// <summary>
    /// Gives the unescaped count of kind, metadata, two length bytes and data, matching what
    /// WriteFrame emits; this value is what the receiver checks against its buffer size.
    /// </summary>
    private int GetFrameLength(Frame frame)
    {
        int dataLength;
        ToggleState metadata = frame.Metadata;
        if (metadata == ToggleState.Off)
        {
            dataLength = frame.Payload.Length;
        }
        else if (metadata == ToggleState.On)
        {
            int remainder = frame.Payload.Length % BlockLength;
            if (remainder != 0)
                dataLength = frame.Payload.Length + (BlockLength - remainder);
            else
                dataLength = frame.Payload.Length;
        }
        else
        {
            dataLength = 0;
        }
        return 1 + (3 + dataLength);
    }

    private enum ParseState
    {
        Wait,
        LengthLow,
        LengthHigh,
        ReadBody,
        Verify,
        Finish,
        Raw,
    }
}
