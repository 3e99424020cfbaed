using System;

namespace WelneLio.Audio
{
    /// <summary>
    /// A loaded track: the track settings and the length of one play.
    /// </summary>
    public class AudioData
    {
        public ITrack Track { get; }
        public TimeSpan Length { get; }

        public AudioData(ITrack track, TimeSpan length)
        {
            Track = track;
            Length = length;
        }
    }
}
