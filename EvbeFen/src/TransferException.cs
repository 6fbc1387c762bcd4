using System;

/// <summary>
/// A flash the module refuses: the file does not suit the ECU (the flash screens report an
/// incompatible ECU).
/// </summary>
internal class TransferException : Exception
{
}
