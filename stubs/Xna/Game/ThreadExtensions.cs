// Stand-in for XNA Framework 3.1: Thread.SetProcessorAffinity, an Xbox 360 call that does nothing on this platform.
namespace System.Threading
{
    public static class ThreadExtensions
    {
        /// <summary>Picks the hardware threads a thread may run on; here every thread runs where the system puts it.</summary>
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
