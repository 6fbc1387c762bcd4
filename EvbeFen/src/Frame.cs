/*
 * Holds one unit of data: a kind byte, its payload bytes and attached metadata.
 */
using System.Net.Sockets;

using RestSharp;

class Frame
{
    public byte Kind { get; set; }
    public byte[] Payload { get; set; }
    public ToggleState Metadata { get; set; }
}
