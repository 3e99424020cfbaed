using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// The host's part: one thread that runs the posted continuations in order, as a game's main
    /// thread does, so that the library's single-threaded code is not entered concurrently.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public static void Run(Func<Task> main)
        {
            var previous = Current;
            var loop = new MainLoop();
            SetSynchronizationContext(loop);
            try
            {
                var task = main();
                task.ContinueWith(_ => loop._queue.CompleteAdding(), TaskScheduler.Default);
                foreach (var (callback, state) in loop._queue.GetConsumingEnumerable()) callback(state);
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}
