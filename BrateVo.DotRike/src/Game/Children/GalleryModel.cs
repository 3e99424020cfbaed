/*
 * Narrows item master ids to those not yet in the acquired-item inventory and turns them into Add
 * changes. Nothing here writes, so the caller must apply those changes.
 */
using System.Collections.Generic;
using System.Linq;
using GeneratedCommon.Definitions;
using GeneratedCommon.Repository;
using WelneLio.Inventories;

namespace BrateVo.DotRike.Game.Children
{
    /// <summary>
    /// ギャラリー。一度でも入手したアイテムを登録する。
    /// </summary>
    public class GalleryModel : ChildModelBase
    {
        /// <summary>
        /// 指定したアイテムマスターのうち、ギャラリーに未登録のものを返す
        /// </summary>
        public Id[] CreateGalleryAchievementItems(IEnumerable<int> itemMasterIds)
        {
            var acquired = Parent.Repository.AcquiredItemIds;
            // Example: ids 5, 5, 8 with 8 already acquired yield a single Id(5).
            return itemMasterIds.Distinct()
                .Where(x => acquired.GetItem(x.ToIdentity()) == null)
                .Select(x => new Id(x))
                .ToArray();
        }

        public IEnumerable<SyncDifferenceItem> GetGalleryAchievementSyncDifferenceItems(Id[] achievementItems)
        {
            // The Select is lazy and yields one Add per id only when enumerated.
            return achievementItems.Select(x => new SyncDifferenceItem("AcquiredItemIds", InventoryItemChangedArg.Add(x)));
        }
    }
}
