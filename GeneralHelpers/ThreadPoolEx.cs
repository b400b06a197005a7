using System.Collections.Concurrent;
using System.Threading;

namespace GeneralHelpers
{
    /// <summary>
    /// Runs each work item on a background thread of its own, so running items can be listed and
    /// aborted.
    /// </summary>
    public class ThreadPoolEx
    {
        public class WorkItem
        {
            public WaitCallback Callback { get; private set; }
            public object State { get; private set; }

            public WorkItem(WaitCallback callback, object state)
            {
                Callback = callback;
                State = state;
            }
        }

        /// <summary>
        /// The items running now, with their threads.
        /// </summary>
        public ConcurrentDictionary<WorkItem, Thread> threads = new ConcurrentDictionary<WorkItem, Thread>();

        public int runningThreads
        {
            get { return threads.Count; }
        }

        public void QueueUserWorkItem(WaitCallback callback, object state)
        {
            WorkItem item = new WorkItem(callback, state);
            Thread thread = new Thread(() =>
            {
                try
                {
                    item.Callback(item.State);
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
                finally
                {
                    Thread removed;
                    threads.TryRemove(item, out removed);
                }
            });
            thread.IsBackground = true;
            threads[item] = thread;
            thread.Start();
        }

        /// <summary>
        /// Aborts every running item; an item may catch the abort to report it.
        /// </summary>
        public void abortAll()
        {
            foreach (Thread thread in threads.Values)
            {
                thread.Abort();
            }
        }
    }
}
