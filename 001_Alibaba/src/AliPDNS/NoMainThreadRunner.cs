/*
 * Runs queued delegates one at a time on a single background thread, reached through a lazily
 * created singleton. Init must start that thread before queued work is processed. RunAsync only
 * enqueues a closure and signals an AutoResetEvent, while WorkerLoop drains the ConcurrentQueue
 * and sleeps on that event when the queue is empty. Each closure completes a TaskCompletionSource,
 * so callers on any thread await the worker's result, and Stop or Dispose ends the loop and waits
 * for the thread to exit.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AliPDNS
{   
    public class NoMainThreadRunner:IDisposable
    {
        private Thread workerThread;
        /// <summary>
        /// volatile so the unlocked first null check in Instance sees a fully published object
        /// before it skips the lock.
        /// </summary>
        private static volatile NoMainThreadRunner instance;
        private static object syncRoot = new object();
        private bool disposed = false;
        public bool isInit = false;

        /// <summary>
        /// One Set releases one WaitOne, and several Sets made while the worker is busy collapse
        /// into one signal; that does no harm because the loop keeps dequeuing until the queue is
        /// empty.
        /// </summary>
        private AutoResetEvent taskAvailable = new AutoResetEvent(false);
        private ConcurrentQueue<Action> taskQueue = new ConcurrentQueue<Action>(); //task queue
        private bool isRunning = true;

        private NoMainThreadRunner()
        {

        }


        public static NoMainThreadRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new NoMainThreadRunner();
                         
                        }
                    }
                }
                return instance;
            }
        }


        public void Init()
        {
            if (isInit)
            {
                return;
            }

            // The check is repeated inside the lock so that two callers racing here start only one
            // thread.
            if (workerThread == null || !workerThread.IsAlive)
            {
                lock (syncRoot)
                {
                    if (workerThread == null || !workerThread.IsAlive)
                    {
                        workerThread = new Thread(WorkerLoop);
                        workerThread.IsBackground = true;
                        workerThread.Start();
                        isInit = true;
                    }
                }
            }
        }


        void WorkerLoop()
        {
            while (isRunning)
            {
                if (taskQueue.TryDequeue(out var task))
                {
                    try
                    {
                        task.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                else
                {
                    
                    // If a task is enqueued between the failed TryDequeue and this wait, its Set
                    // has already signalled the event, so WaitOne returns at once and the work is
                    // not missed.
                    taskAvailable.WaitOne();
                }
            }
        }

        // 异步方法，返回 Task<T>
        public Task<T> RunAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();

            taskQueue.Enqueue(() =>
            {
                try
                {
                    
                    var result = func.Invoke();
                    
                    // An exception from func goes into the returned task, so the awaiting caller
                    // sees it rather than the worker's Debug.LogException.
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            taskAvailable.Set();

            return tcs.Task;
        }

        public void Stop()
        {
            isRunning = false;
            // Wakes a worker blocked in WaitOne so it sees isRunning is false. Join then blocks
            // until the thread leaves the loop, and tasks still queued at that point are not run.
            taskAvailable.Set();
            workerThread?.Join();
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // 释放托管资源
                    Stop();
                    taskAvailable?.Dispose();
                }

                disposed = true;
            }
        }

        // 析构函数
        ~NoMainThreadRunner()
        {
            Dispose(false);
        }
        


    }
}
