/*
 * A serializable save snapshot with one property per SyncRepository member, where any array may be
 * null. After loading, SetRepository links baggage items, storehouse items and equipped headgear
 * to their masters, so code that reads ItemMaster, such as ItemComparer, works. The masters must
 * be loaded before that call.
 */
using System.Linq;
using GeneratedCommon.Definitions;
using OcRx;

namespace GeneratedCommon.Dependency
{
    /// <summary>
    /// 保存用のセーブデータ
    /// </summary>
    public class SyncResult
    {
        public int Version { get; set; }
        public int Gold { get; set; }
        public int? Medal { get; set; }
        public int ExpeditionTicket { get; set; }
        public bool IsAcquiredBread { get; set; }
        public Item[] BaggageItems { get; set; }
        public Item[] StorehouseItems { get; set; }
        public Id[] EquippedItemIds { get; set; }
        public EquippedHeadgear[] EquippedHeadgears { get; set; }
        public Id[] AcquiredItemIds { get; set; }
        public Id[] PurchasedShopMasterIds { get; set; }
        public Id[] PurchasedExtendStorehouseCapacityProductMasterIds { get; set; }
        public DungeonRecord[] DungeonRecords { get; set; }

        /// <summary>
        /// アイテムと頭装備をマスターに紐付ける
        /// </summary>
        public void SetRepository(MasterRepository masters)
        {
            // Throws KeyNotFoundException at the first unknown master id and leaves the items
            // before it linked.
            foreach (var item in BaggageItems.EmptyIfNull().Concat(StorehouseItems.EmptyIfNull()))
            {
                item.SetRepository(masters);
            }
            foreach (var headgear in EquippedHeadgears.EmptyIfNull())
            {
                headgear.SetRepository(masters);
            }
        }
    }
}
