using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.Audio
{
    public static class AudioChannelExtensions
    {
        private static readonly TimeSpan Step = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// Raises the volume from 0 to the given volume over the duration.
        /// </summary>
        public static Task FadeIn(AudioChannel channel, TimeSpan duration, float volume, CancellationToken ct)
            => Fade(channel, 0f, volume, duration, ct);

        /// <summary>
        /// Lowers the volume from its current value to 0 over the duration.
        /// </summary>
        public static Task FadeOut(AudioChannel channel, TimeSpan duration, CancellationToken ct)
            => Fade(channel, channel.Volume, 0f, duration, ct);

        /// <summary>
        /// Cancellation leaves the volume where it is and ends the task as cancelled.
        /// </summary>
        private static async Task Fade(AudioChannel channel, float from, float to, TimeSpan duration, CancellationToken ct)
        {
            var sw = Stopwatch.StartNew();
            channel.Volume = from;
            while (sw.Elapsed < duration)
            {
                ct.ThrowIfCancellationRequested();
                var rate = (float)(sw.Elapsed.TotalMilliseconds / duration.TotalMilliseconds);
                channel.Volume = from + (to - from) * rate;
                await Task.Delay(Step, ct);
            }
            channel.Volume = to;
        }
    }
}
