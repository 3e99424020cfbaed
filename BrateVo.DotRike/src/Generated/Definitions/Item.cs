/*
 * Defines inventory entries and records, with each IIdentifiable type choosing its inventory key:
 * Item uses its own Id, EquippedHeadgear its character and DungeonRecord its dungeon. RewardItem
 * has no identity. Master references are marked JsonIgnore and stay null after deserialization
 * until SetRepository is called.
 */
using GeneratedCommon.Dependency;
using Newtonsoft.Json;
using WelneLio.Inventories;

namespace GeneratedCommon.Definitions
{
    /// <summary>
    /// 所持アイテム。Value は矢なら本数、それ以外はアイテム固有の数値。
    /// </summary>
    public class Item : IIdentifiable
    {
        /// <summary>
        /// This is the inventory identity and is separate from ItemMasterId, so several items may
        /// share one master.
        /// </summary>
        public int Id { get; }
        public int ItemMasterId { get; }
        /// <summary>
        /// The only property that can change after construction.
        /// </summary>
        public int Value { get; set; }
        public int[] BonusAbility { get; }
        public bool IsCursed { get; }

        [JsonIgnore]
        public ItemMaster ItemMaster { get; private set; }

        public Item(int id, int itemMasterId, int value, int[] bonusAbility = null, bool isCursed = false)
        {
            Id = id;
            ItemMasterId = itemMasterId;
            Value = value;
            // Null when not given; no empty array is put in its place.
            BonusAbility = bonusAbility;
            IsCursed = isCursed;
        }

        Identity IIdentifiable.Id => Id.ToIdentity();

        public void SetRepository(MasterRepository masters)
        {
            // Throws KeyNotFoundException when ItemMasterId is not among the loaded masters.
            ItemMaster = masters.GetItem(ItemMasterId);
        }
    }

    /// <summary>
    /// キャラクターの頭装備。キャラクターごとに1つ。
    /// </summary>
    public class EquippedHeadgear : IIdentifiable
    {
        public int CharacterMasterId { get; }
        public int ItemMasterId { get; }

        [JsonIgnore]
        public ItemMaster ItemMaster { get; private set; }

        public EquippedHeadgear(int characterMasterId, int itemMasterId)
        {
            CharacterMasterId = characterMasterId;
            ItemMasterId = itemMasterId;
        }

        /// <summary>
        /// Keyed by the character rather than the item, so the headgear's item id is not its
        /// identity.
        /// </summary>
        Identity IIdentifiable.Id => CharacterMasterId.ToIdentity();

        public void SetRepository(MasterRepository masters)
        {
            ItemMaster = masters.GetItem(ItemMasterId);
        }
    }

    /// <summary>
    /// 報酬アイテム。ゴールド・チケット・メダルは Value が量、それ以外は Value を値に持つアイテム1つ。
    /// </summary>
    public class RewardItem
    {
        public int ItemMasterId { get; }
        public int Value { get; }

        [JsonIgnore]
        public ItemMaster ItemMaster { get; private set; }

        public RewardItem(int itemMasterId, int value)
        {
            ItemMasterId = itemMasterId;
            Value = value;
        }

        /// <summary>
        /// ShopMaster.SetRepository calls this for each of its rewards.
        /// </summary>
        public void SetRepository(MasterRepository masters)
        {
            ItemMaster = masters.GetItem(ItemMasterId);
        }
    }

    /// <summary>
    /// ダンジョンの最高到達階層
    /// </summary>
    public class DungeonRecord : IIdentifiable
    {
        public int DungeonMasterId { get; }
        public int MaxFloor { get; }

        public DungeonRecord(int dungeonMasterId, int maxFloor)
        {
            DungeonMasterId = dungeonMasterId;
            MaxFloor = maxFloor;
        }

        /// <summary>
        /// Keyed by dungeon; DungeonModel's upgrade merges older records down to one per dungeon to
        /// fit this key.
        /// </summary>
        Identity IIdentifiable.Id => DungeonMasterId.ToIdentity();
    }

    public enum ItemStorageType
    {
        Baggage,
        Storehouse,
    }
}
