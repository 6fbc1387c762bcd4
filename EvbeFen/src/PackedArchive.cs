/*
 * Keeps named byte or UTF-8 text entries in one stream: a 16-byte file header, then a chain of
 * entries. Each entry is a 32-byte header followed by a payload that may be LZMA-compressed and is
 * then passed through XteaCipher with a 16-byte slice of keyTable. Opening an existing archive
 * checks the file header and then reads every entry header into the names list. Lookups, Store and
 * Remove check that list before touching the stream. Reads and removals walk the chain from offset
 * 16, using each PackedSize to skip ahead, while Store always appends at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DrareTo.Droid;

internal partial class PackedArchive : IDisposable
{
	private const int BlockSize = 16;
	private const int EntryHeaderSize = 32;
	private const string EntryTag = "TAG>";
	private const int MaxNameLength = 8;

	private readonly HeaderStream2 stream;
	private bool disposed;

	// Key table placeholder; 16 bytes are taken from an entry's key index onwards.
	private readonly byte[] keyTable = new byte[276];

	private List<string> names = new List<string>();

	public IReadOnlyList<string> EntryNames
	{
		get
		{
			return names;
		}
	}

	/// <summary>
	/// The file header is written or checked before anything else because every entry scan starts
	/// at offset BlockSize, just past it. A new archive starts with an empty names list, while an
	/// existing one is checked and then scanned.
	/// </summary>
	private PackedArchive(Stream source, bool create, int size, bool leaveOpen)
	{
		if (source == null)
		{
			throw new ArgumentNullException(ResourceText.GetString(15078));
		}

		stream = create ? HeaderStream2.CreateWithKeyLeaveOpen(source, size, leaveOpen) : HeaderStream2.CreateForWritingLeaveOpen(source, leaveOpen);

		if (create)
		{
			WriteFileHeader();
			return;
		}

		ReadFileHeader();
		LoadEntryNames();
	}

	public static PackedArchive OpenSized(Stream source, int size)
	{
		return OpenSizedChecked(source, size, false);
	}

	public static PackedArchive OpenSizedChecked(Stream source, int size, bool leaveOpen)
	{
		return new PackedArchive(source, true, size, leaveOpen);
	}

	public static PackedArchive Open(Stream source)
	{
		return OpenChecked(source, false);
	}

	public static PackedArchive OpenChecked(Stream source, bool leaveOpen)
	{
		return new PackedArchive(source, false, 0, leaveOpen);
	}

	public static PackedArchive OpenFileSized(string path, int size)
	{
		// FileMode.Create truncates any existing file at path, and the file is opened write-only.
		return OpenSized(new FileStream(path, FileMode.Create, FileAccess.Write), size);
	}

	public static PackedArchive OpenFile(string path, bool readOnly = false)
	{
		return Open(new FileStream(path, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite));
	}

	public byte[] GetBytes(string name)
	{
		uint size;
		return GetBytesWithSize(name, out size);
	}

	/// <summary>
	/// Throws KeyNotFoundException where TryGetBytesWithSize would return false. The size returned
	/// is the value given to Store, not the data length.
	/// </summary>
	public byte[] GetBytesWithSize(string name, out uint size)
	{
		byte[] data;

		if (!TryGetBytesWithSize(name, out data, out size))
		{
			throw new KeyNotFoundException();
		}

		return data;
	}

	public bool TryGetBytes(string name, out byte[] data)
	{
		uint size;
		return TryGetBytesWithSize(name, out data, out size);
	}

	public bool TryGetBytesWithSize(string name, out byte[] data, out uint size)
	{
		if (name == null)
		{
			throw new ArgumentNullException(ResourceText.GetString(15071));
		}

		if (name == "")
		{
			throw new ArgumentException(ResourceText.GetString(15071));
		}

		// A longer name could never be stored, since the header's name slot holds only 8 bytes.
		if (name.Length > MaxNameLength)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(15071));
		}

		data = null;
		size = 0;

		// The names list lets a missing name return false without reading the stream.
		if (!names.Contains(name))
		{
			return false;
		}

		long position = stream.Seek(BlockSize, SeekOrigin.Begin);

		while (position < stream.Length)
		{
			// ReadEntryHeader leaves the stream at the start of the payload, so the read below
			// gets the payload and the seek at the loop's end skips past it.
			EntryHeader header = ReadEntryHeader();

			if (header.Name == name)
			{
				size = header.Size;

				// Empty entries are stored as a header alone, so they come back as an empty array
				// without a checksum check.
				if (header.PackedSize == 0)
				{
					data = new byte[0];
					return true;
				}

				var packed = new byte[header.PackedSize];

				if (stream.Read(packed, 0, packed.Length) != packed.Length)
				{
					throw new IOException(ResourceText.GetString(15058));
				}

				var key = new byte[BlockSize];
				// KeyIndex is a byte, so even at 255 the slice ends at 271, inside keyTable's 276
				// bytes.
				Array.Copy(keyTable, header.KeyIndex, key, 0, key.Length);

				byte[] decrypted = XteaCipher.Decrypt(packed, key);
				byte[] plain;

				// Store sets the bit named Encrypted only when compression succeeded, so here it
				// selects decompression. The cipher step above runs for every non-empty payload.
				if ((header.Flags & EntryFlags.Encrypted) != 0)
				{
					Decompress(decrypted, out plain);
				}
				else
				{
					plain = decrypted;
				}

				// Store took the checksum over the original data before compressing it, so it is
				// compared with the fully restored bytes.
				if (ByteHasher.Hash(plain, 0u) != header.Checksum)
				{
					throw new Exception(ResourceText.GetString(15024));
				}

				// Only the packed buffer is overwritten; the decrypted array may itself be
				// returned as plain.
				WipeBuffer(packed);

				data = plain;
				return true;
			}

			position = stream.Seek(header.PackedSize, SeekOrigin.Current);
		}

		return false;
	}

	public string GetString(string name)
	{
		uint size;
		return GetStringWithSize(name, out size);
	}

	public string GetStringWithSize(string name, out uint size)
	{
		return Encoding.UTF8.GetString(GetBytesWithSize(name, out size));
	}

	public bool TryGetString(string name, out string text)
	{
		uint size;
		return TryGetStringWithSize(name, out text, out size);
	}

	public bool TryGetStringWithSize(string name, out string text, out uint size)
	{
		byte[] data;

		if (TryGetBytesWithSize(name, out data, out size))
		{
			text = Encoding.UTF8.GetString(data);
			return true;
		}

		text = null;
		return false;
	}

	public void Remove(string name)
	{
		if (!names.Contains(name))
		{
			throw new KeyNotFoundException();
		}

		long position = stream.Seek(BlockSize, SeekOrigin.Begin);

		while (position < stream.Length)
		{
			// The position was taken before this header was read, so it still marks the header's
			// start for CutRange.
			EntryHeader header = ReadEntryHeader();

			if (header.Name == name)
			{
				// The header and the payload are removed together, and later entries shift down to
				// close the gap.
				CutRange(position, EntryHeaderSize + header.PackedSize);
				names.Remove(name);
				return;
			}

			position = stream.Seek(header.PackedSize, SeekOrigin.Current);
		}

		throw new KeyNotFoundException();
	}

	public void Store(string name, byte[] data, uint size = 0u)
	{
		if (name == null)
		{
			throw new ArgumentNullException(ResourceText.GetString(15012));
		}

		if (name == "")
		{
			throw new ArgumentException(ResourceText.GetString(15012));
		}

		if (name.Length > MaxNameLength)
		{
			throw new ArgumentOutOfRangeException(ResourceText.GetString(15012));
		}

		if (data == null)
		{
			throw new ArgumentNullException(ResourceText.GetString(15003));
		}

		// Duplicates are refused because lookups stop at the first entry whose name matches.
		if (names.Contains(name))
		{
			throw new ArgumentException(ResourceText.GetString(15006) + name + ResourceText.GetString(14984), ResourceText.GetString(15012));
		}

		// New entries are always appended, so existing entries never move when one is added.
		stream.Seek(0L, SeekOrigin.End);

		var header = default(EntryHeader);
		header.Name = name;
		header.Size = size;

		byte[] packed = null;

		// For empty data only the header is written, and Checksum, PackedSize, KeyIndex and Flags
		// stay zero.
		if (data.Length != 0)
		{
			var random = new Random();
			byte[] compressed;

			header.Checksum = ByteHasher.Hash(data, 0u);

			if (TryCompress(data, out compressed))
			{
				header.Flags |= EntryFlags.Encrypted;
			}

			var key = new byte[BlockSize];
			// Next(255) gives 0 to 254, the stored index of the 16-byte key slice.
			header.KeyIndex = (byte)random.Next(255);
			Array.Copy(keyTable, header.KeyIndex, key, 0, key.Length);

			// When TryCompress returns false, compressed is null and the raw data is enciphered
			// instead.
			packed = XteaCipher.Encrypt(compressed ?? data, key);
			header.PackedSize = packed.Length;

			if (compressed != null)
			{
				WipeBuffer(compressed);
			}
		}

		// The header goes first and the payload second, the same order in which readers consume
		// them.
		WriteEntryHeader(header);

		if (packed != null)
		{
			stream.Write(packed, 0, packed.Length);
			WipeBuffer(packed);
		}

		names.Add(name);
	}

	public void StoreText(string name, string text, uint size = 0u)
	{
		Store(name, Encoding.UTF8.GetBytes(text), size);
	}

	public void Flush()
	{
		stream.RewriteEncryptedContent();
	}

	private void LoadEntryNames()
	{
		long position = stream.Seek(BlockSize, SeekOrigin.Begin);

		while (position < stream.Length)
		{
			EntryHeader header = ReadEntryHeader();
			names.Add(header.Name);
			position = stream.Seek(header.PackedSize, SeekOrigin.Current);
		}
	}

	private void WriteEntryHeader(EntryHeader header)
	{
		// Layout, all little-endian: bytes 0-3 tag, 4-11 name, 12-15 Size, 16-19 PackedSize, 20-23
		// Checksum, 24 KeyIndex, 25 Flags, and 26-31 left zero.
		var buffer = new byte[EntryHeaderSize];

		Encoding.ASCII.GetBytes(ResourceText.GetString(14971)).CopyTo(buffer, 0);
		// ASCII gives one byte per character, so a name of at most 8 characters fits bytes 4-11.
		// Shorter names leave zero padding, which ReadEntryHeader trims off.
		Encoding.ASCII.GetBytes(header.Name).CopyTo(buffer, 4);
		EndianConverter.WriteUInt32Alt(header.Size, EvbeFen.Endian.Little, buffer, 12);
		EndianConverter.WriteInt32Alt(header.PackedSize, EvbeFen.Endian.Little, buffer, BlockSize);
		EndianConverter.WriteUInt32Alt(header.Checksum, EvbeFen.Endian.Little, buffer, 20);
		buffer[24] = header.KeyIndex;
		buffer[25] = (byte)header.Flags;

		stream.Write(buffer, 0, buffer.Length);
	}

	private EntryHeader ReadEntryHeader()
	{
		var buffer = new byte[EntryHeaderSize];

		if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
		{
			throw new IOException(ResourceText.GetString(14974));
		}

		if (Encoding.ASCII.GetString(buffer, 0, 4) != ResourceText.GetString(14940))
		{
			throw new Exception(ResourceText.GetString(14931));
		}

		var header = default(EntryHeader);

		// Trimming the zero padding gives back the name exactly as it was stored.
		header.Name = Encoding.ASCII.GetString(buffer, 4, 8).TrimEnd('\0');
		header.Size = EndianConverter.ReadUInt32Alt(buffer, EvbeFen.Endian.Little, 12);
		header.PackedSize = EndianConverter.ReadInt32(buffer, EvbeFen.Endian.Little, BlockSize);
		header.Checksum = EndianConverter.ReadUInt32Alt(buffer, EvbeFen.Endian.Little, 20);
		header.KeyIndex = buffer[24];
		header.Flags = (EntryFlags)buffer[25];

		// A PackedSize below zero or past the stream's end makes reads and skips fail here, before
		// any payload is touched.
		long remaining = stream.Length - stream.Seek(0L, SeekOrigin.Current);

		if (header.PackedSize < 0 || header.PackedSize > remaining)
		{
			throw new IOException(ResourceText.GetString(14974));
		}

		return header;
	}

	private void WriteFileHeader()
	{
		string text = ResourceText.GetString(14889);
		byte[] buffer = Encoding.ASCII.GetBytes(text);

		stream.Write(buffer, 0, buffer.Length);
	}

	private void ReadFileHeader()
	{
		var buffer = new byte[BlockSize];

		stream.Read(buffer, 0, buffer.Length);

		string text = Encoding.ASCII.GetString(buffer, 0, buffer.Length);

		if (!text.StartsWith(ResourceText.GetString(14872), StringComparison.Ordinal) || !text.EndsWith(ResourceText.GetString(14869), StringComparison.Ordinal))
		{
			throw new IOException(ResourceText.GetString(14871));
		}

		int version;

		// Characters 10 to 14 of the 16-character header are read as a hex version, and only
		// version 0 is accepted.
		if (!int.TryParse(text.Substring(10, 5), NumberStyles.HexNumber, null, out version))
		{
			throw new IOException(ResourceText.GetString(14871));
		}

		if (version != 0)
		{
			throw new Exception(ResourceText.GetString(15355));
		}
	}

	// The inverse of Decompress: the big-endian plain size, then raw LZMA with the same properties.
	// Gives false and null when the result would not be smaller than the data.
	private static bool TryCompress(byte[] input, out byte[] output)
	{
		using (var target = new MemoryStream())
		{
			target.Write(new byte[] { (byte)(input.Length >> 24), (byte)(input.Length >> 16), (byte)(input.Length >> 8), (byte)input.Length }, 0, 4);
			using (var encoder = new SharpCompress.Compressors.LZMA.LzmaStream(new SharpCompress.Compressors.LZMA.LzmaEncoderProperties(false, 1 << 16), false, target))
			{
				encoder.Write(input, 0, input.Length);
			}
			output = target.ToArray();
		}
		if (output.Length >= input.Length)
		{
			output = null;
		}
		return output != null;
	}

	private void Decompress(byte[] input, out byte[] output)
	{
		using (var source = new MemoryStream(input))
		{
			using (var target = new MemoryStream())
			{
				// Five-byte LZMA properties whose last four bytes give a little-endian dictionary
				// size of 65536, the same 1 << 16 that TryCompress uses.
				var properties = new byte[] { 93, 0, 0, 1, 0 };

				var sizeBytes = new byte[4];
				source.Read(sizeBytes, 0, sizeBytes.Length);

				uint outSize = EndianConverter.ReadUInt32Alt(sizeBytes, EvbeFen.Endian.Big, 0);
				// The compressed data is everything after the 4-byte size prefix, and the prefix
				// itself gives outSize as written by TryCompress.
				uint inSize = (uint)(input.Length - sizeBytes.Length);

				var decoder = new SevenZip.Compression.LZMA.Decoder();
				decoder.SetDecoderProperties(properties);
				decoder.Code(source, target, inSize, outSize, null);

				output = target.ToArray();
			}
		}
	}

	/// <summary>
	/// Moves every byte after the range down by count in 32-byte chunks, then shortens the stream.
	/// For example, an entry at 16 with PackedSize 48 gives count 80: bytes from 96 onwards go to
	/// 16, and the length drops by 80. The write position trails the read position by count, so no
	/// byte is overwritten before it is read.
	/// </summary>
	private void CutRange(long start, int count)
	{
		long writePosition = start;
		var buffer = new byte[EntryHeaderSize];
		long readPosition = start + count;

		while (readPosition < stream.Length)
		{
			stream.Seek(readPosition, SeekOrigin.Begin);
			int read = stream.Read(buffer, 0, buffer.Length);

			stream.Seek(writePosition, SeekOrigin.Begin);
			stream.Write(buffer, 0, read);

			readPosition += read;
			writePosition += read;
		}

		stream.SetLength(stream.Length - count);
	}

	/// <summary>
	/// Fills the buffer with 255 so the cleared payload bytes no longer stay in the array.
	/// </summary>
	private static void WipeBuffer(byte[] buffer)
	{
		for (int i = 0; i < buffer.Length; i++)
		{
			buffer[i] = 255;
		}
	}

	/// <summary>
	/// The disposed flag turns repeated calls into no-ops, so the stream is disposed only once.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}

		if (disposing)
		{
			stream.Dispose();
		}

		disposed = true;
	}

	public void Dispose()
	{
		Dispose(true);
	}

	/// <summary>
	/// Only bit 128 is used. Store sets it when the payload was compressed, and reads decompress
	/// when it is present.
	/// </summary>
	[Flags]
	private enum EntryFlags : byte
	{
		None = 0,
		Encrypted = 128,
	}

	/// <summary>
	/// Size is the caller-supplied value and PackedSize is the length of the cipher output.
	/// Checksum is taken over the uncompressed data.
	/// </summary>
	private struct EntryHeader
	{
		public string Name;
		public EntryFlags Flags;
		public byte KeyIndex;
		public uint Size;
		public int PackedSize;
		public uint Checksum;
	}
}
