/// <summary>
/// Declares a callback type that receives message text, an int value and a bool flag.
/// </summary>
internal delegate void StatusHandler(string message, int value, bool flag);
