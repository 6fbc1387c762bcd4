/*
 * Stores named binary entries in one stream wrapped by XorHeaderStream. The layout is a 16-byte
 * file header, then back-to-back records, each a 32-byte entry header followed by its payload.
 * Writing appends a record whose data is checksummed as plain bytes, LZMA-compressed when that
 * makes it smaller, and then XTEA-encrypted with a 16-byte key sliced from _keyTable at a random
 * index saved in the header. Reading and removal scan the records in order from offset 16,
 * skipping each payload by its stored size, while _entryNames caches the names so unknown and
 * duplicate names are caught without a scan. The factories either write a header plus a
 * tag/version text entry, or open a stream and check that entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EvbeFen;

internal partial class PackageArchive : System.IDisposable {
    /// <summary>
    /// Used as the file header length, the start offset of every record scan, the XTEA key length
    /// and the header offset of DataSize.
    /// </summary>
    private const int BlockSize = 16;
    /// <summary>
    /// Size of every record header, and also the chunk size DeleteRange uses when shifting bytes.
    /// </summary>
    private const int EntryHeaderSize = 32;
    private const string EntryMagic = "TAG>";
    /// <summary>
    /// Matches the 8-byte name field at header offsets 4 to 11.
    /// </summary>
    private const int MaxNameLength = 8;
    private readonly XorHeaderStream _stream;
    private bool _disposed;
    /// <summary>
    /// Returns the live cached list, so it reflects later writes and removals. Names come in stream
    /// order as loaded, then in append order.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> EntryNames {
        get {
            return _entryNames;
        }
    }
    // Key table placeholder: the real key material has to be supplied here.
    private readonly byte[] _keyTable = new byte[276];
    /// <summary>
    /// LoadEntryNames fills it once when an archive is opened, and WriteEntry and RemoveEntry keep
    /// it in step with the stream. Lookups check it before touching the stream.
    /// </summary>
    private System.Collections.Generic.List<string> _entryNames = new System.Collections.Generic.List<string>();

    /// <summary>
    /// Wraps the caller's stream in XorHeaderStream, passing leaveOpen through. The create path
    /// writes a fresh file header; the open path validates the existing header and indexes every
    /// record name. The seed is used only on the create path.
    /// </summary>
    private PackageArchive(System.IO.Stream stream, bool create, int seed, bool leaveOpen) {
        if (stream == null) {
            throw new System.ArgumentNullException(StringTable.GetString(29753));
        }
        _stream = create ? XorHeaderStream.Encrypt(stream, seed, leaveOpen) : XorHeaderStream.Decrypt(stream, leaveOpen);
        if (create) {
            WriteFileHeader();
            return;
        }
        // The file header is checked first, so a stream with the wrong header fails here before
        // LoadEntryNames walks any records.
        ReadFileHeader();
        LoadEntryNames();
    }

    /// <summary>
    /// Behaves like CreateFromStream with leaveOpen false.
    /// </summary>
    public static PackageArchive OpenStream(System.IO.Stream stream, int seed, string tag, int version) {
        EnsureStream(stream);
        ValidateCreateArguments(seed, tag, version);
        return CreateFromStream(stream, seed, tag, version, false);
    }

    public static PackageArchive CreateFromStream(System.IO.Stream stream, int seed, string tag, int version, bool leaveOpen) {
        EnsureStream(stream);
        ValidateCreateArguments(seed, tag, version);
        PackageArchive archive = new PackageArchive(stream, true, seed, leaveOpen);
        // Stores the tag as the text of an entry and the version in that entry's parameter field;
        // LoadVerified reads such an entry back to check both.
        archive.WriteText(StringTable.GetString(29744), tag, (uint)version);
        return archive;
    }

    public static PackageArchive OpenVerified(System.IO.Stream stream, string tag, int minVersion) {
        EnsureStream(stream);
        ValidateOpenArguments(tag, minVersion);
        return LoadVerified(stream, tag, minVersion, false);
    }

    /// <summary>
    /// An empty tag skips every check, so any archive whose header and records parse will open.
    /// Otherwise the tag entry must exist, match exactly, and carry a version of at least
    /// minVersion.
    /// </summary>
    public static PackageArchive LoadVerified(System.IO.Stream stream, string tag, int minVersion, bool leaveOpen) {
        EnsureStream(stream);
        ValidateOpenArguments(tag, minVersion);
        PackageArchive archive = new PackageArchive(stream, false, 0, leaveOpen);
        if (tag != "") {
            string storedTag;
            uint storedVersion;
            if (!archive.TryReadText(StringTable.GetString(29909), out storedTag, out storedVersion)) {
                throw new System.IO.IOException(StringTable.GetString(29921));
            }
            if (storedTag != tag) {
                throw new System.IO.IOException(StringTable.GetString(31721));
            }
            // Example: a stored version of 3 with minVersion 5 throws, while 5 or higher passes.
            if ((int)storedVersion < minVersion) {
                throw new System.IO.IOException(StringTable.GetString(31323));
            }
        }
        return archive;
    }

    public static PackageArchive CreateFile(string path, int seed, string tag, int version) {
        ValidatePath(path);
        ValidateCreateArguments(seed, tag, version);
        // FileMode.Create truncates an existing file. Because OpenStream passes leaveOpen false,
        // this FileStream is handed to the archive.
        System.IO.Stream stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
        return OpenStream(stream, seed, tag, version);
    }

    public static PackageArchive OpenFileVerified(string path, string tag, int minVersion, bool readOnly = false) {
        ValidatePath(path);
        ValidateOpenArguments(tag, minVersion);
        // readOnly selects Read access. Otherwise ReadWrite access lets WriteEntry, RemoveEntry
        // and DeleteRange change the file in place.
        System.IO.Stream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, readOnly ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite);
        return OpenVerified(stream, tag, minVersion);
    }

    private static void EnsureStream(System.IO.Stream stream) {
        if (stream == null) {
            throw new System.ArgumentNullException(StringTable.GetString(31363));
        }
    }

    /// <summary>
    /// Rejects null and empty paths; other path problems surface from FileStream.
    /// </summary>
    private static void ValidatePath(string path) {
        if (path == null) {
            throw new System.ArgumentNullException(StringTable.GetString(30977));
        }
        if (path == "") {
            throw new System.ArgumentException(StringTable.GetString(30977), StringTable.GetString(31032));
        }
    }

    private static void ValidateCreateArguments(int seed, string tag, int version) {
    }

    private static void ValidateOpenArguments(string tag, int minVersion) {
    }

    /// <summary>
    /// The legacy factories skip argument checks and the tag entry. Create paths write only the
    /// file header, and open paths accept any archive whose header and records parse.
    /// </summary>
    [System.ObsoleteAttribute]
    public static PackageArchive OpenLegacyStream(System.IO.Stream stream, int seed) {
        return CreateLegacyStream(stream, seed, false);
    }

    [System.ObsoleteAttribute]
    public static PackageArchive CreateLegacyStream(System.IO.Stream stream, int seed, bool leaveOpen) {
        return new PackageArchive(stream, true, seed, leaveOpen);
    }

    [System.ObsoleteAttribute]
    public static PackageArchive OpenLegacyStreamDefault(System.IO.Stream stream) {
        return ReadLegacyStream(stream, false);
    }

    [System.ObsoleteAttribute]
    public static PackageArchive ReadLegacyStream(System.IO.Stream stream, bool leaveOpen) {
        return new PackageArchive(stream, false, 0, leaveOpen);
    }

    [System.ObsoleteAttribute]
    public static PackageArchive OpenLegacyFile(string path, int seed) {
        // Truncates or creates the file, like CreateFile, but no tag entry is written.
        return OpenLegacyStream(new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write), seed);
    }

    [System.ObsoleteAttribute]
    public static PackageArchive OpenLegacyFileReadOnly(string path, bool readOnly = false) {
        return OpenLegacyStreamDefault(new System.IO.FileStream(path, System.IO.FileMode.Open, readOnly ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite));
    }

    public byte[] GetBytes(string name) {
        uint parameter;
        return GetEntryData(name, out parameter);
    }

    /// <summary>
    /// Turns a miss from TryReadEntry into KeyNotFoundException; name validation errors propagate
    /// as argument exceptions.
    /// </summary>
    public byte[] GetEntryData(string name, out uint parameter) {
        byte[] data;
        if (!TryReadEntry(name, out data, out parameter)) {
            throw new System.Collections.Generic.KeyNotFoundException();
        }
        return data;
    }

    public bool TryGetBytes(string name, out byte[] data) {
        uint parameter;
        return TryReadEntry(name, out data, out parameter);
    }

    /// <summary>
    /// Validates the name the same way WriteEntry does and returns false straight from the cache
    /// for unknown names. Otherwise it scans records until one matches, and returns false if the
    /// scan finds no match.
    /// </summary>
    public bool TryReadEntry(string name, out byte[] data, out uint parameter) {
        if (name == null) {
            throw new System.ArgumentNullException(StringTable.GetString(31043));
        }
        if (name == "") {
            throw new System.ArgumentException(StringTable.GetString(31043));
        }
        if (name.Length > MaxNameLength) {
            throw new System.ArgumentOutOfRangeException(StringTable.GetString(31043));
        }
        data = null;
        parameter = 0u;
        if (!_entryNames.Contains(name)) {
            return false;
        }
        // Records start after the 16-byte file header. Each ReadEntryHeader call leaves the
        // position at that record's payload.
        long position = _stream.Seek(BlockSize, System.IO.SeekOrigin.Begin);
        while (position < _stream.Length) {
            ArchiveEntry entry = ReadEntryHeader();
            if (entry.Name == name) {
                parameter = entry.Parameter;
                // Empty entries are stored with no payload and a zero checksum, so they return at
                // once without decryption or checksum verification.
                if (entry.DataSize == 0) {
                    data = new byte[0];
                    return true;
                }
                byte[] stored = new byte[entry.DataSize];
                int read = _stream.Read(stored, 0, stored.Length);
                if (read != stored.Length) {
                    throw new System.IO.IOException(StringTable.GetString(31130));
                }
                byte[] key = new byte[BlockSize];
                // KeyIndex is a byte, so the highest slice runs from byte 255 to byte 270, inside
                // the 276-byte table.
                System.Array.Copy(_keyTable, (int)entry.KeyIndex, key, 0, key.Length);
                byte[] decrypted = XteaCipher.Decrypt(stored, key);
                byte[] content;
                // WriteEntry sets the flag named Encrypted only when TryCompress succeeded, so
                // here it selects decompression. The payload is XTEA-decrypted first in both
                // cases.
                if ((entry.Flags & EntryFlags.Encrypted) != 0) {
                    Decompress(decrypted, out content);
                } else {
                    content = decrypted;
                }
                // The checksum was taken over the original uncompressed data, so it is checked
                // only after decompression. A mismatch throws a plain Exception instead of
                // returning false.
                uint checksum = HashAccumulator32.ComputeHash(content, 0u);
                if (checksum != entry.Checksum) {
                    throw new System.Exception(StringTable.GetString(31220));
                }
                WipeBuffer(stored);
                data = content;
                return true;
            }
            // Skips this payload so the stream sits on the next record header; Seek returns the
            // new absolute position for the loop test.
            position = _stream.Seek((long)entry.DataSize, System.IO.SeekOrigin.Current);
        }
        return false;
    }

    public string GetText(string name) {
        uint parameter;
        return GetTextWithChecksum(name, out parameter);
    }

    public string GetTextWithChecksum(string name, out uint parameter) {
        // Decodes the entry bytes as UTF-8; the out value is the entry's stored parameter field.
        return System.Text.Encoding.UTF8.GetString(GetEntryData(name, out parameter));
    }

    public bool TryGetText(string name, out string text) {
        uint parameter;
        return TryReadText(name, out text, out parameter);
    }

    /// <summary>
    /// On a miss, text is null and the parameter stays 0 as set by TryReadEntry.
    /// </summary>
    public bool TryReadText(string name, out string text, out uint parameter) {
        byte[] data;
        if (TryReadEntry(name, out data, out parameter)) {
            text = System.Text.Encoding.UTF8.GetString(data);
            return true;
        }
        text = null;
        return false;
    }

    /// <summary>
    /// The name is not validated here. Any name absent from the cache, including null, throws
    /// KeyNotFoundException before the stream is touched.
    /// </summary>
    public void RemoveEntry(string name) {
        if (!_entryNames.Contains(name)) {
            throw new System.Collections.Generic.KeyNotFoundException();
        }
        long position = _stream.Seek(BlockSize, System.IO.SeekOrigin.Begin);
        while (position < _stream.Length) {
            ArchiveEntry entry = ReadEntryHeader();
            if (entry.Name == name) {
                // position still points at the header start because it was captured before
                // ReadEntryHeader, so the range covers header and payload. For example, a 100-byte
                // payload removes 132 bytes.
                int length = EntryHeaderSize + entry.DataSize;
                DeleteRange(position, length);
                _entryNames.Remove(name);
                return;
            }
            position = _stream.Seek((long)entry.DataSize, System.IO.SeekOrigin.Current);
        }
        // Reached only when the cache lists a name that the scan of the stream does not find.
        throw new System.Collections.Generic.KeyNotFoundException();
    }

    /// <summary>
    /// Appends one record at the end of the stream. Names must be 1 to 8 characters and unique in
    /// the archive, and data may be empty.
    /// </summary>
    public void WriteEntry(string name, byte[] data, uint parameter = 0u) {
        if (name == null) {
            throw new System.ArgumentNullException(StringTable.GetString(32533));
        }
        if (name == "") {
            throw new System.ArgumentException(StringTable.GetString(32533));
        }
        if (name.Length > MaxNameLength) {
            throw new System.ArgumentOutOfRangeException(StringTable.GetString(32533));
        }
        if (data == null) {
            throw new System.ArgumentNullException(StringTable.GetString(32649));
        }
        if (_entryNames.Contains(name)) {
            throw new System.ArgumentException(StringTable.GetString(32733) + name + StringTable.GetString(32269), StringTable.GetString(32533));
        }
        // New records always go after the last payload, so scans meet them in write order.
        _stream.Seek(0L, System.IO.SeekOrigin.End);
        ArchiveEntry entry = default(ArchiveEntry);
        entry.Name = name;
        entry.Parameter = parameter;
        byte[] payload = null;
        // Empty data leaves Checksum, KeyIndex, Flags and DataSize at zero, and only the header is
        // written.
        if (data.Length != 0) {
            System.Random random = new System.Random();
            // The checksum covers the caller's bytes before compression or encryption, matching
            // the point where TryReadEntry verifies it.
            entry.Checksum = HashAccumulator32.ComputeHash(data, 0u);
            byte[] compressed;
            if (TryCompress(data, out compressed)) {
                entry.Flags |= EntryFlags.Encrypted;
            }
            byte[] key = new byte[BlockSize];
            // Next(255) yields 0 to 254, so the 16-byte key slice ends by byte 269 of the 276-byte
            // table. The index is saved in the header so reading can rebuild the same key.
            entry.KeyIndex = (byte)random.Next(255);
            System.Array.Copy(_keyTable, (int)entry.KeyIndex, key, 0, key.Length);
            byte[] source = compressed ?? data;
            payload = XteaCipher.Encrypt(source, key);
            // DataSize is the encrypted length, which is what readers read back and what scans
            // skip over.
            entry.DataSize = payload.Length;
            if (compressed != null) {
                // The intermediate compressed copy is overwritten once it has been encrypted; the
                // caller's data array is left untouched.
                WipeBuffer(compressed);
            }
        }
        // The header is written before the payload, matching the read order: ReadEntryHeader, then
        // the payload read.
        WriteEntryHeader(entry);
        if (payload != null) {
            _stream.Write(payload, 0, payload.Length);
            WipeBuffer(payload);
        }
        _entryNames.Add(name);
    }

    public void WriteText(string name, string text, uint parameter = 0u) {
        // A null text makes GetBytes throw ArgumentNullException before anything is written.
        WriteEntry(name, System.Text.Encoding.UTF8.GetBytes(text), parameter);
    }

    /// <summary>
    /// Delegates entirely to XorHeaderStream.Reencrypt; this class itself holds no pending writes.
    /// </summary>
    public void Flush() {
        _stream.Reencrypt();
    }

    /// <summary>
    /// Walks every record header from offset 16 to the end, skipping payloads by DataSize. A
    /// truncated header or bad magic aborts the open with an exception, and names are added exactly
    /// as the file holds them.
    /// </summary>
    private void LoadEntryNames() {
        long position = _stream.Seek(BlockSize, System.IO.SeekOrigin.Begin);
        while (position < _stream.Length) {
            ArchiveEntry entry = ReadEntryHeader();
            _entryNames.Add(entry.Name);
            position = _stream.Seek((long)entry.DataSize, System.IO.SeekOrigin.Current);
        }
    }

    /// <summary>
    /// Layout: magic at bytes 0 to 3, zero-padded ASCII name at 4 to 11, then little-endian
    /// parameter at 12, DataSize at 16 and checksum at 20. The key index sits at byte 24 and the
    /// flags at byte 25, while bytes 26 to 31 stay zero.
    /// </summary>
    private void WriteEntryHeader(ArchiveEntry entry) {
        byte[] header = new byte[EntryHeaderSize];
        byte[] magic = System.Text.Encoding.ASCII.GetBytes(StringTable.GetString(32466));
        magic.CopyTo(header, 0);
        byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(entry.Name);
        nameBytes.CopyTo(header, 4);
        EndianBitConverter.WriteUInt32(entry.Parameter, Endian.Little, header, 12);
        EndianBitConverter.WriteInt32(entry.DataSize, Endian.Little, header, BlockSize);
        EndianBitConverter.WriteUInt32(entry.Checksum, Endian.Little, header, 20);
        header[24] = entry.KeyIndex;
        header[25] = (byte)entry.Flags;
        _stream.Write(header, 0, header.Length);
    }

    /// <summary>
    /// Leaves the stream at the payload start. It rejects a short read, a wrong magic, and a
    /// DataSize that is negative or larger than the bytes remaining; for example, DataSize 50 with
    /// 40 bytes left throws.
    /// </summary>
    private ArchiveEntry ReadEntryHeader() {
        byte[] header = new byte[EntryHeaderSize];
        int read = _stream.Read(header, 0, header.Length);
        if (read != header.Length) {
            throw new System.IO.IOException(StringTable.GetString(32122));
        }
        if (System.Text.Encoding.ASCII.GetString(header, 0, 4) != StringTable.GetString(31908)) {
            throw new System.Exception(StringTable.GetString(31967));
        }
        ArchiveEntry entry = default(ArchiveEntry);
        // Trailing zero padding is trimmed so that a name shorter than 8 characters reads back as
        // it was written.
        entry.Name = System.Text.Encoding.ASCII.GetString(header, 4, 8).TrimEnd('\0');
        entry.Parameter = EndianBitConverter.ToUInt32(header, Endian.Little, 12);
        entry.DataSize = EndianBitConverter.ToInt32(header, Endian.Little, BlockSize);
        if (entry.DataSize < 0 || (long)entry.DataSize > _stream.Length - _stream.Position) {
            throw new System.IO.IOException(StringTable.GetString(32122));
        }
        entry.Checksum = EndianBitConverter.ToUInt32(header, Endian.Little, 20);
        entry.KeyIndex = header[24];
        entry.Flags = (EntryFlags)header[25];
        return entry;
    }

    /// <summary>
    /// Writes the fixed ASCII header text; record scans begin at offset 16 whatever its length.
    /// </summary>
    private void WriteFileHeader() {
        string header = StringTable.GetString(25359);
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(header);
        _stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Reads the first 16 bytes and requires the expected prefix and suffix. It then parses
    /// characters 10 to 14 as a hexadecimal format version that must be 0: an unparsable version
    /// throws IOException, and a nonzero one throws a plain Exception.
    /// </summary>
    private void ReadFileHeader() {
        byte[] buffer = new byte[BlockSize];
        _stream.Read(buffer, 0, buffer.Length);
        string header = System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length);
        if (!header.StartsWith(StringTable.GetString(25376), System.StringComparison.Ordinal) || !header.EndsWith(StringTable.GetString(25534), System.StringComparison.Ordinal)) {
            throw new System.IO.IOException(StringTable.GetString(25517));
        }
        string versionText = header.Substring(10, 5);
        int formatVersion;
        if (!int.TryParse(versionText, System.Globalization.NumberStyles.HexNumber, (System.IFormatProvider)null, out formatVersion)) {
            throw new System.IO.IOException(StringTable.GetString(25517));
        }
        if (formatVersion != 0) {
            throw new System.Exception(StringTable.GetString(25161));
        }
    }

    // The inverse of Decompress: the big-endian plain size, then raw LZMA with the same properties.
    // Gives false and null when the result would not be smaller than the data.
    private static bool TryCompress(byte[] input, out byte[] output) {
        using (System.IO.MemoryStream target = new System.IO.MemoryStream()) {
            target.Write(EndianBitConverter.GetBytes((uint)input.Length, Endian.Big), 0, 4);
            // 1 << 16 is a dictionary of 65536 bytes. The using block closes the encoder before
            // target.ToArray, so all of its output is in target.
            using (var encoder = new SharpCompress.Compressors.LZMA.LzmaStream(new SharpCompress.Compressors.LZMA.LzmaEncoderProperties(false, 1 << 16), false, target)) {
                encoder.Write(input, 0, input.Length);
            }
            output = target.ToArray();
        }
        // The 4-byte size prefix counts in the comparison. For example, 10 bytes that compress to
        // 9 become 13 with the prefix, so they are stored uncompressed.
        if (output.Length >= input.Length) {
            output = null;
        }
        return output != null;
    }

    /// <summary>
    /// Reads the big-endian plain size written by TryCompress and rejects inputs shorter than 4
    /// bytes or sizes above int.MaxValue. It then decodes the remainder with fixed five-byte LZMA
    /// properties.
    /// </summary>
    private void Decompress(byte[] input, out byte[] output) {
        using (System.IO.MemoryStream source = new System.IO.MemoryStream(input)) {
            using (System.IO.MemoryStream target = new System.IO.MemoryStream()) {
                byte[] properties = new byte[]{93, 0, 0, 1, 0};
                byte[] sizeBytes = new byte[4];
                if (input.Length < sizeBytes.Length || source.Read(sizeBytes, 0, sizeBytes.Length) != sizeBytes.Length) {
                    throw new System.IO.IOException(StringTable.GetString(31130));
                }
                uint outSize = EndianBitConverter.ToUInt32(sizeBytes, Endian.Big, 0);
                if (outSize > (uint)int.MaxValue) {
                    throw new System.IO.IOException(StringTable.GetString(31130));
                }
                // Everything after the size prefix is compressed data; for example, a 120-byte
                // input leaves 116 bytes to decode.
                uint inSize = (uint)(input.Length - sizeBytes.Length);
                SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
                decoder.SetDecoderProperties(properties);
                decoder.Code(source, target, (long)inSize, (long)outSize, null);
                output = target.ToArray();
            }
        }
    }

    /// <summary>
    /// Shifts every byte after the range left by count, then shortens the stream. For example,
    /// removing 132 bytes at offset 16 from a 500-byte stream copies bytes 148 to 499 onto 16 to
    /// 367 and sets the length to 368.
    /// </summary>
    private void DeleteRange(long offset, int count) {
        long writePosition = offset;
        long readPosition = offset + count;
        byte[] buffer = new byte[EntryHeaderSize];
        int read;
        // Read and write positions advance by the same amount on each pass, so the gap between
        // them stays count bytes.
        for (; readPosition < _stream.Length; writePosition += read) {
            _stream.Seek(readPosition, System.IO.SeekOrigin.Begin);
            read = _stream.Read(buffer, 0, buffer.Length);
            _stream.Seek(writePosition, System.IO.SeekOrigin.Begin);
            _stream.Write(buffer, 0, read);
            readPosition += read;
        }
        _stream.SetLength(_stream.Length - count);
    }

    /// <summary>
    /// Overwrites every byte with 255 so the buffer no longer holds the bytes it carried.
    /// </summary>
    private static void WipeBuffer(byte[] buffer) {
        for (int i = 0; i < buffer.Length; i++) {
            buffer[i] = 255;
        }
    }

    /// <summary>
    /// Later calls do nothing once _disposed is set. leaveOpen was handed to XorHeaderStream at
    /// construction, and only that wrapper is disposed here.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!_disposed) {
            if (disposing) {
                _stream.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose() {
        Dispose(true);
    }

    /// <summary>
    /// Stored as the byte at header offset 25; WriteEntry sets bit 128 only for a compressed
    /// payload.
    /// </summary>
    [System.FlagsAttribute]
    private enum EntryFlags : byte {
        None = 0,
        Encrypted = 128,
    }

    /// <summary>
    /// In-memory form of one 32-byte record header; DataSize is the length of the encrypted payload
    /// that follows it.
    /// </summary>
    private struct ArchiveEntry {
        public string Name;
        public EntryFlags Flags;
        public byte KeyIndex;
        public uint Parameter;
        public int DataSize;
        public uint Checksum;
    }
}
