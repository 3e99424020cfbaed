/*
 * Plays a playlist's tracks one after another. Play starts PlayRoutine, which loads every track's
 * data and then asks the subclass's PlayChannel to schedule each track after a wait taken from the
 * previous track. Each scheduled channel is announced on Playing, becomes CurrentChannel and is
 * recorded so that Stop can reach it. When the loop ends, the remaining channel is awaited and the
 * flags are reset. The extension methods fade the current channel, or the first one announced if
 * none has started yet.
 */
using GeneratedCommon.Tasks;
using BrateVo.Bcl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.Audio
{
    public abstract class AudioSequencer
    {
        /// <summary>
        /// Task from the latest Play call; for an empty playlist it is already completed.
        /// </summary>
        private Task _playTask;

        public AudioSequencer(AudioEngine engine, IPlayList playList)
        {
            AudioEngine = engine;
            PlayList = playList;
        }

        /// <summary>
        /// Supplies a track's audio; the result's Track and Length feed GetNextInterval.
        /// </summary>
        protected abstract Task<AudioData> LoadData(ITrack track);
        /// <summary>
        /// Schedules one channel to start after wait. Its AwaitStop must complete when the channel
        /// ends, because the routine awaits it before scheduling further tracks.
        /// </summary>
        protected abstract ChannelAndTask PlayChannel(AudioData data, TimeSpan wait, CancellationToken ct);

        public AudioEngine AudioEngine { get; }
        public IPlayList PlayList { get; }

        public bool IsPlaying { get; protected set; }
        protected bool IsStopping { get; set; }

        public IObservable<AudioSequencerEventArgs> Playing { get => _playing; }
        private Subject<AudioSequencerEventArgs> _playing = new Subject<AudioSequencerEventArgs>();

        public AudioChannel CurrentChannel { get; private set; }

        private List<AudioChannel> _audioChannels = new List<AudioChannel>();

        public Task Task => _playTask;

        /// <summary>
        /// An empty playlist returns a completed task and leaves IsPlaying false. Otherwise
        /// IsPlaying is set first, because PlayRoutine returns at once while it is false.
        /// </summary>
        public Task Play(CancellationToken ct)
        {
            if (PlayList.Tracks.Count() == 0)
            {
                _playTask = Task.CompletedTask;
                return _playTask;
            }

            IsPlaying = true;
            _playTask = PlayRoutine(ct);
            return _playTask;
        }

        private async Task PlayRoutine(CancellationToken token)
        {
            if (!IsPlaying || IsStopping) return;

            // Starts every load and waits for all of them; a failed load faults the routine before
            // any track is scheduled.
            var dataList = await Task.WhenAll(LoadData(PlayList));
            var interval = TimeSpan.Zero;
            var nextChannel = default(ChannelAndTask);
            var currentChannel = default(ChannelAndTask);

            foreach (var data in dataList)
            {
                // Checked before each track is scheduled, so after Stop no further track starts;
                // the scheduled channels are still awaited and the flags reset below.
                if (!IsPlaying || IsStopping) break;
                var ch = PlayChannel(data, interval, token);
                var args = new AudioSequencerEventArgs(ch.Channel);
                OnPlaying(args);

                interval = GetNextInterval(data);
                // With three tracks, track 1 starts with a zero wait and track 2 is scheduled at
                // once with track 1's interval. The loop then awaits track 1's end before
                // scheduling track 3, so at most two channels are outstanding.
                if (currentChannel.Channel == null)
                {
                    currentChannel = ch;
                }
                else
                {
                    nextChannel = ch;
                    await WaitForChannelEndAsync(currentChannel);
                    currentChannel = nextChannel;
                }
            }

            // With one track, only currentChannel is set. With more, both variables hold the last
            // channel, and its end is awaited before the flags reset.
            if (nextChannel.Channel != null)
            {
                await WaitForChannelEndAsync(nextChannel);
            }
            if (currentChannel.Channel != null)
            {
                await WaitForChannelEndAsync(currentChannel);
            }

            IsPlaying = false;
            IsStopping = false;
            CurrentChannel = null;
        }

        /// <summary>
        /// Removes the channel from the list Stop walks once the channel has ended.
        /// </summary>
        private async Task WaitForChannelEndAsync(ChannelAndTask channel)
        {
            await channel.AwaitStop;
            _audioChannels.Remove(channel.Channel);
        }

        private IEnumerable<Task<AudioData>> LoadData(IPlayList playList) => playList.Tracks.Select(x => LoadData(x));

        private static TimeSpan GetNextInterval(AudioData data)
        {
            // Wait given to the following track: Interval plus the full looped length. For
            // example, Length 2 s, LoopCount 3 and Interval 1 s give 7 s.
            // An infinite loop never lets the next track start.
            if (data.Track.LoopCount.IsInfinity) return TimeSpan.MaxValue;
            return data.Track.Interval + TimeSpan.FromTicks(data.Length.Ticks * data.Track.LoopCount.Count);
        }

        /// <summary>
        /// IsStopping stays set until the routine resets it, so a Play started in the meantime
        /// returns at once.
        /// </summary>
        public virtual void Stop()
        {
            IsStopping = true;
            // Only channels still playing get Stop; a scheduled one counts as playing while it
            // waits, so the pending next track is stopped too.
            foreach (var channel in _audioChannels)
            {
                if (channel.IsPlaying)
                {
                    channel.Stop();
                }
            }
        }

        /// <summary>
        /// Publishes before updating CurrentChannel, so a Playing subscriber still sees the
        /// previous channel there.
        /// </summary>
        protected virtual void OnPlaying(AudioSequencerEventArgs e)
        {
            _playing.OnNext(e);
            CurrentChannel = e.AudioChannel;
            _audioChannels.Add(e.AudioChannel);
        }

        /// <summary>
        /// Pairs a scheduled channel with the task that completes when the channel stops.
        /// </summary>
        protected struct ChannelAndTask
        {
            public AudioChannel Channel { get; }
            public Task AwaitStop { get; }
            public ChannelAndTask(AudioChannel channel, Task awaitStop)
            {
                Channel = channel;
                AwaitStop = awaitStop;
            }
        }
    }

    public static class AudioSequencerExtensions
    {
        /// <summary>
        /// Throws unless playing. Before the first channel exists, it waits for the first Playing
        /// event and fades that channel.
        /// </summary>
        public static async Task FadeIn(this AudioSequencer seq, TimeSpan duration, float volume, CancellationToken ct)
        {
            if (!seq.IsPlaying)
            {
                throw new InvalidOperationException();
            }

            if (seq.CurrentChannel == null)
            {
                var e = await TaskRxInterop.ToFirstTask(seq.Playing, ct);
                await AudioChannelExtensions.FadeIn(e.AudioChannel, duration, volume, ct);
            }
            else
            {
                await AudioChannelExtensions.FadeIn(seq.CurrentChannel, duration, volume, ct);
            }
        }

        /// <summary>
        /// Does nothing when not playing; otherwise it fades the current channel or the first one
        /// announced.
        /// </summary>
        public static async Task FadeOut(this AudioSequencer seq, TimeSpan duration, CancellationToken ct)
        {
            if (seq.IsPlaying)
            {
                if (seq.CurrentChannel == null)
                {
                    var e = await TaskRxInterop.ToFirstTask(seq.Playing, ct);
                    await AudioChannelExtensions.FadeOut(e.AudioChannel, duration, ct);
                }
                else
                {
                    await AudioChannelExtensions.FadeOut(seq.CurrentChannel, duration, ct);
                }
            }
        }
    }
}
