/*
 * Pumps the current thread's dispatcher in a nested frame until work queued above Background
 * priority has run.
 */
using System.Windows.Threading;

namespace GeneralHelpers
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the dispatcher's pending work before it returns.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // Queued at Background priority, this callback ends the frame that PushFrame runs.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
