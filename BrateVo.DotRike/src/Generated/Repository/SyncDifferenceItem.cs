/*
 * An immutable pair of a SyncRepository member name and the change to apply to it; ChangeImmediate
 * throws ArgumentException for a name it does not know.
 */
using WelneLio.Inventories;

namespace GeneratedCommon.Repository
{
    /// <summary>
    /// SyncRepository の Name のメンバーへの変更1件
    /// </summary>
    public class SyncDifferenceItem
    {
        public string Name { get; }
        public InventoryItemChangedArg Arg { get; }

        public SyncDifferenceItem(string name, InventoryItemChangedArg arg)
        {
            Name = name;
            Arg = arg;
        }
    }
}
