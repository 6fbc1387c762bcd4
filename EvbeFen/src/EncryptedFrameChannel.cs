/*
 * Splits a byte stream into checksummed frames and rebuilds packets from them, with optional
 * AES-256-CBC encryption of payloads. SendFrame writes each frame into one buffer in this order: a
 * '~' delimiter, a mode byte of 0, a little-endian frame length, the packet type, a body header
 * (header byte and payload length), the plain or encrypted payload, an additive checksum and a
 * zero trailer. Any '~' or '}' byte is escaped. Incoming transport data goes through
 * OnDataReceived into Push, a state machine that unescapes bytes, collects a frame, checks its sum
 * and hands it to TryParse, which raises MessageReceived. Bytes outside a frame go to
 * RawByteReceived. Attach must be called before sending, and Key must be set before encrypted
 * packets can be sent or accepted.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Receive fields keep their values between DataReceived calls, so one frame may arrive split over
/// several chunks.
/// </summary>
internal class EncryptedFrameChannel {
    private const int EscapeFactor = 2;
    private const int MaxPayloadLength = 16384;
    private const int MaxBodyLength = 16387;
    /// <summary>
    /// Equals the largest value GetFrameLength can return (4 + 16384), so any accepted length fits
    /// in _receiveBuffer.
    /// </summary>
    private const int MaxReceiveLength = MaxBodyLength + 1;
    private const int MaxFrameLength = 16391;
    private const int MaxEscapedLength = 32782;
    private const int BlockSize = 16;
    private const int KeyLength = 32;
    private Transport2 _transport;
    /// <summary>
    /// Set after a '}' byte, so the next byte is read as an escape code instead of as data.
    /// </summary>
    private bool _escapeNext;
    private enum ReceiveState {
        Idle,
        LengthLow,
        LengthHigh,
        Payload,
        Checksum,
        Trailer,
        RawPassThrough,
    }
    /// <summary>
    /// Starts at its default, Idle, so data that arrives before the first '~' is parsed as if a
    /// frame had just begun.
    /// </summary>
    private ReceiveState _state;
    private byte[] _receiveBuffer;
    private int _expectedLength;
    private int _receiveIndex;
    /// <summary>
    /// Running byte sum of the unescaped data bytes since the last '~', wrapping modulo 256.
    /// </summary>
    private byte _checksum;
    private byte[] _key;
    private Aes _aes;
    public event EventHandler<Packet2> MessageReceived;
    public event EventHandler<byte> RawByteReceived;
    public bool IsAttached { get; private set; }
    public int BytesReceived { get; private set; }
    public int BytesWritten { get; private set; }

    /// <summary>
    /// Key used to encrypt and decrypt packet payloads; must be 32 bytes.
    /// </summary>
    public byte[] Key {
        get { return _key; }
        set {
            // Only 32-byte keys are accepted, to match the 256-bit KeySize set below.
            if (value == null || value.Length != KeyLength)
                throw new ArgumentException();
            _key = value;
            // Padding is None because WriteBody zero-pads plaintext to a multiple of 16 itself and
            // TryParseBody trims the result to the stated length. Each encryptor and decryptor
            // starts from this same 16-byte IV array.
            _aes = new AesManaged {
                KeySize = 256,
                BlockSize = 128,
                Key = _key,
                IV = new byte [BlockSize],
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None,
            };
        }
    }

    // Public
    public EncryptedFrameChannel(Transport2 transport) {
        _receiveBuffer = new byte [MaxReceiveLength];
        _transport = transport;
    }

    public void ResetCounters() {
        BytesReceived = 0;
        BytesWritten = 0;
    }

    /// <summary>
    /// Attaches this packetiser to listen for data on the transport.
    /// </summary>
    public void Attach() {
        if (IsAttached == true)
            throw new InvalidOperationException ("Not expected to be attached");
        _transport.DataReceived += OnDataReceived;
        IsAttached = true;
    }

    /// <summary>
    /// Detaches this packetiser from the transport.
    /// </summary>
    public void Detach() {
        if (IsAttached == false)
            throw new InvalidOperationException ("Not expected to be detached");
        _transport.DataReceived -= OnDataReceived;
        IsAttached = false;
    }

    public void Send(Packet2 packet) {
        // Uses a fixed timeout of 1000 and passes it to the transport.
        SendFrame(packet, 1000);
    }

    public void SendFrame(Packet2 packet, int timeout) {
        if (this.IsAttached == false)
            throw new InvalidOperationException("Not expected to be attached!");
        if (packet == null)
            throw new ArgumentNullException();
        if (packet.Payload == null)
            throw new ArgumentException("Packet data cannot be null!");
        if (packet.Payload.Length > MaxPayloadLength)
            throw new ArgumentException();
        byte checksum = 0;
        byte mode = 0;
        // The length counts the type byte, the 3-byte body header and the payload after padding.
        // It does not count the mode byte, the checksum or the trailer.
        ushort size = (ushort)(GetFrameLength(packet));
        byte sizeLow = (byte)(size & 0x00ff);
        byte sizeHigh = (byte)(size >> 8);
        byte [] buffer = new byte[MaxEscapedLength];
        int offset = 0;
        WriteDelimiter(buffer, ref offset);
        WriteEscaped(buffer, ref offset, mode);
        // The receiver adds every data byte after '~', including this mode byte, so the sender
        // must add the same bytes in the same order.
        checksum += mode;
        WriteEscaped(buffer, ref offset, sizeLow);
        checksum += sizeLow;
        WriteEscaped(buffer, ref offset, sizeHigh);
        checksum += sizeHigh;
        WritePacket(buffer, ref offset, packet, ref checksum);
        // The checksum is written after all the bytes it covers. The receiver compares it against
        // its sum before adding the checksum byte itself.
        WriteEscaped(buffer, ref offset, checksum);
        // A zero trailer closes the frame. Push forwards any non-zero byte in this position as a
        // raw byte instead.
        WriteEscaped(buffer, ref offset, 0);
        _transport.Timeout = timeout;
        // Nothing reaches the transport until the whole frame is built, so an exception thrown in
        // WriteBody sends nothing.
        _transport.Write2(buffer, 0, offset);
        // Counts escaped bytes, so the total can exceed the frame length.
        BytesWritten += offset;
    }

    private void ResetReceiver() {
        this._escapeNext=false;
        this._checksum=0;
        this._receiveIndex=0;
        // After a frame or a reset, bytes are treated as raw pass-through until the next '~' puts
        // the receiver back into Idle.
        this._state=(EncryptedFrameChannel.ReceiveState.RawPassThrough);
    }

    void OnDataReceived(object sender, DataReceivedEventArgs e) {
        // Counts raw transport bytes, including escape bytes and bytes that are not part of any
        // frame.
        this.BytesReceived+=e.Data.Length;
        this.Push(e.Data);

    }

    /// <summary>
    /// Pushes the specified bytes into the packetiser.
    /// </summary>
    /// <param name="data">Array of bytes holding the data.</param>
    private void Push(byte[] data) {
        byte value=0;
        for (int i = 0; i < data.Length; i++)
        {
            value=data[i];
            bool isData=false;
            // '~' is checked before the escape flag, so it always starts a new frame, even
            // straight after a '}'.
            if (value == '~')
            {
                this.ResetReceiver();
                this._state=(EncryptedFrameChannel.ReceiveState.Idle);
            }
            else if (!this._escapeNext)
            {
                if (value != '}')
                {
                    isData=true;
                }
                else
                {
                    this._escapeNext=true;
                }
            }
            else
            {
                // Only '^' and ']' are valid escape codes. Any other byte after '}' is dropped and
                // the escape flag is cleared.
                if (value == '^')
                {
                    value = (byte) '~';
                    isData=true;
                }
                else if (value == ']')
                {
                    value = (byte) '}';
                    isData=true;
                }
                this._escapeNext=false;
            }
            // Delimiters and '}' prefixes are neither dispatched nor added to the checksum.
            if (!isData)
            {
                continue;
            }
            switch (this._state)
            {
            case EncryptedFrameChannel.ReceiveState.Idle:
                // The first byte after '~' must be mode 0. Any other value sends the rest of the
                // frame to raw pass-through, but that first byte itself is not forwarded.
                if (value == 0)
                {
                    this._state=(EncryptedFrameChannel.ReceiveState.LengthLow);
                }
                else
                {
                    this._state=(EncryptedFrameChannel.ReceiveState.RawPassThrough);
                }
                break;
            case EncryptedFrameChannel.ReceiveState.LengthLow:
                this._expectedLength=value;
                this._state=(EncryptedFrameChannel.ReceiveState.LengthHigh);
                break;
            case EncryptedFrameChannel.ReceiveState.LengthHigh:
                // Builds the length little-endian. For example, a low byte of 0x24 and a high byte
                // of 0x00 give 36.
                this._expectedLength|=(value<<8);
                // A length above the buffer size abandons the frame and switches to raw
                // pass-through. This keeps _receiveIndex inside _receiveBuffer.
                if (this._expectedLength > MaxReceiveLength)
                {
                    this._state=(EncryptedFrameChannel.ReceiveState.RawPassThrough);
                }
                else if (this._expectedLength > 0)
                {
                    this._state=(EncryptedFrameChannel.ReceiveState.Payload);
                }
                else
                {
                    // A zero length goes straight to the checksum. TryParse then rejects the frame
                    // because it has no type byte.
                    this._state=(EncryptedFrameChannel.ReceiveState.Checksum);
                }
                break;
            case EncryptedFrameChannel.ReceiveState.Payload:
                this._receiveBuffer[this._receiveIndex]=value;
                this._receiveIndex++;
                if (this._receiveIndex >= this._expectedLength)
                {
                    this._state=(EncryptedFrameChannel.ReceiveState.Checksum);
                }
                break;
            case EncryptedFrameChannel.ReceiveState.Checksum:
                // The comparison happens before this byte is added to _checksum. A mismatch drops
                // the frame silently, but the trailer byte is still consumed.
                if (value == this._checksum)
                {
                    Packet2 packet=new Packet2();
                    if (this.TryParse(this._receiveBuffer,0,this._expectedLength,packet))
                    {
                        this.MessageReceived?.Invoke(this,packet);
                    }
                }
                this._state=(EncryptedFrameChannel.ReceiveState.Trailer);
                break;
            case EncryptedFrameChannel.ReceiveState.Trailer:
                if (value != 0)
                {
                    this.RawByteReceived?.Invoke(this,value);
                }
                this.ResetReceiver();
                break;
            case EncryptedFrameChannel.ReceiveState.RawPassThrough:
                this.RawByteReceived?.Invoke(this,value);
                break;
            }
            // The sum is taken after the switch, so each byte is compared or stored before it is
            // added.
            this._checksum+=value;
        }
    }

    private bool TryParse(byte[] data,int offset,int length,Packet2 packet) {
        if (length < 1)
        {
            return false;
        }
        // The first frame byte is the type. The rest is passed on as the body.
        packet.Type=data[offset];
        return this.TryParseBody(data,offset+1,length-1,packet);
    }

    private bool TryParseBody(byte[] data,int offset,int length,Packet2 packet) {
        // The body needs at least the header byte and the two length bytes.
        if (3 > length)
        {
            return false;
        }
        ToggleState header=(ToggleState)(data[offset]);
        if (header == ToggleState.Off)
        {
            ushort bodyLength=data[offset+1];
            bodyLength|=(ushort)(data[offset+2]<<8);
            int available=length-3;
            // An unencrypted body must hold exactly the stated payload length after its 3-byte
            // header. Any surplus or shortfall rejects the packet.
            if (bodyLength != available)
            {
                return false;
            }
            packet.Header=header;
            packet.Payload=new byte[(int)bodyLength];
            Array.Copy(data,offset+3,packet.Payload,0,(int)bodyLength);
        }
        else if (header == ToggleState.On)
        {
            // Encrypted frames are rejected, not thrown, while no key has been set.
            if (this._key == null)
            {
                return false;
            }
            ushort bodyLength=data[offset+1];
            bodyLength|=(ushort)(data[offset+2]<<8);
            int available=length-3;
            // The ciphertext may be longer than the stated length because of zero padding, but it
            // must be a whole number of 16-byte blocks. For example, a 20-byte payload arrives as
            // 32 bytes and is cut back to 20.
            if (bodyLength > available)
            {
                return false;
            }
            if (available%(int)BlockSize != 0)
            {
                return false;
            }
            byte [] encrypted=new byte [available];
            Array.Copy(data,offset+3,encrypted,0,available);
            Aes aes = this._aes;
            ICryptoTransform decryptor;
            // Only creating the transform happens under the lock. Each call then uses its own
            // decryptor outside the lock.
            lock(aes) 
            {
                decryptor=this._aes.CreateDecryptor();
            }
            byte [] decrypted = decryptor.TransformFinalBlock(encrypted,0,encrypted.Length);
            packet.Header=header;
            packet.Payload=new byte [(int)bodyLength];
            Array.Copy(decrypted,0,packet.Payload,0,(int)bodyLength);
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The delimiter is written unescaped. Every other byte in the frame goes through WriteEscaped,
    /// so '~' on the wire only ever marks the start of a frame.
    /// </summary>
    private void WriteDelimiter(byte[] buffer,ref int offset) {
        buffer[offset++]=(byte) '~';
    }

    /// <summary>
    /// Each escaped byte takes two bytes on the wire: '~' becomes '}' '^' and '}' becomes '}' ']'.
    /// Push reverses this mapping.
    /// </summary>
    private void WriteEscaped(byte[] buffer,ref int offset,byte value) {
        switch (value)
        {
        case (byte)'~':
            buffer[offset++]=(byte) '}';
            buffer[offset++]=(byte) '^';
            break;

        case (byte)'}':
            buffer[offset++]=(byte) '}';
            buffer[offset++]=(byte) ']';
            break;

        default:
            buffer[offset++]=value;
            break;
        }
    }

    /// <summary>
    /// Writes the type and the body, adding each unescaped byte to the caller's checksum. Returns 1
    /// plus the body length, or 0 when WriteBody returns 0.
    /// </summary>
    private int WritePacket(byte[] buffer,ref int offset,Packet2 packet,ref byte checksum) {
        byte type=packet.Type;
        this.WriteEscaped(buffer,ref offset,type);
        checksum=(byte)(checksum+type);
        int length=this.WriteBody(buffer,ref offset,packet,ref checksum);
        if (length == 0)
        {
            return 0;
        }
        return 1 + length;
    }

    /// <summary>
    /// The header and length fields hold the unpadded payload length, even for encrypted bodies.
    /// This lets the receiver trim the padding.
    /// </summary>
    private int WriteBody(byte[] buffer,ref int offset,Packet2 packet,ref byte checksum) {
        byte header=(byte)packet.Header;
        byte lengthLow=(byte)(packet.Payload.Length & 0x00FF);
        byte lengthHigh=(byte)(packet.Payload.Length >> 8);
        this.WriteEscaped(buffer,ref offset,header);
        checksum=(byte)(checksum+header);
        this.WriteEscaped(buffer,ref offset,lengthLow);
        checksum=(byte)(checksum+lengthLow);
        this.WriteEscaped(buffer,ref offset,lengthHigh);
        checksum=(byte)(checksum+lengthHigh);
        ToggleState mode=packet.Header;
        // Plain payload bytes are written as they are, escaped one by one and added to the
        // checksum.
        if (mode == ToggleState.Off)
        {
            byte [] payload = packet.Payload;
            foreach (byte value in payload) 
            {
                this.WriteEscaped(buffer,ref offset,value);
                checksum+=value;
            }
            return 3 + packet.Payload.Length;
        }
        // For any other header value, the header and length bytes are already written, but no
        // payload follows and the method returns 0.
        if (mode != ToggleState.On)
        {
            return 0;
        }
        // The header and length bytes are already in the buffer when this throws, but SendFrame
        // has not written anything to the transport yet.
        if (this._key == null)
        {
            throw new Exception("No keys");
        }
        // Pads up to the next multiple of 16. For example, a 20-byte payload has a remainder of 4,
        // so it becomes 32 bytes. The extra bytes are zeros from the new array.
        int remainder=packet.Payload.Length%(int)BlockSize;
        int paddedLength=packet.Payload.Length;
        if (remainder != 0)
        {
            paddedLength+=BlockSize-remainder;
        }
        byte [] plain = new byte[paddedLength];
        Array.Copy(packet.Payload,0,plain,0,packet.Payload.Length);
        Aes aes=this._aes;
        ICryptoTransform encryptor;
        lock (aes) 
        {
            encryptor = this._aes.CreateEncryptor();
        }
        // The checksum covers the ciphertext bytes, not the plaintext.
        byte [] encrypted = encryptor.TransformFinalBlock(plain,0,plain.Length);
        byte value2;
        for (int i = 0; i < encrypted.Length; i++)
        {
            value2 = encrypted[i];
            this.WriteEscaped(buffer,ref offset,value2);
            checksum=(byte)(checksum+value2);
        }
        return 3 + encrypted.Length;
    }

    /// <summary>
    /// Computes the value written in the frame's length field so that it matches what WritePacket
    /// emits. For example, Off with 10 bytes gives 14, and On with 20 bytes gives 1 + 3 + 32 = 36.
    /// </summary>
    private int GetFrameLength(Packet2 packet) {
        ToggleState mode=packet.Header;
        int length;
        if (mode == ToggleState.Off)
        {
            length=packet.Payload.Length;
        }
        else if (mode == ToggleState.On)
        {
            int remainder=packet.Payload.Length%(int)BlockSize;
            if (remainder != 0)
            {
                length=packet.Payload.Length + (BlockSize - remainder);
            }
            else
            {
                length=packet.Payload.Length;
            }
        }
        else
        {
            // Any other header contributes no payload, so the result is 4.
            length=0;
        }
        return 1 + (3 + length);
    }

    /// <summary>
    /// A count of 0 means the whole array. Values are right-aligned hex in width 2, separated by
    /// spaces, and the first value is prefixed with "00". For example, {0x0A, 0xFF} gives "00 A
    /// FF".
    /// </summary>
    private string ToHex(byte[] data,int count=0) {
        if (count == 0)
        {
            count=data.Length;
        }
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            byte value=data[i];
            if (builder.Length == 0)
            {
                builder.Append(string.Format("00{0,2:X}",value));
            }
            else
            {
                builder.Append(string.Format(" {0,2:X}",value));
            }
        }
        return builder.ToString();
    }
}
