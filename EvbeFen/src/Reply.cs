/*
 * Parses a raw response whose first byte is a reply code and whose remaining bytes form the
 * payload.
 */
using System;

internal class Reply
{
    private byte response;
    private byte[] payload;
    public byte Response
    {
        get { return response; }
        private set { response = value; }
    }
    public byte[] Payload
    {
        get { return payload; }
        private set { payload = value; }
    }

    public Reply(byte[] response)
    {
        if (response == null)
            throw new ArgumentNullException(ResourceText.GetString(38240));
        if (response.Length <= 0)
            throw new ArgumentException(ResourceText.GetString(38240));
        var cmd = response[0];
        // Only 0x7F or codes of 0x40 and above pass; 0x49 becomes Response 0x09, and 0x7F becomes
        // 0x3F.
        if (cmd != 0x7F && cmd < 0x40)
            throw new ArgumentException(ResourceText.GetString(38232), ResourceText.GetString(38240));
        this.Response = (byte)(cmd - 0x40);

        // A one-byte response yields an empty payload.
        this.Payload = new byte[response.Length - 1];
        Array.Copy(response, 1, this.Payload, 0, this.Payload.Length);
    }
}
