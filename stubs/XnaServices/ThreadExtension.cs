// Stand-in: Thread.SetProcessorAffinity exists only on the Xbox 360 runtime of XNA.
// On the desktop the operating system places threads itself, so this does nothing.
namespace System.Threading
{
    public static class ThreadExtension
    {
        public static void SetProcessorAffinity(this Thread thread, int[] processors)
        {
        }
    }
}
