/// <summary>
/// A watch the app starts and never reads back; nothing on this machine is there for it to watch,
/// so starting it only marks it started (later starts are ignored).
/// </summary>
internal static class LineWatcher
{
    public static bool IsStarted { get; private set; }

    public static void StartLineWatch()
    {
        IsStarted = true;
    }
}
