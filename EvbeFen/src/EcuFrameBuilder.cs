/*
 * Builds a frame of command byte 6, a big-endian 32-bit address and the data padded out to the
 * requested length, then sends it through the base class's Transceive and throws unless the reply
 * is at least five bytes with a zero at index 4.
 */
using System;

internal class EcuFrameBuilder : EcuFlashBase
{
protected override byte WordMultiplier
{
get
{
return 11;
}
}
protected override uint WordModulus
{
get
{
return 220197647u;
}
}
protected override bool UseAlternateKey
{
get
{
return false;
}
}
public EcuFrameBuilder(ProtocolSession session)
: base(session)
{
}
public void BuildRequest(byte[] data, uint address, int length)
{
if (data == null)
{
throw new ArgumentNullException(ResourceText.GetString(12478));
}
// The length may exceed the data, so the tail is padded; for example, 3 data bytes with length 8
// give a 13-byte frame.
if (length < data.Length)
{
throw new ArgumentOutOfRangeException(ResourceText.GetString(12466));
}
byte[] array = new byte[5 + length];
array[0] = 6;
EndianConverter.WriteUInt32Alt(address, EvbeFen.Endian.Big, array, 1);
Array.Copy(data, 0, array, 5, data.Length);
// Padding bytes after the copied data are 0xFF.
ArrayExtensions.FillFrom(array, byte.MaxValue, 5 + data.Length);
byte[] response = Transceive(array);
if (response.Length < 5)
{
throw new Exception(ResourceText.GetString(12449));
}
// Index 4 of the reply is read as a status byte.
if (response[4] != 0)
{
throw new Exception(ResourceText.GetString(12426));
}
}
}
