/*
 * Random in-place reordering of arrays, driven by a caller-supplied RandomBase so that the same
 * generator state gives the same order.
 */
using WelneLio.Randoms;

namespace BrateVo.DotRike
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Shuffles the array in place
        /// </summary>
        public static void Shuffle<T>(this T[] ary, RandomBase random)
        {
            for (var i = 0; i < ary.Length; i++)
            {
                // The draw is offset by i, so slot i swaps with a slot at or after it. For
                // example, with length 5 and i 2, the index is 2 + Next(3).
                var index = i + random.Next(ary.Length - i);
                var tmp = ary[i];
                ary[i] = ary[index];
                ary[index] = tmp;
            }
        }

        /// <summary>
        /// Runs the same shuffle and returns the same array, so the call can be chained. No copy is
        /// made.
        /// </summary>
        public static T[] InplaceShuffle<T>(this T[] ary, RandomBase random)
        {
            Shuffle(ary, random);
            return ary;
        }
    }
}
