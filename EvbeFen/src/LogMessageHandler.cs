/// <summary>
/// Declares a callback type that receives message text and an int level.
/// </summary>
internal delegate void LogMessageHandler(string message, int level);
