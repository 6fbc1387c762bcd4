using System;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Reads logging parameters through dynamically defined data identifiers, batching several identifiers into each read request.
/// </summary>
internal abstract class RomBlockBuilder : LogReaderBase
{
    private Dictionary<ushort, int> identifierSizes;
    private int[] responseIndices;
    private int[] responseOffsets;
    private Request[] requests;

    /// <summary>
    /// The first identifier of the dynamically definable identifier range
    /// </summary>
    protected abstract ushort FirstAddress { get; }

    /// <summary>
    /// The last identifier of the dynamically definable identifier range
    /// </summary>
    protected abstract ushort LastAddress { get; }

    /// <summary>
    /// The maximum length of memory in bytes that can be stored per read parameter.
    /// </summary>
    protected abstract int MaxOffset { get; }

    /// <summary>
    /// The maximum length of parameters that can be stored using UDS
    /// </summary>
    protected abstract int PageSize { get; }

    /// <summary>
    /// The maximum number of parameters that can be stored in a UDS transfer
    /// </summary>
    protected abstract int BlockSize { get; }

    /// <summary>
    /// The maximum number of dynamically defined identifiers read in one request
    /// </summary>
    protected abstract int ChunkLength { get; }

    /// <summary>
    /// The maximum number of identifiers read directly in one request
    /// </summary>
    protected abstract int ChunkParamCount { get; }

    /// <summary>
    /// When true, the dynamically defined identifiers are not defined on the ECU.
    /// </summary>
    protected abstract bool HasChecksum { get; }

    /// <summary>
    /// When false, parameters originating from the race ROM are left out of the
    /// dynamically defined identifiers.
    /// </summary>
    protected virtual bool SkipRaceRom => false;

    /// <summary>
    /// Constructs the function
    /// </summary>
    public RomBlockBuilder(Message message)
        : base(message)
    {
    }

    /// <inheritdoc />
    public override void AttachToConnection()
    {
        base.AttachToConnection();

        // The order matters. The sizes must be known before requests are mapped, and
        // ClearDynamicIdentifiers runs before BuildRequestMap sets up the dynamic identifiers.
        ReadParameterSizes();
        ClearDynamicIdentifiers();
        BuildRequestMap();
    }

    /// <summary>
    /// Builds the read requests and maps each parameter to the response and offset holding its value.
    /// </summary>
    private void BuildRequestMap()
    {
        responseIndices = new int[LogParams.Count];
        responseOffsets = new int[LogParams.Count];
        for (int i = 0; i < LogParams.Count; i++)
        {
            responseIndices[i] = -1;
        }

        Dictionary<ushort, RomBlockBuilder.BlockLocation> parameterMapping = new Dictionary<ushort, RomBlockBuilder.BlockLocation>();
        List<Request> commands = new List<Request>();
        SetupDynamicIdentifiers(commands, parameterMapping);
        SetupDirectReads(commands, parameterMapping);
        requests = commands.ToArray();

        for (int i = 0; i < LogParams.Count; i++)
        {
            (ushort identifier, int offset) = GetIdentifierAndOffset(LogParams[i]);
            // Parameters whose identifier could not be read at setup have no location. They keep
            // index -1 and are never decoded.
            if (parameterMapping.TryGetValue(identifier, out RomBlockBuilder.BlockLocation location))
            {
                responseIndices[i] = location.Index;
                // The parameter's own offset inside its identifier is added to where that
                // identifier starts in the reply.
                responseOffsets[i] = location.Offset + offset;
            }
        }
    }

    /// <summary>
    /// Packs the parameters into dynamically defined identifiers and builds the requests that read them.
    /// </summary>
    /// <param name="commands">Commands to run</param>
    /// <param name="parameterMapping">Parameter mapping dictionary</param>
    private void SetupDynamicIdentifiers(List<Request> commands, Dictionary<ushort, RomBlockBuilder.BlockLocation> parameterMapping)
    {
        int num = commands.Count;
        int num2 = CountFreeIdentifiers();

        // The number of bins is limited to the identifiers still free in the user range.
        FirstFitDecreasingPacker<ushort> packer = new FirstFitDecreasingPacker<ushort>(BlockSize, PageSize, num2);
        // Indexed by identifier, so lookups never need a bounds check.
        bool[] array = new bool[65536];
        foreach (LogParam item in LogParams)
        {
            (ushort, int) tuple = GetIdentifierAndOffset(item);
            ushort item2 = tuple.Item1;
            var item3 = tuple.Item2;
            if (!identifierSizes.TryGetValue(item2, out var value))
            {
                continue;
            }

            // Race ROM parameters are packed only when SkipRaceRom is true.
            if (item.Origin == EvbeFen.Logging.ParamOrigin.RaceRom && !SkipRaceRom)
            {
                continue;
            }

            // Identifiers larger than MaxOffset are not packed into a dynamic identifier.
            // SetupDirectReads reads them directly instead.
            if (value > MaxOffset)
            {
                continue;
            }

            // The value must fit inside the identifier's reported data. Otherwise decoding would
            // read past it, so this case fails instead of being skipped.
            if (value < item3 + item.DataSize)
            {
                throw new Exception(StringTable.GetString(53960));
            }

            // Several parameters can share one identifier at different offsets. The identifier is
            // added to the packer only once, and the 64K flag table covers every ushort.
            if (!array[item2])
            {
                packer.Add(item2, value);
                array[item2] = true;
            }
        }

        ushort[][] array2 = packer.Pack();
        List<ushort> list = new List<ushort>();
        // Positions in a 0x22 reply start at 2: one service byte plus the 2-byte echo of the first
        // identifier.
        int num3 = 2;
        ushort[][] array3 = array2;
        foreach (ushort[] array4 in array3)
        {
            ushort identifier = AllocateIdentifier();
            ushort[] array5 = array4;
            foreach (ushort num4 in array5)
            {
                int item4 = identifierSizes[num4];
                // When HasChecksum is true, no definitions are sent. The reply layout is still
                // computed as if the identifiers were defined.
                if (!HasChecksum)
                {
                    bool flag = DefineSource(identifier, num4, 0, item4);
                    if (!flag)
                    {
                        throw new Exception(StringTable.GetString(53579));
                    }
                }

                // num is the index of the request being built. It only moves on once a request is
                // emitted, so every parameter packed into this identifier points at that pending
                // request.
                RomBlockBuilder.BlockLocation location = new RomBlockBuilder.BlockLocation(num, num3);
                parameterMapping.Add(num4, location);
                num3 += item4;
            }

            if (!HasChecksum)
            {
                bool flag2 = DefineComposite(identifier, array4);
                if (!flag2)
                {
                    throw new Exception(StringTable.GetString(53579));
                }
            }

            list.Add(identifier);
            if (list.Count == ChunkLength)
            {
                commands.Add(BuildReadRequest(list));
                list.Clear();
                num++;
                num3 = 2;
            }
            else
            {
                // Each identifier after the first in the same reply is preceded by its own 2-byte
                // identifier echo, so the running offset skips those two bytes.
                num3 += 2;
            }
        }

        if (list.Count != 0)
        {
            commands.Add(BuildReadRequest(list));
        }
    }

    /// <summary>
    /// Builds requests that read the identifiers of all parameters not yet mapped directly.
    /// </summary>
    /// <param name="commands">Commands to run</param>
    /// <param name="parameterMapping">Parameter mapping dictionary</param>
    private void SetupDirectReads(List<Request> commands, Dictionary<ushort, RomBlockBuilder.BlockLocation> parameterMapping)
    {
        List<ushort> list = new List<ushort>();
        // Direct reads are numbered after the dynamic identifier requests, because they are
        // appended to the same command list.
        int num = commands.Count;
        int num2 = 2;
        foreach (LogParam item in LogParams)
        {
            ushort item2 = GetIdentifierAndOffset(item).Item1;
            if (!identifierSizes.TryGetValue(item2, out var value))
            {
                continue;
            }

            // Identifiers already placed in a dynamic identifier are skipped. The mapping also
            // stops the same identifier from being requested twice.
            if (!parameterMapping.TryGetValue(item2, out _))
            {
                list.Add(item2);
                parameterMapping[item2] = new RomBlockBuilder.BlockLocation(num, num2);
                // In a direct read, each identifier's data is followed by the next identifier's
                // 2-byte echo, so the next value starts value + 2 bytes further on.
                num2 += value + 2;
                if (list.Count != ChunkParamCount)
                {
                    continue;
                }

                commands.Add(BuildReadRequest(list));
                list.Clear();
                num++;
                num2 = 2;
            }
        }

        if (list.Count != 0)
        {
            commands.Add(BuildReadRequest(list));
        }
    }

    /// <inheritdoc />
    public override Request[] BuildRequests()
    {
        return requests;
    }

    /// <inheritdoc />
    public override void ParseResponses(Response[] responses, int offset, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // i is the position relative to offset, and it matches the request indices stored in
            // responseIndices. This holds only while responses arrive in the same order as the
            // array returned by BuildRequests.
            Response response = responses[offset + i];
            for (int j = 0; j < LogParams.Count; j++)
            {
                // responseIndices holds -1 for parameters with no mapping, and that never equals a
                // response index, so those parameters are never decoded.
                if (i != responseIndices[j])
                {
                    continue;
                }

                DecodeValues(j, response.Data, responseOffsets[j], Endian.Big);
            }
        }
    }

    /// <summary>
    /// Converts the parameter to its data identifier and the offset of its value within that identifier's data.
    /// </summary>
    /// <param name="logParam">The param.</param>
    /// <returns>The Identifier and Offset of the parameter.</returns>
    private (ushort, int) GetIdentifierAndOffset(LogParam logParam)
    {
        ushort identifier = (ushort)(logParam.ReadAddress & 0xFFFF);
        // The upper byte of the address gives the value's position inside the identifier's data,
        // minus 3. For example, a ReadAddress of 0x05F40C gives identifier 0xF40C and offset 2.
        var item = (int)(((logParam.ReadAddress & 0xFF0000) >> 16) - 3);
        return (identifier, item);
    }

    /// <summary>
    /// Clears every dynamically defined identifier in the user identifier range.
    /// </summary>
    private void ClearDynamicIdentifiers()
    {
        // Sub-function 3 clears the definition of the identifier written into bytes 1 and 2.
        byte[] array = new byte[3] { 3, 0, 0 };
        for (ushort identifier = FirstAddress; identifier <= LastAddress; identifier++)
        {
            EndianBitConverter.CopyBytes(identifier, Endian.Big, array, 1);
            Connection.Stream.Send(new Request(0x2C, array));
        }
    }

    /// <summary>
    /// Determines how many parameters in the user parameter region are unused.
    /// </summary>
    /// <returns>Count of unused parameters.</returns>
    private int CountFreeIdentifiers()
    {
        int num = 0;
        for (ushort num2 = FirstAddress; num2 <= LastAddress; num2++)
        {
            if (!Connection.Words.Contains(num2))
            {
                num++;
            }
        }

        return num;
    }

    /// <summary>
    /// Allocates a parameter index from the user parameter region.
    /// </summary>
    /// <returns>Parameter index.</returns>
    private ushort AllocateIdentifier()
    {
        for (ushort num = FirstAddress; num <= LastAddress; num++)
        {
            if (!Connection.Words.Contains(num))
            {
                // Marking the identifier as used on the connection stops it being handed out
                // twice.
                Connection.Words.Add(num);
                return num;
            }
        }

        // Returns 0 when the range is exhausted. The packer is capped at CountFreeIdentifiers, so
        // this path assumes no other allocation happens in between.
        return 0;
    }

    /// <summary>
    /// Determines the memory size of each parameter in LogParams.
    /// </summary>
    private void ReadParameterSizes()
    {
        identifierSizes = new Dictionary<ushort, int>();
        foreach (LogParam item in LogParams)
        {
            ushort key = (ushort)(item.ReadAddress & 0xFFFF);
            // Identifiers that fail to read, or that were already sized, are skipped. A parameter
            // whose identifier fails is left out of every request.
            if (identifierSizes.ContainsKey(key) || Connection.Stream.ReadDataByIdentifier(key, out byte[] data) != FaultCode.Fault0)
            {
                continue;
            }

            int value = data.Length;
            identifierSizes.Add(key, value);
        }
    }

    /// <summary>
    /// Builds a 0x22 read data by identifier command.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    private static Request BuildReadRequest(IReadOnlyList<ushort> parameters)
    {
        byte[] array = new byte[2 * parameters.Count];
        for (int i = 0; i < parameters.Count; i++)
        {
            EndianBitConverter.CopyBytes(parameters[i], Endian.Big, array, 2 * i);
        }

        return new Request(0x22, array);
    }

    /// <summary>
    /// Defines a provided parameter identifier from part of another identifier's data.
    /// </summary>
    /// <param name="parameterIdentifier">The parameter identifier.</param>
    /// <param name="address">The address.</param>
    /// <param name="offsetInSegment">The offset in segment.</param>
    /// <param name="sizeInBytes">The size in bytes.</param>
    /// <returns></returns>
    private bool DefineSource(ushort parameterIdentifier, ushort address, int offsetInSegment, int sizeInBytes)
    {
        byte[] array = new byte[7] { 1, 0, 0, 0, 0, 0, 0 };
        EndianBitConverter.CopyBytes(parameterIdentifier, Endian.Big, array, 1);
        EndianBitConverter.CopyBytes(address, Endian.Big, array, 3);
        // The source position in this message is 1-based, so a zero-based offset of 0 is sent as
        // 1.
        array[5] = (byte)(1u + offsetInSegment);
        array[6] = (byte)sizeInBytes;
        return Connection.Stream.Transact(new Request(0x2C, array), out Response response) == FaultCode.Fault0;
    }

    /// <summary>
    /// Maps the dynamic registers to the parameter
    /// </summary>
    /// <param name="parameterIdentifier">The parameter identifier.</param>
    /// <param name="identifiers">The identifiers.</param>
    /// <returns></returns>
    private bool DefineComposite(ushort parameterIdentifier, ushort[] identifiers)
    {
        byte[] array = new byte[3 + 4 * identifiers.Length];
        array[0] = 1;
        EndianBitConverter.CopyBytes(parameterIdentifier, Endian.Big, array, 1);
        int num = 3;
        ushort[] array2 = identifiers;
        foreach (ushort num2 in array2)
        {
            EndianBitConverter.CopyBytes(num2, Endian.Big, array, num);
            // Each entry references the source identifier from position 1 over its full reported
            // size.
            array[num + 2] = 1;
            array[num + 3] = (byte)identifierSizes[num2];
            num += 4;
        }

        FaultCode result = Connection.Stream.Transact(new Request(0x2C, array), out var response);
        return result == FaultCode.Fault0;
    }

    /// <summary>
    /// Represents where a parameter's data is found: the index of the request and the offset within its response.
    /// </summary>
    private struct BlockLocation
    {
        private readonly int index;
        private readonly int offset;

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index => index;

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public int Offset => offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockLocation"/> struct.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="offset">The offset.</param>
        public BlockLocation(int index, int offset)
        {
            this.index = index;
            this.offset = offset;
        }
    }
}
