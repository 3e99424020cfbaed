using System.Collections.Generic;
using System.Linq;
using GeneratedCommon.Definitions;
using GeneratedCommon.Repository;
using WelneLio.Inventories;

namespace BrateVo.DotRike.Game.Children
{
    /// <summary>
    /// The gallery lists every item master the player has ever held.
    /// </summary>
    public class GalleryModel : ChildModelBase
    {
        /// <summary>
        /// The item masters among these that the gallery does not have yet.
        /// </summary>
        public Id[] CreateGalleryAchievementItems(IEnumerable<int> itemMasterIds)
        {
            var acquired = Parent.Repository.AcquiredItemIds;
            return itemMasterIds.Distinct()
                .Where(x => acquired.GetItem(x.ToIdentity()) == null)
                .Select(x => new Id(x))
                .ToArray();
        }

        public IEnumerable<SyncDifferenceItem> GetGalleryAchievementSyncDifferenceItems(Id[] achievementItems)
        {
            return achievementItems.Select(x => new SyncDifferenceItem("AcquiredItemIds", InventoryItemChangedArg.Add(x)));
        }
    }
}
