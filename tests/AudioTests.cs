/*
 * Drives the example sequencer through short playlists and checks when each track is scheduled,
 * how Stop ends playback and how fades move the current channel's volume. Create turns tuples into
 * a playlist plus a table of track lengths, and RecordingSequencer logs every PlayChannel call
 * with the wait it received. The tests read scheduling from that log instead of measuring elapsed
 * time, so only the fade test and the short delays depend on the clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Example;
using WelneLio.Audio;
using Xunit;

namespace Tests
{
    public class AudioTests
    {
        /// <summary>
        /// The caller's part, as in the example, recording the wait each track is scheduled with.
        /// </summary>
        class RecordingSequencer : AudioExample.ExampleSequencer
        {
            /// <summary>
            /// Entries are appended in the order PlayChannel is called, and Waits hands out this
            /// same list rather than a copy.
            /// </summary>
            public readonly List<(string Name, TimeSpan Wait)> Scheduled = new List<(string, TimeSpan)>();

            public RecordingSequencer(IPlayList playList, IDictionary<string, TimeSpan> lengths) : base(new AudioEngine(), playList, lengths)
            {
            }

            /// <summary>
            /// The entry is added only after the base call returns, so a throwing base call leaves
            /// no record.
            /// </summary>
            protected override ChannelAndTask PlayChannel(AudioData data, TimeSpan wait, CancellationToken ct)
            {
                var result = base.PlayChannel(data, wait, ct);
                Scheduled.Add((data.Track.Name, wait));
                return result;
            }
        }

        /// <summary>
        /// Lengths and intervals are seconds, and a loop count of 0 becomes LoopCount.Infinity.
        /// ToDictionary throws ArgumentException if two tuples share a name.
        /// </summary>
        static RecordingSequencer Create(params (string Name, double Length, int Loops, double Interval)[] tracks)
        {
            var list = new PlayList();
            foreach (var t in tracks)
                list.Tracks.Add(new Track(t.Name, 1f, TimeSpan.FromSeconds(t.Interval), t.Loops == 0 ? LoopCount.Infinity : new LoopCount(t.Loops)));
            return new RecordingSequencer(list, tracks.ToDictionary(x => x.Name, x => TimeSpan.FromSeconds(x.Length)));
        }

        static List<(string, TimeSpan)> Waits(RecordingSequencer s) => s.Scheduled;

        [Fact]
        public void PlaysTracksInOrderSpacedByIntervalAndLoops()
        {
            // Expected waits: a starts at once; b waits a's 0.02 s × 1 loop + 0.01 s interval =
            // 0.03 s; c waits b's 0.01 s × 3 loops + 0.02 s = 0.05 s.
            var s = Create(("a", 0.02, 1, 0.01), ("b", 0.01, 3, 0.02), ("c", 0.01, 1, 0));
            var playing = new List<AudioChannel>();
            s.Playing.Subscribe(e => playing.Add(e.AudioChannel));
            MainLoop.Run(() => s.Play(CancellationToken.None));
            Assert.Equal(new[] { ("a", TimeSpan.Zero), ("b", TimeSpan.FromSeconds(0.03)), ("c", TimeSpan.FromSeconds(0.05)) }, Waits(s));
            // Each track is expected to get its own channel.
            Assert.Equal(3, playing.Distinct().Count());
            Assert.False(s.IsPlaying);
            Assert.Null(s.CurrentChannel);
        }

        [Fact]
        public void NextTrackWaitsLoopedLengthPlusIntervalAndStopEndsPlay()
        {
            var s = Create(("a", 2, 3, 1), ("b", 1, 1, 0), ("c", 1, 1, 0));
            MainLoop.Run(async () =>
            {
                var play = s.Play(CancellationToken.None);
                // The delay lets a start and b be scheduled; b's entry exists long before b would
                // actually play.
                await Task.Delay(50);
                // 2 s × 3 loops + 1 s interval = 7 s.
                Assert.Equal(TimeSpan.FromSeconds(7), Waits(s)[1].Item2);
                s.Stop();
                await play;
            });
            // Stop comes during the 7-second wait, so c is never scheduled.
            Assert.Equal(new[] { "a", "b" }, Waits(s).Select(x => x.Item1));
            Assert.False(s.IsPlaying);
        }

        [Fact]
        public void InfiniteLoopHoldsNextTrackUntilStop()
        {
            var s = Create(("a", 0.01, 0, 0.5), ("b", 0.01, 1, 0));
            MainLoop.Run(async () =>
            {
                var play = s.Play(CancellationToken.None);
                await Task.Delay(50);
                // A track looping forever gives the next one an unbounded wait, so play can only
                // end through Stop.
                Assert.Equal(TimeSpan.MaxValue, Waits(s)[1].Item2);
                Assert.False(play.IsCompleted);
                s.Stop();
                await play;
            });
        }

        [Fact]
        public void FadesMoveTheCurrentChannelAndNeedAPlayingSequencer()
        {
            var empty = Create();
            // With no tracks, Play completes at once, FadeIn throws InvalidOperationException and
            // FadeOut completes without error.
            Assert.True(empty.Play(CancellationToken.None).IsCompleted);
            Assert.ThrowsAsync<InvalidOperationException>(() => empty.FadeIn(TimeSpan.Zero, 1f, CancellationToken.None)).Wait();
            Assert.True(empty.FadeOut(TimeSpan.Zero, CancellationToken.None).IsCompleted);

            var s = Create(("a", 1, 1, 0));
            MainLoop.Run(async () =>
            {
                var play = s.Play(CancellationToken.None);
                await s.FadeIn(TimeSpan.FromMilliseconds(30), 0.5f, CancellationToken.None);
                Assert.Equal(0.5f, s.CurrentChannel.Volume);
                var cts = new CancellationTokenSource();
                var fadeOut = s.FadeOut(TimeSpan.FromSeconds(10), cts.Token);
                await Task.Delay(30);
                cts.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => fadeOut);
                // About 30 ms of a 10-second fade from 0.5 leaves roughly 0.498; the range leaves
                // room for timer jitter.
                Assert.InRange(s.CurrentChannel.Volume, 0.4f, 0.5f);
                s.Stop();
                await play;
            });
        }
    }
}
