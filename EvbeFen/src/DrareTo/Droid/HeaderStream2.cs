using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DrareTo.Droid
{
	/// <summary>
	/// Stream whose content sits behind a 24-byte header: 16 ASCII bytes holding the key number,
	/// then an 8-byte nonce. Positions, lengths and seeks exclude the header, so callers see
	/// position 0 at the first content byte.
	/// </summary>
	class HeaderStream2 : Stream
	{
		private const int HeaderLength = 24;

		private readonly Stream baseStream = null;
		private readonly int keyIndex = 0;
		private byte[] iv = null;
		private readonly bool leaveOpen = false;
		private readonly string[] keys = new string[] { ResourceText.GetString(15335), ResourceText.GetString(15289), ResourceText.GetString(15269), ResourceText.GetString(15237) };

		private HeaderStream2(Stream stream, bool isNew, int keyIndex, bool leaveOpen)
			: base()
		{
			this.baseStream = stream;
			this.leaveOpen = leaveOpen;
			if (!isNew)
			{
				this.ReadHeader(out this.keyIndex, out this.iv);
			}
			else
			{
				this.keyIndex = keyIndex;
				this.iv = GenerateIv();
				this.WriteHeader(this.keyIndex, this.iv);
			}
		}

		/// Releases the unmanaged resources used by the Stream and optionally releases the managed resources.
		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.leaveOpen)
			{
				this.baseStream.Dispose();
			}
			base.Dispose(disposing);
		}

		public static HeaderStream2 CreateWithKey(Stream stream, int keyIndex)
		{
			return CreateWithKeyLeaveOpen(stream, keyIndex, false);
		}

		public static HeaderStream2 CreateWithKeyLeaveOpen(Stream stream, int keyIndex, bool leaveOpen)
		{
			return new HeaderStream2(stream, true, keyIndex, leaveOpen);
		}

		public static HeaderStream2 CreateForWriting(Stream stream)
		{
			return CreateForWritingLeaveOpen(stream, false);
		}

		public static HeaderStream2 CreateForWritingLeaveOpen(Stream stream, bool leaveOpen)
		{
			return new HeaderStream2(stream, false, 0, leaveOpen);
		}

		/// Gets a value indicating whether the current stream supports reading.
		public override bool CanRead => this.baseStream.CanRead;

		/// Gets a value indicating whether the current stream supports seeking.
		public override bool CanSeek => this.baseStream.CanSeek;

		/// Gets a value indicating whether the current stream supports writing.
		public override bool CanWrite => this.baseStream.CanWrite;
		/// Override of the length property of stream data
		public override long Length => this.baseStream.Length - HeaderLength;

		public override long Position
		{
			get => this.baseStream.Position - HeaderLength;
			set => this.baseStream.Position = HeaderLength + value;
		}

		public override void Flush()
		{
			this.baseStream.Flush();
		}

		public override void SetLength(long value)
		{
			this.baseStream.SetLength(value + HeaderLength);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (origin != SeekOrigin.Begin)
			{
				return this.baseStream.Seek(offset, origin) - HeaderLength;
			}
			else
			{
				return this.baseStream.Seek(HeaderLength + offset, SeekOrigin.Begin) - HeaderLength;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			// The keystream offset is the logical position before reading, so a block decrypts the
			// same wherever a read starts.
			int currentPointer = (int)this.Position;
			int readLength = this.baseStream.Read(buffer, offset, count);
			if (readLength == 0)
			{
				return 0;
			}
			byte[] saltedIv = Encoding.ASCII.GetBytes(this.keys[this.keyIndex]);
			// XOR with the same keystream both encrypts and decrypts, which is why Write uses the
			// identical call.
			Salsa20.XorKeystream(buffer, offset, readLength, saltedIv, this.iv, currentPointer);
			return readLength;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return;
			}
			int currentPointer = (int)this.Position;
			// Encrypts a copy so the caller's buffer keeps its plaintext.
			byte[] encryptInp = new byte[count];
			Array.Copy(buffer, offset, encryptInp, 0, count);
			byte[] saltedIv = Encoding.ASCII.GetBytes(this.keys[this.keyIndex]);
			Salsa20.XorKeystream(encryptInp, 0, count, saltedIv, this.iv, currentPointer);
			this.baseStream.Write(encryptInp, 0, count);
			WipeBuffer(encryptInp);
		}

		public void RewriteEncryptedContent()
		{
			var saltedIv = Encoding.ASCII.GetBytes(this.keys[this.keyIndex]);
			byte[] ciphertext = new byte[1024];
			var orgIv = this.iv;
			var newIv = GenerateIv();
			var originalPosition = this.Position;
			// The whole content must fit in an int; the chunks below are at most 1024 bytes, so a
			// 2500-byte stream takes passes of 1024, 1024 and 452.
			int lengthToProcess = (int)this.Length;
			int bytesProcessed = 0;
			while (bytesProcessed < lengthToProcess)
			{
				// Each chunk is read and written back at the same logical offset, and that offset
				// is also the keystream position, so old and new keystreams line up byte for byte.
				int iterationLength = Math.Min(lengthToProcess - bytesProcessed, ciphertext.Length);
				//move stream to the current block
				this.Seek(bytesProcessed, SeekOrigin.Begin);
				//read the ciphertext
				baseStream.Read(ciphertext, 0, iterationLength);
				//decrypt the ciphertext with the old iv
				Salsa20.XorKeystream(ciphertext, 0, iterationLength, saltedIv, orgIv, bytesProcessed);
				//encrypt the plaintext with the new iv
				Salsa20.XorKeystream(ciphertext, 0, iterationLength, saltedIv, newIv, bytesProcessed);
				//move stream back to place
				this.Seek(bytesProcessed, SeekOrigin.Begin);
				//write the new ciphertext over the old one
				baseStream.Write(ciphertext, 0, iterationLength);
				//advance the amount that has been processed
				bytesProcessed += iterationLength;
			}
			// The new nonce is kept and written to the header only after all content is
			// re-encrypted; until then the header still names the old nonce.
			this.iv = newIv;
			//store the new iv in the header
			WriteHeader(this.keyIndex, this.iv);
			//return the stream position
			this.Position = originalPosition;
		}

		/// <summary>
		/// Always rewrites the header at offset 0 and leaves the base stream just past it, at
		/// logical position 0.
		/// </summary>
		private void WriteHeader(int keyIndex, byte[] iv)
		{
			var tempBytes = new byte[HeaderLength];
			string ivString = null;
			this.baseStream.Seek(0, SeekOrigin.Begin);
			// The nonce fills bytes 16 to 23; the formatted text is copied to the start and fills
			// the first 16 bytes.
			iv.CopyTo(tempBytes, 16);
			ivString = string.Format(ResourceText.GetString(15204), keyIndex);
			Encoding.ASCII.GetBytes(ivString).CopyTo(tempBytes, 0);
			baseStream.Write(tempBytes, 0, tempBytes.Length);
		}

		/// <summary>
		/// Throws IOException when the 16-byte text part lacks the expected start and end or when
		/// its 8 characters from index 7 do not parse as hex.
		/// </summary>
		private void ReadHeader(out int keyIndex, out byte[] iv)
		{
			var fixLengthHeader = new byte[HeaderLength];
			string ivString = null;
			baseStream.Seek(0, SeekOrigin.Begin);
			//read in the first 24 bytes of file for active header
			baseStream.Read(fixLengthHeader, 0, fixLengthHeader.Length);
			ivString = Encoding.ASCII.GetString(fixLengthHeader, 0, 16);
			//check for new format header
			if (ivString.StartsWith(ResourceText.GetString(15188), StringComparison.Ordinal) == false ||
				ivString.EndsWith(ResourceText.GetString(15180), StringComparison.Ordinal) == false ||
				Int32.TryParse(ivString.Substring(7, 8), NumberStyles.HexNumber, null, out keyIndex) == false)
			{
				throw new IOException(ResourceText.GetString(15182));
			}
			//the iv follows the 16 byte text part of the header
			iv = new byte[8];
			// Header bytes 16 to 23 hold the nonce, matching WriteHeader.
			Array.Copy(fixLengthHeader, 16, iv, 0, iv.Length);
		}

		/// <summary>
		/// A fresh random 8-byte nonce; reusing one with the same key would repeat the keystream.
		/// </summary>
		private static byte[] GenerateIv()
		{
			var newIv = new byte[8];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(newIv);
			}
			return newIv;
		}

		/// <summary>
		/// Overwrites every byte with 0xFF so the plaintext copy does not stay in the array.
		/// </summary>
		private static void WipeBuffer(byte[] buffer)
		{
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = 0xFF;
			}
		}
	}
}
