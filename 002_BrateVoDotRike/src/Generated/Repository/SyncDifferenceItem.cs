using WelneLio.Inventories;

namespace GeneratedCommon.Repository
{
    /// <summary>
    /// One change to the member of SyncRepository that has this name.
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
