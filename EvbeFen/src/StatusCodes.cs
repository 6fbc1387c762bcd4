/// <summary>
/// Integer status codes for the normal and warning states.
/// </summary>
internal class StatusCodes
{
	public const int Normal = 100;

	public const int Warning = 101;
}
