// Stand-in of Android.OS.Process: the current process.
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static void KillProcess(int pid)
        {
            if (pid == MyPid()) System.Environment.Exit(0);
        }
    }
}
