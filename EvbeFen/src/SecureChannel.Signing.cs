/*
 * Signs outgoing packets and checks signed replies with RSA PKCS#1 over a SHA-256 hash of a 4-byte
 * sequence value, the packet type byte and the payload minus its trailing BufferSize bytes, which
 * hold the signature. Requests go out through handshake.Send. WaitForPacket parks the request in
 * incomingBuffer and waits on stopSignal, then returns whatever is in outgoingBuffer. Typed
 * readers check the reply payload's length and decode the bytes after its first byte. Multi-byte
 * integers are little-endian throughout.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal partial class SecureChannel: IEcuConnection, IFileStore {
	private uint SendRequestWithNonce(byte command, byte subCommand,
	int timeout,
	ToggleState state,
	RSA key
	) {
		// The same seq is placed in the request frame and later used to verify the reply's
		// signature, so a reply signed over a different sequence value fails ValidatePacket.
		uint seq = GenerateNonce();
		Packet2 request = BuildFrameWithPayload(command, subCommand, seq, state);
		Packet2 result = ValidatePacket(request, timeout, seq, key);
		// The reply payload must be exactly 133 bytes; only the four bytes after its first byte
		// are returned.
		if (result.Payload.Length != 133)
			throw new TransportException(ResourceText.GetString(30264));
		return ReadUInt32(result.Payload, 1);
	}
	
	private uint GenerateNonce() {
		using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
			byte[] bytes = new byte[4];
			rng.GetBytes(bytes);
			// Clearing the top bit keeps the nonce in 0..0x7FFFFFFF.
			return ReadUInt32(bytes, 0) & 0x7FFFFFFFU;
		}
	}
	private void SignPacket(Packet2 packet /* in-out */, uint seq, RSA key) {
		// The payload must hold at least one byte before the signature slot, which fills its last
		// BufferSize bytes.
		if (packet.Payload.Length < BufferSize + 1)
			throw new ArgumentException(ResourceText.GetString(30251), ResourceText.GetString(30229));
		// Only the bytes ahead of the signature slot are hashed. If the payload is 10 + BufferSize
		// bytes, body is 10 bytes and pkt is 15 bytes: seq, type, body.
		byte[] body = new byte[packet.Payload.Length - BufferSize];
		Array.Copy(packet.Payload, 0, body, 0, body.Length);
		byte[] pkt = new byte[5 + body.Length];
		WriteUInt32(pkt, 0, seq); // seq
		WriteByte(pkt, 4, packet.Type);
		Array.Copy(body, 0, pkt, 5, body.Length);
		using(SHA256 sha256 = new SHA256Managed()) {
			byte[] hash = sha256.ComputeHash(pkt);
			
			RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter();
			formatter.SetKey(key);
			formatter.SetHashAlgorithm(ResourceText.GetString(30217));

			byte[] sig = formatter.CreateSignature(hash);
			// The signature overwrites the trailing slot in place, so the caller's packet is
			// modified.
			sig.CopyTo(packet.Payload, packet.Payload.Length - BufferSize);
		}
	}
	private bool VerifyPacketSignature(
		Packet2 packet /* full packet */,
		uint seq /* client seq */,
		RSA key)
	{
		if (packet.Payload.Length < BufferSize + 1)
			return false;
		byte[] str = new byte[packet.Payload.Length - BufferSize];
		Array.Copy(packet.Payload, 0, str, 0, str.Length);
		byte[] sig = new byte[BufferSize];
		Array.Copy(packet.Payload, packet.Payload.Length - sig.Length, sig, 0, sig.Length);
		// This layout must match SignPacket byte for byte, or every signature check fails.
		byte[] pkt = new byte[5 + str.Length];
		WriteUInt32(pkt, 0, seq);
		WriteByte(pkt, 4, packet.Type);
		Array.Copy(str, 0, pkt, 5, str.Length);
		byte[] hash;
		using(SHA256 sha256 = new SHA256Managed()) {
			hash = sha256.ComputeHash(pkt);
		}
		RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter();
		deformatter.SetKey(key);
		deformatter.SetHashAlgorithm(ResourceText.GetString(30222));
		return deformatter.VerifySignature(hash, sig);
	}

	private void EnqueuePacket(Packet2 packet) {
		handshake.Send(packet);
	}
	private Packet2 GetPacketOrThrow(Packet2 packet, int timeout) {
		Packet2 rv = WaitForPacket(packet, timeout);
		if (rv == null)
			throw new TransportException(ResourceText.GetString(30215));
		return rv;
	}
	private Packet2 WaitForPacket(Packet2 packet, int timeout) {
		try {
			incomingBuffer = packet;
			// Resetting before sending keeps a signal left over from an earlier exchange from
			// being taken as this reply.
			stopSignal.Reset();
			handshake.Send(packet);
			bool gotData = stopSignal.WaitOne(timeout);
			// A timeout yields null, which GetPacketOrThrow turns into a TransportException.
			return gotData ? outgoingBuffer : null;
		} finally {
			// Both buffers are cleared on every exit path, including timeouts and exceptions.
			incomingBuffer = null;
			outgoingBuffer = null;
		}
	}
	private Packet2 RequestSignedPacket(Packet2 packet, int timeout, RSA key) {
		// A sequence value is fetched through RequestUInt first, and the packet is then signed
		// with it.
		uint seq = RequestUInt(
			0,
			243,
			DefaultTimeout,
			deviceHandle
		);
		SignPacket(packet, seq, key);
		return GetPacketOrThrow(packet, timeout);
	}
	private Packet2 ValidatePacket(Packet2 packet, int timeout, uint seq, RSA key) {
		// The reply wait is lengthened by ExtendedLengthOffset beyond the caller's timeout.
		Packet2 rv = GetPacketOrThrow(packet, timeout +ExtendedLengthOffset);
		if (!VerifyPacketSignature(rv, seq, key))
			throw new TransportException(ResourceText.GetString(30680));
		return rv;
	}
	private byte[] GetPayloadBytes(Packet2 packet, int timeout) {
		Packet2 data = GetPacketOrThrow(packet, timeout);
		// The first payload byte is dropped and the rest is returned.
		byte[] rv = new byte[data.Payload.Length-1];
		Array.Copy(data.Payload, 1, rv, 0, rv.Length);
		return rv;
	}
	private byte GetByteValue(Packet2 packet, int timeout) {
		Packet2 data = GetPacketOrThrow(packet, timeout);
		// A valid reply is one leading byte plus one value byte; any other length throws.
		switch (data.Payload.Length) {
		case 2:
			return (byte)data.Payload[1];
		default:
			throw new TransportException(ResourceText.GetString(30667));
		}
	}

	private sbyte GetSByteValue(Packet2 packet, int timeout) {
		Packet2 data = GetPacketOrThrow(packet, timeout);
		switch (data.Payload.Length) {
		case 2:
			return (sbyte)(data.Payload[1]);
		default:
			throw new TransportException(ResourceText.GetString(30644));
		}
	}
	private bool GetBooleanValue(Packet2 packet, int timeout) {
		Packet2 data = GetPacketOrThrow(packet, timeout);
		switch (data.Payload.Length) {
		case 2:
			return data.Payload[1] != 0;
		default:
			throw new TransportException(ResourceText.GetString(30609));
		}
	}
	private uint GetUInt32Value(Packet2 packet, int timeout) {
		Packet2 data = GetPacketOrThrow(packet, timeout);
		switch (data.Payload.Length) {
		case 5: // 1 + 4
			break;
		default:
			throw new TransportException(ResourceText.GetString(30586));
		}
		return ReadUInt32(data.Payload, 1);
	}
	private void WriteByte(byte[] buffer, int offset, byte value) {
		buffer[offset] = value;
	}
	private void WriteUInt16(byte[] buffer, int offset, ushort value) {
		buffer[offset ] = (byte )(value >> 0);
		buffer[offset +1] = (byte )(value >> 8);
	}
	/// <summary>
	/// Little-endian: 0x12345678 is written as 78 56 34 12.
	/// </summary>
	private void WriteUInt32(byte[] buffer, int offset, uint value) {
		buffer[offset ] = (byte )(value >> 0);
		buffer[offset +1] = (byte )(value >> 8);
		buffer[offset +2] = (byte )(value >>16);
		buffer[offset +3] = (byte )(value >>24);
	}
	private byte ReadByte(byte[] buffer, int offset) {
		return buffer[offset];
	}
	private ushort ReadUInt16(byte[] buffer, int offset) {
		return (ushort)(buffer[offset ] << 0
			|buffer[offset +1] << 8);
	}
	private uint ReadUInt32(byte[] buffer, int offset) {
		// The shifts are done on int, but the uint cast keeps the bit pattern, so byte 0xFF at
		// offset+3 still yields 0xFF000000.
		return (uint)(buffer[offset ] << 0
			|   buffer[offset +1] << 8
			|   buffer[offset +2] <<16
			|   buffer[offset +3] <<24);
	}
	private string ToHexString(byte[] bytes, int count = 0) {
		// A count of 0 means the whole array. The separator is appended only between bytes, never
		// before the first.
		if (count == 0)
			count = bytes.Length;
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < count; ++i) {
			if (sb.Length != 0)
				sb.Append(ResourceText.GetString(30567));
			sb.Append(string.Format(ResourceText.GetString(30553), (byte )bytes[i]));
		}
		return sb.ToString();
	}
}
