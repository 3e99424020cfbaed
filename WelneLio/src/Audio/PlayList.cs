/*
 * Mutable playlist whose IPlayList.Tracks enumerates the same list that callers add to, so later
 * additions show through. The parameterless constructor uses AudioCategories.Default. Equals
 * compares only Name and Category.
 */
using System.Collections.Generic;

namespace WelneLio.Audio
{
    public class PlayList : IPlayList
    {
        private List<ITrack> _tracks = new List<ITrack>();

        public string Name { get; set; }

        public AudioCategory Category { get; }

        public IList<ITrack> Tracks { get => _tracks; }
        IEnumerable<ITrack> IPlayList.Tracks { get => Tracks; }

        public PlayList() : this(AudioCategories.Default) { }
        public PlayList(AudioCategory category)
        {
            Category = category;
        }

        public bool Equals(IPlayList value) => (Name == value.Name) && (Category == value.Category);
    }
}
