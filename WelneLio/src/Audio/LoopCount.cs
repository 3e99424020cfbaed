/*
 * Holds how many times a track repeats, with zero meaning infinite. The public constructor rejects
 * counts below 1, so only Infinity carries zero.
 */
using System;

namespace WelneLio.Audio
{
    public class LoopCount
    {
        public static readonly LoopCount Once = new LoopCount();
        public static readonly LoopCount Infinity = new LoopCount() { Count = 0 };

        public int Count { get; private set; }

        public bool IsInfinity => Count == 0;

        public LoopCount() : this(1) { }
        public LoopCount(int count)
        {
            Count = count;
            if (count < 1) throw new ArgumentOutOfRangeException(nameof(count));
        }
    }
}
