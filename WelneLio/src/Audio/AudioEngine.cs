namespace WelneLio.Audio
{
    /// <summary>
    /// Creates the channels that play audio data.
    /// </summary>
    public class AudioEngine
    {
        public AudioChannel CreateChannel(AudioCategory category)
        {
            return new AudioChannel(category);
        }
    }
}
