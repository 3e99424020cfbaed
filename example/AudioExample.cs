/*
 * Parses a playlist from the command line, runs an AudioSequencer subclass whose track lengths
 * come from that input, and prints timestamped events while it plays. The sequencer is built
 * outside the main loop, but Play, FadeIn, Stop and every await run inside MainLoop.Run's single
 * thread. An optional timer races the playback task and calls Stop only if the timer fires first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelneLio.Audio;

namespace Example
{
    /// <summary>
    /// `audio [--stop-after SECONDS] name:length:loops:interval ...`: plays a playlist whose
    /// tracks have the given length and interval in seconds and loop count (a number or inf).
    /// </summary>
    public static class AudioExample
    {
        /// <summary>
        /// The caller's part: data lengths come from the command line, and each channel holds its
        /// slot until the next track is due (its looped length plus its interval).
        /// </summary>
        public class ExampleSequencer : AudioSequencer
        {
            /// <summary>
            /// Keyed by track name; LoadData throws if a name is missing, but Run gives every track
            /// it builds a length.
            /// </summary>
            private readonly IDictionary<string, TimeSpan> _lengths;
            /// <summary>
            /// Starts at construction, so Now counts seconds since the sequencer was made.
            /// </summary>
            private readonly Stopwatch _clock = Stopwatch.StartNew();

            public ExampleSequencer(AudioEngine engine, IPlayList playList, IDictionary<string, TimeSpan> lengths) : base(engine, playList)
            {
                _lengths = lengths;
            }

            public double Now => _clock.Elapsed.TotalSeconds;

            protected override Task<AudioData> LoadData(ITrack track) => Task.FromResult(new AudioData(track, _lengths[track.Name]));

            protected override ChannelAndTask PlayChannel(AudioData data, TimeSpan wait, CancellationToken ct)
            {
                var channel = AudioEngine.CreateChannel(PlayList.Category);
                Console.WriteLine($"{Now:0.0}s schedule {data.Track.Name} to start in {wait.TotalSeconds:0.0}s");
                // The returned task completes after HoldSlot's interval, not when playback ends.
                return new ChannelAndTask(channel, HoldSlot(channel.Play(data, wait, ct), data, ct));
            }

            private async Task HoldSlot(Task playing, AudioData data, CancellationToken ct)
            {
                await playing;
                Console.WriteLine($"{Now:0.0}s {data.Track.Name} ended");
                // After Stop the interval is skipped, so the slot is released at once; a cancelled
                // ct makes Task.Delay throw TaskCanceledException.
                if (!IsStopping) await Task.Delay(data.Track.Interval, ct);
            }
        }

        public static int Run(string[] args)
        {
            var stopAfter = default(double?);
            var playList = new PlayList { Name = "example" };
            var lengths = new Dictionary<string, TimeSpan>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--stop-after")
                {
                    // ++i also consumes the value, so the loop resumes after it; the invariant
                    // culture makes "0.5" parse the same way in every locale.
                    stopAfter = double.Parse(args[++i], CultureInfo.InvariantCulture);
                    continue;
                }
                // For "a:2:3:1", p[1]="2" is the length, p[2]="3" the loop count and p[3]="1" the
                // interval: a 2 s track looped 3 times, then 1 s of waiting.
                var p = args[i].Split(':');
                var loops = p[2] == "inf" ? LoopCount.Infinity : new LoopCount(int.Parse(p[2]));
                playList.Tracks.Add(new Track(p[0], 1f, Seconds(p[3]), loops));
                // A repeated name adds a second track, and both tracks share the later length.
                lengths[p[0]] = Seconds(p[1]);
            }

            var sequencer = new ExampleSequencer(new AudioEngine(), playList, lengths);
            sequencer.Playing.Subscribe(e => Console.WriteLine($"{sequencer.Now:0.0}s Playing {e.AudioChannel.Data.Track.Name}"));
            MainLoop.Run(async () =>
            {
                var play = sequencer.Play(CancellationToken.None);
                // FadeIn runs only when Play has left something playing.
                if (sequencer.IsPlaying)
                {
                    await sequencer.FadeIn(TimeSpan.FromSeconds(0.2), 0.8f, CancellationToken.None);
                    Console.WriteLine($"{sequencer.Now:0.0}s faded in {sequencer.CurrentChannel.Data.Track.Name} to volume {sequencer.CurrentChannel.Volume:0.0}");
                }
                // WhenAny returns play when playback ends before the timer, and Stop is then not
                // called.
                if (stopAfter.HasValue && await Task.WhenAny(play, Task.Delay(TimeSpan.FromSeconds(stopAfter.Value))) != play)
                {
                    Console.WriteLine($"{sequencer.Now:0.0}s Stop");
                    sequencer.Stop();
                }
                // Awaited in both cases, so "done" is printed only after playback has ended.
                await play;
                Console.WriteLine($"{sequencer.Now:0.0}s done");
            });
            return 0;
        }

        private static TimeSpan Seconds(string s) => TimeSpan.FromSeconds(double.Parse(s, CultureInfo.InvariantCulture));
    }
}
