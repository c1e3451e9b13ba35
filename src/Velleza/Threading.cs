/*
 * Passes actions to the game thread: any thread enqueues under a lock, and GameView's frame loop
 * drains the queue once per frame.
 */
using System.Collections.Generic;

namespace Velleza
{
    public static class Threading
    {
        private static Queue<System.Action> _queue = new Queue<System.Action>();

        public static void RunOnGameThread(System.Action method)
        {
            if (method != null)
            {
                lock (_queue)
                {
                    _queue.Enqueue(method); 
                }
            }
        }

        public static void ProcessGameThreadMethods()
        {
            if (_queue.Count > 0)
            {
                lock (_queue)
                {
                    while (_queue.Count > 0)
                    {
                        System.Action method = _queue.Dequeue();
                        // Actions run while the lock is held. Enqueues from other threads wait for
                        // the drain to end, while an action queued by a running action is picked
                        // up in this same pass.
                        method();
                    }
                }
            }
        }
    }
}
