// Stand-in for the host application's helpers that the parts call.
using System.IO;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        private const int Attempts = 3;

        /// <summary>Runs the action again after a short pause while it fails with an IOException.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < Attempts)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
