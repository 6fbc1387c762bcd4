/*
 * Holds a service id with optional data and serialises them into one byte array with the id first.
 */
using System;

internal class Request
{
    private byte serviceId;
    private byte[] data;

    public byte ServiceId
    {
        get { return serviceId; }
        private set { this.serviceId = value; }
    }
    public byte[] Data
    {
        get { return data; }
        private set { data = value; }
    }

    public Request(byte serviceId, byte[] data)
    {
        if (data == null)
            throw new ArgumentNullException(ResourceText.GetString(38253));
        this.ServiceId = serviceId;
        this.Data = data;
    }

    public Request(byte serviceId)
    {
        // Data stays null here, which ToBytes treats as a request made of the id alone.
        this.ServiceId = serviceId;
    }

    public byte[] ToBytes()
    {
        if (this.Data != null)
        {
            // Puts the id in front of a copy of the data, so service 9 with data {4} becomes {9,
            // 4}.
            var ret = new byte[1 + this.Data.Length];
            Array.Copy(this.Data, 0, ret, 1, this.Data.Length);
            ret[0] = this.ServiceId;
            return ret;
        }
        else
        {
            return new[] { this.ServiceId };
        }
    }
}
