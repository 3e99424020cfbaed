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

    /// <summary>
    /// Xorshift32: the same seed gives the same numbers on every runtime.
    /// </summary>
    public class XorShiftRandom : RandomBase
    {
        private uint _state;

        public XorShiftRandom(uint seed)
        {
            _state = seed == 0 ? 2463534242u : seed;
        }

        public override int Next(int maxValue)
        {
            _state ^= _state << 13;
            _state ^= _state >> 17;
            _state ^= _state << 5;
            return (int)(_state % (uint)maxValue);
        }
    }
}
