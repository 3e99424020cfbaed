/*
 * Event data carrying the AudioChannel that an event is about.
 */
using System;

namespace WelneLio.Audio
{
    public class AudioSequencerEventArgs : EventArgs
    {
        public AudioChannel AudioChannel { get; }

        public AudioSequencerEventArgs(AudioChannel audioChannel)
        {
            AudioChannel = audioChannel;
        }
    }
}
