/*
 * Defines the shapes of master data read from JSON, plus a few small rules on them. Classes with a
 * SetRepository method turn stored ids into master references once all masters are parsed,
 * treating a null id array as empty. The resolved properties are marked JsonIgnore and stay null
 * until that call.
 */
using System.Collections.Generic;
using System.Linq;
using GeneratedCommon.Dependency;
using Newtonsoft.Json;

namespace GeneratedCommon.Definitions
{
    public enum ItemCategoryType
    {
        WEAPON,
        SHIELD,
        ARROW,
        RING,
        HEADGEAR,
        FOOD,
        GOLD,
        EXPEDITION_TICKET,
        MEDAL,
    }

    public static class ItemCategoryTypeExtensions
    {
        /// <summary>
        /// バックパックから装備するカテゴリかどうか。頭装備はキャラクターごとに装備するので含まない。
        /// </summary>
        public static bool CanEquip(this ItemCategoryType type)
        {
            // HEADGEAR, FOOD, GOLD, EXPEDITION_TICKET and MEDAL fall to default and return false.
            switch (type)
            {
                case ItemCategoryType.WEAPON:
                case ItemCategoryType.SHIELD:
                case ItemCategoryType.ARROW:
                case ItemCategoryType.RING:
                    return true;
                default:
                    return false;
            }
        }
    }

    public class ItemMaster
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ItemCategoryType Type { get; set; }
        /// <summary>
        /// ItemComparer uses this as its first key after equipped state, with smaller values first.
        /// </summary>
        public int Order { get; set; }
        public int SellingPrice { get; set; }

        /// <summary>
        /// 売値。矢は本数分、それ以外は1つ分。
        /// </summary>
        public int GetSellingPrice(int value)
        {
            // Example: a price of 5 with value 12 gives 60 for arrows but 5 for any other type.
            return Type == ItemCategoryType.ARROW ? SellingPrice * value : SellingPrice;
        }
    }

    public class CharacterMaster
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int BaggageCapacity { get; set; }
        public int[] HeadgearItemIds { get; set; }

        [JsonIgnore]
        public IEnumerable<ItemMaster> HeadgearItemMasters { get; private set; }

        internal void SetRepository(MasterRepository masters)
        {
            // ToArray resolves every id during loading, so an unknown headgear id throws
            // KeyNotFoundException at that point rather than on later enumeration.
            HeadgearItemMasters = (HeadgearItemIds ?? new int[0]).Select(masters.GetItem).ToArray();
        }
    }

    public class ProductMaster
    {
        public int Id { get; set; }
    }

    public class ShopMaster
    {
        public int Id { get; set; }
        public RewardItem[] RewardItems { get; set; }

        public IEnumerable<RewardItem> GetRewardItems()
        {
            // Never returns null, so SetRepository and other callers can enumerate the result
            // directly.
            return RewardItems ?? new RewardItem[0];
        }

        internal void SetRepository(MasterRepository masters)
        {
            foreach (var reward in GetRewardItems())
            {
                reward.SetRepository(masters);
            }
        }
    }

    public class StorehouseSettingMaster
    {
        public int DefaultStorehouseCapacity { get; set; }
        public int ExtendStorehouseCapacity { get; set; }
        public int[] ExtendStorehouseCapacityProductMasterIds { get; set; }

        [JsonIgnore]
        public IEnumerable<ProductMaster> ExtendStorehouseCapacityProductMaster { get; private set; }

        internal void SetRepository(MasterRepository masters)
        {
            // Resolves eagerly in the same way, through GetProduct.
            ExtendStorehouseCapacityProductMaster = (ExtendStorehouseCapacityProductMasterIds ?? new int[0]).Select(masters.GetProduct).ToArray();
        }
    }

    public class DungeonSettingMaster
    {
        public int? BreadItemMasterId { get; set; }
        /// <summary>
        /// ExpeditionModel unlocks expeditions when any dungeon record's MaxFloor is at least this
        /// value.
        /// </summary>
        public int ExpeditionUnlockFloor { get; set; }

        [JsonIgnore]
        public ItemMaster BreadItemMaster { get; private set; }

        internal void SetRepository(MasterRepository masters)
        {
            // A null id leaves BreadItemMaster null instead of throwing.
            BreadItemMaster = BreadItemMasterId == null ? null : masters.GetItem(BreadItemMasterId.Value);
        }
    }

    public class ShopSettingMaster
    {
        public int TotalMedalUpperLimit { get; set; }
    }
}
