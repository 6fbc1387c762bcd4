/// <summary>
/// The module's error replies, one class a status (ProtocolSession.CreateError).
/// </summary>
internal class MissingDataException : ProtocolException { public MissingDataException() : base("Missing data") { } }
internal class ChecksumException : ProtocolException { public ChecksumException() : base("Checksum error") { } }
internal class TimeoutException : ProtocolException { public TimeoutException() : base("Timeout") { } }
internal class VersionMismatchException : ProtocolException { public VersionMismatchException() : base("Version mismatch") { } }
internal class AuthenticationException : ProtocolException { public AuthenticationException() : base("Authentication failed") { } }
internal class BufferOverflowException : ProtocolException { public BufferOverflowException() : base("Buffer overflow") { } }
internal class UnexpectedEndException : ProtocolException { public UnexpectedEndException() : base("Unexpected end") { } }
internal class InvalidStateException : ProtocolException { public InvalidStateException() : base("Invalid state") { } }
internal class UnsupportedOperationException : ProtocolException { public UnsupportedOperationException() : base("Unsupported operation") { } }
internal class BadFormatException : ProtocolException { public BadFormatException() : base("Bad format") { } }
internal class ConnectionLostException : ProtocolException { public ConnectionLostException() : base("Connection lost") { } }
internal class PayloadException : ProtocolException { public PayloadException() : base("Payload error") { } }
internal class ResponseException : ProtocolException { public ResponseException() : base("Response error") { } }
internal class RequestException : ProtocolException { public RequestException() : base("Request error") { } }
internal class SequenceException : ProtocolException { public SequenceException() : base("Sequence error") { } }
internal class IdentityException : ProtocolException { public IdentityException() : base("Identity error") { } }
internal class PermissionException : ProtocolException { public PermissionException() : base("Permission denied") { } }
internal class ResourceException : ProtocolException { public ResourceException() : base("Resource error") { } }
internal class InvalidResponseLengthException : ProtocolException { public InvalidResponseLengthException() : base("Invalid response length") { } }
internal class InvalidHeaderException : ProtocolException { public InvalidHeaderException() : base("Invalid header") { } }
internal class ResultException : ProtocolException { public ResultException() : base("Unexpected result") { } }
internal class InvalidLengthException : ProtocolException { public InvalidLengthException() : base("Invalid length") { } }
internal class UnexpectedResponseException : ProtocolException { public UnexpectedResponseException() : base("Unexpected response") { } }
internal class InsufficientDataException : ProtocolException { public InsufficientDataException() : base("Insufficient data") { } }
internal class CodeReadException : ProtocolException { public CodeReadException() : base("No reply") { } }
internal class BusyException : ProtocolException { public BusyException() : base("Busy") { } }
