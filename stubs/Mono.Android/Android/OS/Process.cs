// Stands in for Android.OS.Process: killing this app's own process ends the program.
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                System.Environment.Exit(0);
            }
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }
    }
}
