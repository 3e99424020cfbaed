using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// Keeps a SynchronizationContext whose posted callbacks run on the main thread in this behaviour's Update.
    /// </summary>
    public class UnitySynchronizationContextUpdaterBehaviour : MonoBehaviour
    {
        public SynchronizationContext Context => _context;

        private readonly UnitySynchronizationContext _context = new UnitySynchronizationContext();

        private void Update() => _context.Update();

        private sealed class UnitySynchronizationContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            // Runs what was posted before this call, with this context current; what they post waits for the next frame.
            internal void Update()
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    for (var count = _queue.Count; count > 0 && _queue.TryDequeue(out var item); count--) item.Item1(item.Item2);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }
}
