using System.Collections.Generic;

namespace WelneLio.Audio
{
    /// <summary>
    /// Creates the channels that play audio data and keeps those created.
    /// </summary>
    public class AudioEngine
    {
        private readonly List<AudioChannel> _channels = new List<AudioChannel>();

        public IEnumerable<AudioChannel> Channels => _channels;

        public AudioChannel CreateChannel(AudioCategory category)
        {
            var channel = new AudioChannel(category);
            _channels.Add(channel);
            return channel;
        }
    }
}
