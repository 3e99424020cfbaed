/*
 * Supplies a SynchronizationContext whose Post only queues callbacks, possibly from other threads.
 * The callbacks run on the main thread when this behaviour's Update drains the queue each frame,
 * and CreateCopy hands back the same instance, so every copy shares that queue.
 */
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// PostされたコールバックをこのビヘイビアのUpdateでメインスレッド上で実行するSynchronizationContextを保持する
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

            // 呼び出し時点までにPostされたものをこのコンテキスト上で実行する。実行中にPostされたものは次のフレームで実行
            internal void Update()
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    // Count is read once, so callbacks posted while draining wait for the next
                    // frame. Example: with 3 queued and one of them posting a fourth, 3 run now
                    // and the fourth runs on the next Update.
                    for (var count = _queue.Count; count > 0 && _queue.TryDequeue(out var item); count--)
                    {
                        item.Item1(item.Item2);
                    }
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }
}
