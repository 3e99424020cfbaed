namespace WelneLio.Audio
{
    /// <summary>
    /// Groups playlists and channels; categories compare by reference.
    /// </summary>
    public class AudioCategory
    {
        public string Name { get; }

        public AudioCategory(string name)
        {
            Name = name;
        }
    }

    public static class AudioCategories
    {
        public static readonly AudioCategory Default = new AudioCategory("Default");
    }
}
