/*
 * Describes a track's playback settings; AudioSequencer reads Interval and LoopCount to time the
 * following track.
 */
using System;

namespace WelneLio.Audio
{
    public enum StorageType
    {
        InMemory,
        Streaming,
    }

    public interface ITrack
    {
        string Name { get; }
        float Volume { get; }
        TimeSpan Interval { get; }
        LoopCount LoopCount { get; }
        StorageType StorageType { get; }
        int Priority { get; }
    }
}
