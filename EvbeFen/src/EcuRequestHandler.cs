/*
 * Answers diagnostic requests according to their first byte, serving fixed, session-supplied and
 * tester-defined data identifiers, and passes any other service to ChannelSession. Local reads
 * (0x21) and common reads (0x22) are gated on RecentValue, and reads that reach the data providers
 * first pause 5 ms and call UpdateSampling. Service 0x2C validates a definition and stores it in
 * definedIdentifiers. A later local read of 0xE0–0xEF rebuilds that identifier's value by walking
 * the stored records and taking slices from other local, 16-bit or 32-bit identifiers. Definitions
 * are checked for cycles before they are stored, so rebuilding a value cannot recurse without end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvbeFen;

/// <summary>
/// Handles diagnostic requests for local, common and tester-defined data identifiers.
/// </summary>
abstract class EcuRequestHandler : ChannelSession
{
    // Local identifiers that can be defined by the tester
    private const byte BootIdentifierFirst = 0xE0;
    private const byte BootIdentifierLast = 0xEF;
    /// <summary>
    /// Caps the number of records in one definition. IsValidDefinition counts all three record
    /// types toward this cap.
    /// </summary>
    private const int MaxDefinitionEntries = 10;

    // Tester-defined identifiers (Key = local identifier, Value = definition)
    private readonly Dictionary<byte, byte[]> definedIdentifiers =
        new Dictionary<byte, byte[]>();

    /// <summary>
    /// Written by local identifier 0x41 as the second big-endian word of its reply.
    /// </summary>
    protected abstract uint PrimaryDataId { get; }

    #region Request processing

    /// <see cref="ChannelSession.ProcessRequest"/>.
    public override void ProcessRequest(byte[] request)
    {
        // Dispatches on the service byte in request[0]. Any service not listed here is handled by
        // ChannelSession.
        switch (request[0])
        {
            case 0x01:
                HandleSubCommand(request);
                break;

            case 0x14:
                HandleSetAddress(request, (ushort)0xFF00);
                break;

            case 0x17:
                HandleWriteParams(request);
                break;

            case 0x21:
                ProcessLocalIdentifierRequest(request);
                break;

            case 0x22:
                ProcessCommonIdentifierRequest(request);
                break;

            case 0x2C:
                ProcessDefineIdentifierRequest(request);
                break;

            case 0x3E:
                SendEmpty(request);
                break;

            default:
                base.ProcessRequest(request);
                break;
        }
    }

    /// <summary>
    /// Processes a request for a local identifier.
    /// </summary>
    /// <param name="request">Service request information.</param>
    private void ProcessLocalIdentifierRequest(byte[] request)
    {
        // The reply depends on RecentValue. With 0x85, only identifier 0xF1 is answered, from a
        // fixed table. With 0xC0, the full set below is served. Any other value is answered with
        // code 0x7F.
        if (RecentValue == 0x85)
        {
            if (request[1] == 0xF1)
            {
                byte[] identification = new byte[]
                {
                    0xF1, 0x01, 0x02, 0x03, 0x04, 0x05, 0x44, 0x41, 0x42, 0x43, 0x44,
                    0x4E, 0x4F, 0x44, 0x45, 0x78, 0x00, 0x00, 0x01, 0x01, 0x10, 0x11,
                    0x5C, 0xFF, 0xFF
                };

                SendPayload(request, identification);
            }
            else
            {
                // With RecentValue 0x85, any identifier other than 0xF1 raises an exception
                // instead of a coded reply.
                throw new ProtocolException(request);
            }
        }
        else if (RecentValue == 0xC0)
        {
            RequestStatus();

            byte localId = request[1];

            switch (localId)
            {
                case 0x10:
                    // The reply is the identifier followed by 11 bytes of ServiceName. Shorter
                    // names leave zero bytes at the end, and Encoding.GetBytes throws if the name
                    // has more than 11 characters.
                    byte[] serviceResponse = new byte[12];
                    serviceResponse[0] = localId;
                    System.Text.Encoding.ASCII.GetBytes(ServiceName, 0, ServiceName.Length, serviceResponse, 1);

                    SendPayload(request, serviceResponse);
                    break;

                case 0x3E:
                    // The reply is the identifier followed by DeviceId as four big-endian bytes.
                    byte[] deviceResponse = new byte[5];
                    deviceResponse[0] = localId;
                    EndianBitConverter.WriteUInt32(DeviceId, Endian.Big, deviceResponse, 1);

                    SendPayload(request, deviceResponse);
                    break;

                case 0x3F:
                    // The reply is the identifier followed by 16 bytes for ProtocolName,
                    // zero-filled when the name is shorter.
                    byte[] protocolResponse = new byte[17];
                    protocolResponse[0] = localId;
                    System.Text.Encoding.ASCII.GetBytes(ProtocolName, 0, ProtocolName.Length, protocolResponse, 1);

                    SendPayload(request, protocolResponse);
                    break;

                case 0x41:
                    // The reply is the identifier followed by four big-endian 32-bit words at
                    // offsets 1, 5, 9 and 13: the constant 32, PrimaryDataId, the constant 3 and
                    // PageSize.
                    byte[] layoutResponse = new byte[17];
                    layoutResponse[0] = localId;
                    EndianBitConverter.WriteUInt32(32u, Endian.Big, layoutResponse, 1);
                    EndianBitConverter.WriteUInt32(PrimaryDataId, Endian.Big, layoutResponse, 5);
                    EndianBitConverter.WriteUInt32(3u, Endian.Big, layoutResponse, 9);
                    EndianBitConverter.WriteUInt32(PageSize, Endian.Big, layoutResponse, 13);

                    SendPayload(request, layoutResponse);
                    break;

                case 0x70:
                    ProcessDispatchRequest(request);
                    break;

                default:
                    // Identifiers 0xE0–0xEF resolve to tester definitions, and all others go to
                    // GetStandardIdentifierData. A null result from either becomes code 0x12.
                    Thread.Sleep(5);
                    UpdateSampling();

                    byte[] data = GetLocalIdentifierData(localId);

                    if (data == null)
                    {
                        SendCommand(request, 0x12);
                        return;
                    }

                    byte[] response = new byte[1 + data.Length];
                    response[0] = localId;
                    data.CopyTo(response, 1);

                    SendPayload(request, response);
                    break;
            }
        }
        else
        {
            SendCommand(request, 0x7F);
        }
    }

    /// <summary>
    /// Processes a request for a common identifier.
    /// </summary>
    /// <param name="request">Service request information.</param>
    private void ProcessCommonIdentifierRequest(byte[] request)
    {
        // Common identifiers are served only when RecentValue is 0xC0.
        if (RecentValue != 0xC0)
        {
            SendCommand(request, 0x7F);
            return;
        }

        RequestStatus();

        // The identifier is the big-endian pair in request bytes 1 and 2. For example, 22 43 05
        // yields 0x4305.
        ushort identifier = EndianBitConverter.ToUInt16(
            request, Endian.Big, 1);

        Thread.Sleep(5);
        UpdateSampling();

        byte[] data = GetDataForIdentifier(identifier);

        if (data == null)
        {
            SendCommand(request, 0x12);
            return;
        }

        // Identifiers 0x4301–0x43FF echo only their low byte, so 0x4305 replies 05 followed by the
        // data. Other identifiers echo both bytes.
        if (IsTwoByteIdentifier(identifier))
        {
            byte[] shortResponse = new byte[1 + data.Length];
            shortResponse[0] = (byte)(identifier & 0xFF);
            data.CopyTo(shortResponse, 1);

            SendPayload(request, shortResponse);
        }
        else
        {
            byte[] response = new byte[2 + data.Length];
            EndianBitConverter.WriteUInt16(identifier, Endian.Big, response, 0);
            data.CopyTo(response, 2);

            SendPayload(request, response);
        }
    }

    /// <summary>
    /// Processes a request that defines a local identifier.
    /// </summary>
    /// <param name="request">Service request information.</param>
    private void ProcessDefineIdentifierRequest(byte[] request)
    {
        // A malformed definition is rejected with 0x12 before anything is stored, so an invalid
        // request leaves an earlier definition of the same identifier in place.
        if (!IsValidDefinition(request))
        {
            SendCommand(request, 0x12);
            return;
        }

        byte localId = request[1];
        byte[] definition = ArrayExtensions.SkipFirst(request, 2);

        // Rejects a definition that would lead back to the identifier being defined, directly or
        // through other stored definitions. Otherwise GetDefinedIdentifierData would recurse
        // without end when the value is read.
        if (ReachesIdentifier(definition, localId))
        {
            SendCommand(request, 0x12);
            return;
        }

        definedIdentifiers[localId] = definition;

        // A successful definition is acknowledged by echoing only the local identifier.
        SendPayload(request, new byte[] { localId });
    }

    /// <summary>
    /// Forwards the request data to the dispatcher and sends its answer.
    /// </summary>
    /// <param name="request">Service request information.</param>
    private void ProcessDispatchRequest(byte[] request)
    {
        // Everything after the service byte and the local identifier (0x70) is handed to Dispatch.
        byte[] payload = ArrayExtensions.SkipFirst(request, 2);
        byte[] output;
        byte result = Dispatch(payload, out output);

        // A result of 0 means success: the reply is request[1] followed by Dispatch's output. Any
        // other result is sent as the code through SendCommand.
        if (result == 0)
        {
            byte[] response = new byte[1 + output.Length];
            response[0] = request[1];
            output.CopyTo(response, 1);

            SendPayload(request, response);
            return;
        }

        SendCommand(request, result);
    }
    #endregion Request processing

    #region DID providers

    /// <summary>
    /// Provides the value of a local identifier.
    /// </summary>
    /// <param name="localId">Requested local identifier.</param>
    private byte[] GetLocalIdentifierData(byte localId)
    {
        // The same range test as IsBootIdentifier, which decides whether stored definitions are
        // consulted.
        if (localId >= BootIdentifierFirst && localId <= BootIdentifierLast)
        {
            return GetDefinedIdentifierData(localId);
        }
        else
        {
            return GetStandardIdentifierData(localId);
        }
    }

    /// <summary>
    /// Provides the value of a tester-defined identifier.
    /// </summary>
    /// <param name="localId">Requested local identifier.</param>
    private byte[] GetDefinedIdentifierData(byte localId)
    {
        byte[] definition;
        if (!definedIdentifiers.TryGetValue(localId, out definition))
        {
            return null;
        }

        // Concatenates one slice per record in order. If any source identifier yields null, the
        // whole value is null and the read is answered with 0x12.
        List<byte> result = new List<byte>();

        int position = 0;
        while (position < definition.Length)
        {
            byte recordType = definition[position++];

            if (recordType == 1)
            {
                // The relative-position byte was checked at definition time and is not needed to
                // assemble the value.
                ++position; // relative position

                byte length = definition[position++];
                byte sourceId = definition[position++];
                byte start = definition[position++];

                byte[] source = GetLocalIdentifierData(sourceId);
                if (source == null)
                {
                    return null;
                }

                // The start byte counts from 1. For example, start 3 with length 2 takes source
                // bytes at indexes 2 and 3.
                --start;
                // A nested tester-defined source is appended whole, ignoring start and length.
                if (IsBootIdentifier(sourceId))
                {
                    result.AddRange(source);
                }
                else
                {
                    result.AddRange(ArrayExtensions.Slice(source, start, length));
                }
            }
            else if (recordType == 2)
            {
                ++position; // relative position

                byte length = definition[position++];
                ushort identifier = EndianBitConverter.ToUInt16(
                  definition, Endian.Big, position);

                position += 2; // identifier

                byte start = definition[position++];

                byte[] source = GetDataForShortId(identifier);
                if (source == null)
                {
                    return null;
                }

                // As with local sources, the start byte counts from 1.
                --start;
                result.AddRange(ArrayExtensions.Slice(source, start, length));
            }
            else if (recordType == 3)
            {
                ++position; // relative position

                byte length = definition[position++];
                uint identifier = EndianBitConverter.ToUInt32(definition, Endian.Big, position);

                position += 4; // identifier

                byte[] source = GetDataForLongId(identifier);
                if (source == null)
                {
                    return null;
                }

                // Records for 32-bit identifiers carry no start byte, so the slice always begins
                // at index 0.
                result.AddRange(ArrayExtensions.Slice(source, 0, length));
            }
            else
            {
                // Stored definitions pass IsValidDefinition, which allows only record types 1 to
                // 3.
                return null;
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Provides values of local identifiers that are not tester-defined.
    /// </summary>
    /// <param name="localId">Requested local identifier.</param>
    private byte[] GetStandardIdentifierData(byte localId)
    {
        byte[] payload = BuildReadPayload(
          ErrorMessages.Message513, localId, 2);

        return payload;
    }

    /// <summary>
    /// Provides values of common identifiers.
    /// </summary>
    /// <param name="identifier">Requested identifier.</param>
    protected virtual byte[] GetDataForIdentifier(ushort identifier)
    {
        // The third argument to BuildReadPayload is 2 for identifiers 0x4301–0x43FF and 3 for all
        // others.
        int didSize = IsTwoByteIdentifier(identifier) ? 2 : 3;

        byte[] output = BuildReadPayload(
          ErrorMessages.Message4625, identifier, didSize);
        // A null from the first message means no data, so the second message is tried with the
        // same arguments. The result stays null only if both return null.
        if (output == null)
        {
            output = BuildReadPayload(
              ErrorMessages.Message4609, identifier, didSize);
        }

        return output;
    }

    /// <summary>
    /// Provides values of identifiers referenced by 16-bit numbers.
    /// </summary>
    /// <param name="identifier">Requested identifier.</param>
    protected virtual byte[] GetDataForShortId(ushort identifier)
    {
        byte[] payload = BuildReadPayload(
          ErrorMessages.Message4610, identifier, 0);

        return payload;
    }

    /// <summary>
    /// Provides values of identifiers referenced by 32-bit numbers.
    /// </summary>
    /// <param name="identifier">Requested identifier.</param>
    protected virtual byte[] GetDataForLongId(uint identifier)
    {
        byte[] payload = BuildReadPayload(
          ErrorMessages.Message4611, identifier, 0);

        return payload;
    }
    #endregion DID providers

    #region Auxiliary methods

    /// <summary>
    /// Returns whether the definition contained in the given request is valid.
    /// </summary>
    /// <param name="request">Service request information.</param>
    private static bool IsValidDefinition(byte[] request)
    {
        int entryCount = 0;

        // Records start after the service byte and the local identifier. Each record's
        // relative-position byte must equal its 1-based index among the records. For example, 01
        // 01 02 05 03 is valid as the first record, but the same bytes with 02 in place of the
        // second byte are not.
        int position = 2;
        while (position < request.Length)
        {
            byte recordType = request[position++];

            if (recordType == 1)
            {
                ++entryCount;
                if (entryCount > MaxDefinitionEntries)
                {
                    return false;
                }

                // A type-1 record has five bytes: type, position, length, source local identifier
                // and 1-based start. The four bytes after the type byte must all be present.
                if (position + 4 > request.Length)
                {
                    return false;
                }

                // Relative position
                if (request[position++] != entryCount)
                {
                    return false;
                }

                // Type-1 records must request exactly two bytes.
                if (request[position++] != 2)
                {
                    return false;
                }

                position += 2;
            }
            else if (recordType == 2)
            {
                ++entryCount;
                if (entryCount > MaxDefinitionEntries)
                {
                    return false;
                }

                // A type-2 record has six bytes: type, position, length, a big-endian 16-bit
                // identifier and a 1-based start.
                if (position + 5 > request.Length)
                {
                    return false;
                }

                // Relative position
                if (request[position++] != entryCount)
                {
                    return false;
                }

                // Type-2 and type-3 records may request from 0 to 4 bytes.
                if (request[position++] > 0x04)
                {
                    return false;
                }

                position += 3;
            }
            else if (recordType == 3)
            {
                ++entryCount;
                if (entryCount > MaxDefinitionEntries)
                {
                    return false;
                }

                // A type-3 record has seven bytes: type, position, length and a big-endian 32-bit
                // identifier.
                if (position + 6 > request.Length)
                {
                    return false;
                }

                // Relative position
                if (request[position++] != entryCount)
                {
                    return false;
                }

                if (request[position++] > 0x04)
                {
                    return false;
                }

                position += 4;
            }
            else
            {
                return false;
            }
        }

        // An empty definition is valid and later reads as empty data.
        return true;
    }

    /// <summary>
    /// Returns whether the given definition refers, directly or through other
    /// tester-defined identifiers, to the given local identifier.
    /// </summary>
    /// <param name="definition">Validated identifier definition.</param>
    /// <param name="localId">Local identifier being defined.</param>
    private bool ReachesIdentifier(byte[] definition, byte localId)
    {
        // Assumes a definition already accepted by IsValidDefinition, so record sizes can be
        // stepped over without bounds checks.
        int position = 0;
        while (position < definition.Length)
        {
            byte recordType = definition[position];

            if (recordType == 1)
            {
                // The source local identifier is the fourth byte of a type-1 record. Only type-1
                // records can refer to tester-defined identifiers, so the other record types are
                // skipped.
                byte sourceId = definition[position + 3];
                byte[] nested;
                // A source counts only if it is in the tester range and is either the identifier
                // being defined or has a stored definition that reaches that identifier. The
                // recursion ends because stored definitions were themselves checked for cycles
                // when they were added.
                if (IsBootIdentifier(sourceId) &&
                    (sourceId == localId ||
                     (definedIdentifiers.TryGetValue(sourceId, out nested) &&
                      ReachesIdentifier(nested, localId))))
                {
                    return true;
                }

                position += 5;
            }
            else if (recordType == 2)
            {
                position += 6;
            }
            else
            {
                // Only type 3 can reach this branch in a validated definition, and its record is
                // seven bytes.
                position += 7;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns whether the given local identifier can be defined by the tester.
    /// </summary>
    /// <param name="localId">Local identifier to be validated.</param>
    private bool IsBootIdentifier(byte localId)
    {
        return localId >= BootIdentifierFirst && localId <= BootIdentifierLast;
    }

    /// <summary>
    /// Returns whether the given identifier is 2-byte length.
    /// </summary>
    /// <param name="identifier">Identifier to be validated.</param>
    private static bool IsTwoByteIdentifier(ushort identifier)
    {
        // For example, 0x4301 and 0x43FF are in range, while 0x4300 and 0x4400 are not.
        return identifier >= 0x4301 && identifier <= 0x43FF;
    }
    #endregion Auxiliary methods
}
