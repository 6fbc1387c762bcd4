// Stand-in of Android.OS.Process: the current process. Killing it is told on the console and ends
// nothing else: the host stops once no activity of the app is left, and tests in the same process go on.
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static void KillProcess(int pid)
        {
            if (pid == MyPid()) System.Console.WriteLine("[device] the app's process is killed");
        }
    }
}
