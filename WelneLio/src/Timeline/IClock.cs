/*
 * Declares timeline states, easing modes and a clock that exposes its current time as a TimeSpan.
 */
using System;

namespace WelneLio.Timeline
{
    public enum TimelineState
    {
        Stop,
        Playing,
        Pause,
    }

    public enum EasingMode
    {
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public interface IClock
    {
        TimeSpan CurrentTime { get; }
    }
}
