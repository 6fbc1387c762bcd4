/// <summary>
/// The request handler that AlternateCommandProcessor and DeviceCommandHandler stand on: the one in
/// DrareTo.Droid (session control, clears, reads, local identifiers, routine 7, identifier writes).
/// </summary>
internal abstract class RequestHandlerBase : DrareTo.Droid.RequestHandlerBase
{
}
