/*
 * Declares the EnsembleMode options and the playlist contract: a name, an AudioCategory and tracks
 * in play order.
 */
using System.Collections.Generic;

namespace WelneLio.Audio
{
    public enum EnsembleMode
    {
        None,
        Ignore,
        IgnoreInCategory,
        Replace,
        ReplaceInCategory,
        IgnoreOrReplaceInCategory,
    }

    public interface IPlayList
    {
        string Name { get; }
        AudioCategory Category { get; }

        IEnumerable<ITrack> Tracks { get; }
    }
}
