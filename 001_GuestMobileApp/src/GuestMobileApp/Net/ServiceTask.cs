/*
 * Runs queued asynchronous work one item at a time on a background loop and lets callers await
 * each item's completion. Each ServiceTask pairs its work with a semaphore that starts at zero and
 * is released once, when the work finishes or is cancelled. WaitAsync waits for that release and
 * rethrows any failure the work raised. ServiceTaskQueue enqueues ServiceTasks, its Run loop takes
 * them in FIFO order and awaits each before the next, and callers wait on the returned
 * ServiceTasks. Queued work runs only after Start, or when ExecuteAllParallel drains the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace GuestMobileApp.Net
{
    public class ServiceTask
    {
        readonly Func<Task> task;
        /// <summary>
        /// Starts at zero, so WaitAsync blocks until Invoke or Release signals.
        /// </summary>
        readonly SemaphoreSlim semaphore = new SemaphoreSlim(0);
        Exception exception;

        public ServiceTask(Func<Task> task)
        {
            this.task = task;
        }

        /// <summary>
        /// Releases the semaphore in finally, so the waiter is woken whether the work succeeds or
        /// throws. A failure is stored here instead of escaping into the queue loop.
        /// </summary>
        public async Task Invoke()
        {
            try
            {
                await task();
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Wakes the waiter without running the work; WaitAsync then completes normally because no
        /// exception was stored.
        /// </summary>
        public void Release()
        {
            semaphore.Release();
        }

        public async Task WaitAsync()
        {
            await semaphore.WaitAsync();
            if (exception != null)
            {
                throw exception;
            }
        }
    }
    
    public static class ServiceTaskExtensions
    {
        /// <summary>
        /// Async void: a failure of the task is rethrown out of this method, where the caller
        /// cannot catch it, instead of being dropped silently.
        /// </summary>
        public static async void ForgetOrThrow(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    public class ServiceTaskQueue
    {
        bool running;
        readonly BlockingCollection<ServiceTask> queue;
        readonly CancellationTokenSource addToken;
        readonly CancellationTokenSource takeToken;

        public ServiceTaskQueue()
        {
            queue = new BlockingCollection<ServiceTask>(new ConcurrentQueue<ServiceTask>());
            addToken = new CancellationTokenSource();
            takeToken = new CancellationTokenSource();
        }

        /// <summary>
        /// Starts the consumer loop only if it is not already running; the loop's task is not kept.
        /// </summary>
        public void Start()
        {
            if (!running)
            {
                running = true;
                Run();
            }
        }

        /// <summary>
        /// Cancelling takeToken makes a blocked TryTake throw OperationCanceledException, which
        /// ends the loop task.
        /// </summary>
        public void Stop()
        {
            if (running)
            {
                running = false;
                addToken.Cancel();
                takeToken.Cancel();
            }
        }

        /// <summary>
        /// Locks so that a batch added by ExecuteAll stays contiguous relative to other producers.
        /// Monitor locks are reentrant, so the nested lock taken from ExecuteAll does not block.
        /// </summary>
        ServiceTask Add(Func<Task> task)
        {
            lock(queue)
            {
                var serviceTask = new ServiceTask(task);
                queue.Add(serviceTask);
                return serviceTask;
            }
        }

        ServiceTaskQueue Add(ServiceTask task)
        {
            lock (queue)
            {
                queue.Add(task);
                return this;
            }
        }

        /// <summary>
        /// Removes every pending item and wakes its waiter without running the work; an item the
        /// loop has already taken keeps running.
        /// </summary>
        public void CancelAll()
        {
            lock (queue)
            {
                while (queue.TryTake(out var serviceTask))
                {
                    serviceTask.Release();
                }
            }
        }

        public int Count()
        {
            lock (queue)
            {
                return queue.Count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (queue)
                {
                    return queue.Count == 0;
                }
            }
        }

        /// <summary>
        /// Single consumer: each item is awaited before the next is taken, so work dequeued here
        /// never overlaps. A timeout of -1 waits without limit for an item or for takeToken to be
        /// cancelled.
        /// </summary>
        Task Run()
        {
            return Task.Run(async () =>
            {
                while (running)
                {
                    if (queue.TryTake(out var serviceTask, -1, takeToken.Token)) {
                        await serviceTask.Invoke();
                    }
                }
            });
        }

        /// <summary>
        /// Returns the wait tasks without awaiting them; each completes when its own item finishes,
        /// or faults with that item's exception.
        /// </summary>
        public List<Task> ExecuteAll(params Func<Task>[] funcs)
        {
            List<ServiceTask> serviceTasks = new List<ServiceTask>();
            lock (queue)
            {
                foreach (var task in funcs)
                {
                    serviceTasks.Add(Add(task));
                }
            }

            List<Task> semaphoreAsyncs = new List<Task>();
            foreach (var serviceTask in serviceTasks)
            {
                semaphoreAsyncs.Add(serviceTask.WaitAsync());
            }
            return semaphoreAsyncs;
        }

        /// <summary>
        /// Awaits completions in queue order; the first failure is thrown, and later items still
        /// run but are no longer awaited here.
        /// </summary>
        public async Task ExecuteAllAsync(params Func<Task>[] tasks)
        {
            List<ServiceTask> serviceTasks = new List<ServiceTask>();
            lock (queue)
            {
                foreach (var task in tasks)
                {
                    serviceTasks.Add(Add(task));
                }
            }

            foreach (var serviceTask in serviceTasks)
            {
                await serviceTask.WaitAsync();
            }
        }

        public Task Execute(Func<Task> func)
        {
            return Add(func).WaitAsync();
        }

        public async Task ExecuteAsync(Func<Task> func)
        {
            await Add(func).WaitAsync();
        }

        /// <summary>
        /// Takes every pending item on the calling thread and starts each without awaiting, so the
        /// items run concurrently. Each Invoke runs synchronously up to its first await while the
        /// lock is still held.
        /// </summary>
        public void ExecuteAllParallel()
        {
            lock (queue)
            {
                while (queue.Count > 0) {
                    if (queue.TryTake(out var serviceTask, -1, takeToken.Token)) {
                        serviceTask.Invoke();
                    }
                }
            }
        }
    }
}
