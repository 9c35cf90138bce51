/*
 * Runs queued actions on thread-pool tasks, limiting how many run at once and pausing after each
 * one. Every enqueue starts a task that spins under a shared lock until a slot is free. It then
 * runs whichever action it dequeued, sleeps for the cool-down, and frees the slot even if the
 * action threw.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Dallanix.Logic.MigrateProject
{
    public class ConcurrentQueueWorker
    {
        public int CoolDownTimeInSecond { get; set; } = 2;

        private ConcurrentQueue<Action> taskQueue = new ConcurrentQueue<Action>();

        private ManualResetEvent mre = new ManualResetEvent(true);

        /// <summary>
        /// This is the running count compared against MaxConcurrentCount. It starts at 1, so with a
        /// maximum of 3 at most two actions run at once.
        /// </summary>
        int _concurrentCount = 1;
        readonly object o = new object();
        public int MaxConcurrentCount { get; private set; }

        public ConcurrentQueueWorker(int maxConcurrentCount)
        {
            this.MaxConcurrentCount = maxConcurrentCount;
        }

        /// <summary>
        /// This is an iterator: actions are queued and tasks started only as the returned sequence
        /// is enumerated.
        /// </summary>
        public IEnumerable<Task> Enqueue(params Action[] tasks)
        {
            foreach (var task in tasks)
            {
                yield return EnqueueInternal(task);
            }
        }

        private Task EnqueueInternal(Action task)
        {
            taskQueue.Enqueue(task);
            mre.WaitOne();
            // A returned task may run a different action than the one just queued.
            return Task.Run(() =>
            {
                Action taskInner;
                while (true)
                {
                    lock (o)
                    {
                        if (taskQueue.Count > 0 && MaxConcurrentCount > _concurrentCount && taskQueue.TryDequeue(out taskInner))
                        {
                            Interlocked.Increment(ref _concurrentCount);
                            break;
                        }
                    }
                }
                try
                {
                    taskInner();
                    if (CoolDownTimeInSecond > 0)
                    {
                        Thread.Sleep(CoolDownTimeInSecond * 1000);
                    }
                }
                finally
                {
                    lock (o)
                    {
                        mre.Reset(); // close the signal , lock other thread to accees at this time
                        Interlocked.Decrement(ref _concurrentCount); // decrease the count
                        mre.Set(); // signal reopen , other threads can start again
                    }
                }
            });
        }
    }
}
