namespace WelneLio.Randoms
{
    /// <summary>
    /// A source of random numbers that the game can seed and replay.
    /// </summary>
    public abstract class RandomBase
    {
        /// <summary>
        /// A number from 0 up to but not including maxValue.
        /// </summary>
        public abstract int Next(int maxValue);
    }
}
