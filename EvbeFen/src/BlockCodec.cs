/*
 * Compresses a byte array into an LZ77-style bit stream and expands it back. The encoder walks the
 * input once and indexes every position in a hash chain keyed on its two bytes. At each position
 * not already covered by an earlier match, it picks the longest worthwhile match or falls back to
 * a literal. Tokens are flag bits plus gamma codes and raw bytes; the bits are packed into control
 * bytes interleaved with the raw bytes, so both sides must agree on every token layout, the
 * starting repeat distance of 1 and the 3328 distance threshold. An end marker closes the stream,
 * and the decoder rejects input that lacks it or has bytes after it.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal static class BlockCodec
{
    /// <summary>
    /// Each call uses a fresh encoder, so no bit buffer or last distance carries over between
    /// calls; null or empty input throws.
    /// </summary>
    public static byte[] Compress(byte[] data)
    {
        Encoder encoder = new Encoder();
        return encoder.Encode(data);
    }

    /// <summary>
    /// Inverse of Compress with a fresh decoder per call; throws on null or empty input, on a
    /// stream without the end marker and on trailing bytes.
    /// </summary>
    public static byte[] Decompress(byte[] data)
    {
        Decoder2 decoder = new Decoder2();
        return decoder.Decode(data);
    }

    private class Encoder
    {
        // Parmetros do LZ77
        private const int WindowSize = 1 << 20;       // Tamanho da janela de busca (1MB)
        private const int WindowMask = WindowSize - 1;
        /// <summary>
        /// Matches farther than this have their length code reduced by one more, and two-byte
        /// matches beyond it are dropped; the decoder uses the same value as 0x0D00.
        /// </summary>
        private const int FarDistance = 3328; // Limite de distância para códigos curtos
        private const int MaxMatchLength = 1 << 11;       // Tamanho máximo de casamento
        /// <summary>
        /// The chain loop runs while its step count is at most this, so up to 65 earlier positions
        /// are compared per seek.
        /// </summary>
        private const int MaxChainDepth = 64;          // Profundidade de busca no hash table

        // Estado do encoder
        private byte[] input;
        private List<byte> output;
        private byte bitBuffer;
        private int bitCount;
        /// <summary>
        /// Index in output of the control byte being filled, reserved when its first bit is
        /// written.
        /// </summary>
        private int bitBufferIndex;
        /// <summary>
        /// Distance of the previous match, starting at 1 like the decoder's; a match at that same
        /// distance is coded as REP0.
        /// </summary>
        private int lastDistance;

        public byte[] Encode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringTable.GetString(14694));
            }
            if (data.Length == 0)
            {
                throw new ArgumentException(StringTable.GetString(14725), StringTable.GetString(14694));
            }

            input = data;
            output = new List<byte>();
            bitBuffer = 0;
            bitBufferIndex = -1;
            lastDistance = 1;

            try
            {
                Process();
                return output.ToArray();
            }
            finally
            {
                // Released on every exit, including when Process throws.
                input = null;
                output = null;
            }
        }

        private void Process()
        {
            // Head table: for each two-byte value, the latest position starting with it, or -1.
            // The key is the exact byte pair, so every chain entry shares its first two bytes with
            // the current position.
            int[] hashStart = new int[0x10000]; // Hash pelos primeiros 2 bytes
            // Links each position (modulo the window) to the previous position with the same two
            // bytes, forming a chain from newest to oldest.
            int[] hashNext = new int[WindowSize]; // Cadeia de hash

            Fill(hashStart, -1);
            Fill(hashNext, -1);

            // First position not yet covered by a token; positions below it lie inside an earlier
            // match and are only indexed.
            int nextEmit = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // Determina quantos bytes sobram
                int remaining = input.Length - i;

                // 1) Tenta achar match *sem* emiti-lo ainda
                int candidate = -1;

                // The last byte has no pair to hash, so it gets no candidate and becomes a literal
                // unless a match already covers it.
                if (remaining >= 2)
                {
                    uint hash = (uint)((input[i] << 8) | input[i + 1]);
                    int prev = hashStart[hash];

                    if (prev != -1)
                    {
                        int dist = i - prev;
                        if (prev != -1 && dist < WindowSize)
                        {
                            candidate = prev;
                        }
                    }

                    // Atualiza hash ANTES do seek
                    hashNext[i & WindowMask] = prev;
                    // Every position is inserted, even inside a match, so later searches can find
                    // it; the candidate was read before this overwrite, so it never points at i
                    // itself.
                    hashStart[hash] = i;
                }

                // 2) Se ainda não emitimos este byte (estamos além de algum
                //    match anterior), fazemos o seek de melhor match
                if (i >= nextEmit)
                {
                    int bestLength = 0;
                    int bestPos = -1;

                    // ---- SEEK uma nica vez para este byte ----
                    if (candidate != -1)
                    {
                        // Caps the match at the bytes left and at 2048; with 2 bytes left the
                        // first comparison already reaches the cap and ends the walk.
                        int maxlen = Math.Min(remaining, MaxMatchLength);
                        int chainPos = candidate;
                        int chainStepCount = 0;

                        do
                        {
                            // Comparison starts at offset 2 because the shared key guarantees the
                            // first two bytes. The source may run into the bytes being matched,
                            // which the decoder's byte-by-byte copy reproduces.
                            int len = 2;
                            while (len < maxlen && input[chainPos + len] == input[i + len])
                            {
                                len++;
                            }

                            int dist = i - chainPos;
                            // Only strictly longer matches replace the best, so among equal
                            // lengths the nearest one wins, and only if its coded size beats 8
                            // bits per byte.
                            if (len > bestLength && IsMatchWorthwhile(dist, len))
                            {
                                bestLength = len;
                                bestPos = chainPos;
                            }

                            // Se maxou o comprimento disponvel, encerra
                            if (len == maxlen) break;

                            // Avana na cadeia
                            chainPos = hashNext[chainPos & WindowMask];
                            if (chainPos == -1)
                                break;

                            dist = i - chainPos;
                            // Stops at links older than the window, since hashNext slots are
                            // reused every WindowSize positions.
                            if (dist >= WindowSize)
                                break;

                            chainStepCount++;
                        } while (chainStepCount <= MaxChainDepth);

                        // Rejeita casamento muito longe em bestLength == 2
                        int bestDist = i - bestPos;
                        // A far two-byte match would give length code 0, which reads as the
                        // long-form prefix 00, so it cannot be coded.
                        if (bestLength == 2 && bestDist > FarDistance)
                        {
                            bestPos = -1;
                            bestLength = 0;
                        }
                    }

                    // 3) Emite o match ou o literal
                    if (bestLength != 0)
                    {
                        int dist = i - bestPos;
                        EmitMatch(dist, bestLength);
                        // Skips the matched bytes for emitting; the loop still visits them to
                        // index them.
                        nextEmit += bestLength;
                    }
                    else
                    {
                        // LIT normal
                        EmitLiteral(input[i]);
                        nextEmit++;
                    }
                }
            }

            // 4) EOS e flush
            EmitEndOfStream();
            FlushBits();
        }

        private void EmitLiteral(byte value)
        {
            WriteBit(1); // bit 1 = literal
            WriteByte(value);
        }

        private void EmitMatch(int distance, int length)
        {
            WriteBit(0); // bit 0 = match
            int ix;
            // A distance equal to the previous one costs two bits (gamma of 0). Otherwise,
            // distance minus one is split: its high part plus 1 goes through gamma and its low 8
            // bits go out as a raw byte. For example, distance 300 gives d3 299, then gamma(2) and
            // byte 43.
            if (distance == lastDistance)
            {
                // REP0
                WriteGamma(0);
            }
            else
            {
                int d3 = distance - 1;
                WriteGamma(0x1 + (d3 >> 8));
                WriteByte((byte)(d3 & 0xff));
            }

            // Codes 1 to 3 are written as two bits; from 4 up come 00 and then gamma(ix-4). For
            // example, length 10 at distance 100 gives ix 9, written as 00 then gamma(5).
            ix = length - 1 - (distance > FarDistance ? 1 : 0);
            if (ix < 4)
            {
                // cdigo short
                WriteBit(ix >> 1);
                WriteBit(ix & 1);
            }
            else
            {
                // cdigo longo
                WriteBit(0);
                WriteBit(0);
                WriteGamma(ix - 4);
            }

            lastDistance = distance;
        }

        /// <summary>
        /// Prices the exact token EmitMatch would write and accepts it only if it is under 8 bits
        /// per byte covered. For example, a new distance 100 with length 2 costs 1 flag + 2 gamma +
        /// 8 byte + 2 length bits = 13, which is under 16.
        /// </summary>
        private bool IsMatchWorthwhile(int distance, int length)
        {
            int ix = 1;

            if (distance == lastDistance)
            {
                // REP0
                ix += GammaBitCount(0);
            }
            else
            {
                int d3 = distance - 1;
                ix += GammaBitCount(0x1 + (d3 >> 8));
                ix += 8;
            }

            int d4 = length - 1 - (distance > FarDistance ? 1 : 0);
            if (d4 < 4)
            {
                // cdigo short
                ix += 2;
            }
            else
            {
                ix += 2;
                ix += GammaBitCount(d4 - 4);
            }

            int limitBits = 8 * length;
            return (ix < limitBits);
        }

        // Emite EOS
        private void EmitEndOfStream()
        {
            // End marker: a match with gamma value 1<<24 and byte 0xFF. The decoder subtracts 3
            // from the decoded (1<<24)+2, shifts by 8 and ORs the byte, giving 0xFFFFFFFF, which
            // no distance below WindowSize produces.
            WriteBit(0);
            WriteGamma(1 << 24);
            WriteByte(0xFF);
        }

        /// <summary>
        /// Writes value+2 without its leading 1. Each lower bit, most significant first, is
        /// followed by a flag: 0 if more bits follow and 1 after the last. For example, value 5
        /// becomes 7 = 111b, written as 1 0 1 1.
        /// </summary>
        private void WriteGamma(int value)
        {
            value += 2;
            int k = 1 << 30;
            // Encontrar bit mais significativo
            while ((value & k) == 0)
            {
                k >>= 1;
            }
            k >>= 1;

            while (k != 0)
            {
                if ((value & k) != 0)
                {
                    WriteBit(1);
                }
                else
                {
                    WriteBit(0);
                }
                k >>= 1;

                if (k != 0)
                {
                    WriteBit(0);
                }
                else
                {
                    WriteBit(1);
                }
            }
        }

        /// <summary>
        /// Size of WriteGamma's output: two bits per bit below the leading 1 of value+2. For
        /// example, value 0 gives 2 bits and 5 gives 4.
        /// </summary>
        private int GammaBitCount(int value)
        {
            int ix = 0;
            value += 2;
            int k = 1 << 30;
            while ((value & k) == 0)
            {
                k >>= 1;
            }
            k >>= 1;

            while (k != 0)
            {
                ix += 2;
                k >>= 1;
            }

            return ix;
        }

        /// <summary>
        /// Packs bits most significant first. A zero placeholder is appended when a control byte
        /// starts, so raw bytes written while it fills land after it; the decoder loads that byte
        /// when it first needs a bit and then reads those raw bytes, keeping both in step.
        /// </summary>
        private void WriteBit(int bit)
        {
            if (bitCount == 0)
            {
                output.Add(0);
                bitBufferIndex = output.Count - 1;
            }

            bitBuffer <<= 1;
            bitBuffer |= (byte)bit;
            bitCount++;
            if (bitCount == 8)
            {
                // Stored only once all 8 bits are in; the shifts have already pushed out the
                // previous byte's bits.
                output[bitBufferIndex] = bitBuffer;
                bitBufferIndex = -1;
                bitCount = 0;
            }
        }

        /// <summary>
        /// Pads the last control byte with zero bits, which the decoder never reads because it
        /// stops at the end marker.
        /// </summary>
        private void FlushBits()
        {
            while (bitCount != 0)
            {
                WriteBit(0);
            }
        }

        private void WriteByte(byte value)
        {
            output.Add(value);
        }

        private static void Fill(int[] array, int value)
        {
            int ix = array.Length;
            for (int i = 0; i < ix; i++)
            {
                array[i] = value;
            }
        }
    }

    private class Decoder2
    {
        private byte[] input;
        private List<byte> output;
        private int position;

        // Estado do decoder LZMA
        private byte bitBuffer;
        private byte bitsLeft;

        public byte[] Decode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringTable.GetString(14832));
            }
            if (data.Length == 0)
            {
                throw new ArgumentException(StringTable.GetString(14341), StringTable.GetString(14832));
            }

            // Only an initial capacity; the list grows as needed.
            int outputSize = data.Length * 2;
            input = data;
            output = new List<byte>(outputSize); // Capacidade inicial
            position = 0;

            // Inicializar estado do decoder
            bitBuffer = 0;
            bitsLeft = 0;

            try
            {
                Process();
                return output.ToArray();
            }
            finally
            {
                input = null;
                output = null;
            }
        }

        private void Process()
        {
            // Any failure while decoding, such as reading past the input or a distance before the
            // output start, becomes one exception with a message from StringTable.
            try
            {
                // Must start at 1, like the encoder's lastDistance.
                uint lastMatchDist = 1; // rep0

                while (true)
                {
                    // Ler bit de contexto
                    if (ReadBit() == 1)
                    {
                        // Literal
                        byte literal = ReadByte();
                        output.Add(literal);
                    }
                    else
                    {
                        // Match
                        uint matchLen = 1;
                        // Gamma read: starting from 1, each data bit is shifted in until a flag
                        // bit of 1, yielding the encoder's value plus 2.
                        do
                        {
                            matchLen = (matchLen << 1) | ReadBit();
                        } while (ReadBit() == 0);

                        // 2 means gamma value 0, the repeat of the last distance.
                        if (matchLen == 2)
                        {
                            // REP0
                            matchLen = lastMatchDist;
                        }
                        else
                        {
                            // Dist normal
                            matchLen = ((matchLen - 3) << 8) | ReadByte();
                            // Only the end marker yields all ones here.
                            if (matchLen == uint.MaxValue) // EOS
                            {
                                break;
                            }

                            matchLen++;
                            lastMatchDist = matchLen;
                        }

                        // Comprimento
                        uint len = ReadBit();
                        len = (len << 1) | ReadBit();

                        // Two zero bits mark the long form; otherwise 1 to 3 is the length code.
                        if (len == 0)
                        {
                            // cdigo longo
                            len = 1;
                            do
                            {
                                len = (len << 1) | ReadBit();
                            } while (ReadBit() == 0);

                            // The gamma read gives code-4+2, so adding 2 restores the code.
                            len += 2;
                        }

                        // matchLen holds the distance here; far matches get back the extra one the
                        // encoder subtracted.
                        if (matchLen > 0x0D00) // 0x0D00 == 3328
                        {
                            len++;
                        }
                        len++;

                        // Copiar do histrico
                        int srcIndex = output.Count - (int)matchLen;
                        // Copies byte by byte, so a distance shorter than the length repeats
                        // just-written bytes; for example, distance 1 with length 5 repeats the
                        // last byte five times.
                        while (len-- > 0)
                        {
                            output.Add(output[srcIndex++]);
                        }
                    }
                }
            }
            catch
            {
                // Se ocorrer erro  porque a entrada no continha o EOS
                throw new Exception(StringTable.GetString(14460));
            }

            // Verificar consumo total de dados
            if (position < input.Length)
            {
                // Bytes left after the end marker mean the input holds more than one encoded
                // stream.
                throw new Exception(StringTable.GetString(14479));
            }
        }

        /// <summary>
        /// Loads the next input byte as eight control bits when the previous ones are used up and
        /// returns them most significant first, matching WriteBit.
        /// </summary>
        private uint ReadBit()
        {
            if (bitsLeft == 0)
            {
                // Recarregar byte de estado
                bitBuffer = input[position++];
                bitsLeft = 8;
            }

            uint bit = (uint)((bitBuffer >> 7) & 1);

            bitBuffer <<= 1;
            bitsLeft--;

            return bit;
        }

        private byte ReadByte()
        {
            return input[position++];
        }
    }
}
