using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.Audio
{
    /// <summary>
    /// One voice. Play waits for the given time, then sounds the data for its length times its loop
    /// count (until Stop for an infinite loop). No device is attached: sounding is the passing of time.
    /// A scheduled channel counts as playing from the call to Play, so Stop also ends a pending one.
    /// </summary>
    public class AudioChannel
    {
        private CancellationTokenSource _stop;

        public AudioCategory Category { get; }
        public AudioData Data { get; private set; }
        public float Volume { get; set; } = 1f;
        public bool IsPlaying { get; private set; }

        public AudioChannel(AudioCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// Completes when the data has played to its end or the channel is stopped or cancelled.
        /// </summary>
        public async Task Play(AudioData data, TimeSpan wait, CancellationToken ct)
        {
            Data = data;
            Volume = data.Track.Volume;
            _stop = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var token = _stop.Token;
            IsPlaying = true;
            try
            {
                await Task.Delay(ToDelay(wait), token);
                var loop = data.Track.LoopCount;
                await Task.Delay(loop.IsInfinity ? Timeout.InfiniteTimeSpan : ToDelay(TimeSpan.FromTicks(data.Length.Ticks * loop.Count)), token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                IsPlaying = false;
            }
        }

        /// <summary>
        /// A wait beyond what a timer can count (TimeSpan.MaxValue for an infinite loop) never ends.
        /// </summary>
        private static TimeSpan ToDelay(TimeSpan wait) => wait.TotalMilliseconds >= int.MaxValue ? Timeout.InfiniteTimeSpan : wait;

        /// <summary>
        /// The playing task ends on a later turn of the caller's context, not inside Stop.
        /// </summary>
        public void Stop()
        {
            var stop = _stop;
            if (stop == null) return;
            var context = SynchronizationContext.Current;
            if (context != null) context.Post(_ => stop.Cancel(), null);
            else Task.Run(() => stop.Cancel());
        }
    }
}
