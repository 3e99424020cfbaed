/*
 * Compare tries each key in turn and stops at the first nonzero result. The last key, Id,
 * separates any two items whose Ids differ. Both items need ItemMaster set, because Order is read
 * through it.
 */
using System.Collections.Generic;

namespace GeneratedCommon.Definitions
{
    /// <summary>
    /// アイテムの並び順。装備中、マスターの Order、ItemMasterId、Value の大きい順、Id の小さい順。
    /// </summary>
    public class ItemComparer : IComparer<Item>
    {
        private readonly HashSet<int> _equippedItemIds;

        public ItemComparer() : this(new int[0])
        {
        }

        public ItemComparer(int[] equippedItemIds)
        {
            _equippedItemIds = new HashSet<int>(equippedItemIds);
        }

        public int Compare(Item x, Item y)
        {
            // The arguments are swapped so equipped items sort first: if x is equipped and y is
            // not, false.CompareTo(true) gives -1 and x comes first.
            var c = _equippedItemIds.Contains(y.Id).CompareTo(_equippedItemIds.Contains(x.Id));
            if (c == 0)
            {
                c = x.ItemMaster.Order.CompareTo(y.ItemMaster.Order);
            }
            if (c == 0)
            {
                c = x.ItemMasterId.CompareTo(y.ItemMasterId);
            }
            if (c == 0)
            {
                c = y.Value.CompareTo(x.Value);
            }
            if (c == 0)
            {
                c = x.Id.CompareTo(y.Id);
            }
            return c;
        }
    }
}
