using System;

/// <summary>
/// A positive reply as ProtocolHandler2 hands it on: Id is the first byte less 0x40 (the service it
/// answers), Data the bytes after it. Readers of the other generation call Data Payload; some call
/// it data.
/// </summary>
internal class Response
{
    public byte Id { get; private set; }
    public byte[] Data { get; private set; }
    public byte[] Payload => Data;
    public byte[] data => Data;

    public Response(byte[] response)
    {
        if (response == null)
            throw new ArgumentNullException(nameof(response));
        if (response.Length <= 0)
            throw new ArgumentException(nameof(response));
        var cmd = response[0];
        if (cmd != 0x7F && cmd < 0x40)
            throw new ArgumentException(nameof(response));
        Id = (byte)(cmd - 0x40);
        Data = new byte[response.Length - 1];
        Array.Copy(response, 1, Data, 0, Data.Length);
    }
}
