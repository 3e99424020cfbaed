/*
 * Keeps the player's live state in five single-value holders and eight notifying inventories.
 * Every write in the shown code goes through ChangeImmediate. Each change names a member, and a
 * table built in the constructor maps that name to the holder's Update or the inventory's Apply.
 * Reset loads a whole SyncResult with one change per member, and ToSyncResult copies every current
 * value into a new SyncResult, so the two cover the same thirteen members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeneratedCommon.Definitions;
using GeneratedCommon.Repository;
using OcRx;
using WelneLio.Inventories;

namespace GeneratedCommon.Dependency
{
    /// <summary>
    /// プレイヤーのインベントリと値。変更はメンバー名を持つ SyncDifferenceItem で行う。
    /// </summary>
    public class SyncRepository
    {
        /// <summary>
        /// Values before the first Reset or change: 0 for the ints, null for Medal and false for
        /// IsAcquiredBread.
        /// </summary>
        private readonly ItemHolder<int> _version = new ItemHolder<int>(0, false);
        private readonly ItemHolder<int> _gold = new ItemHolder<int>(0, false);
        private readonly ItemHolder<int?> _medal = new ItemHolder<int?>(null, false);
        private readonly ItemHolder<int> _expeditionTicket = new ItemHolder<int>(0, false);
        private readonly ItemHolder<bool> _isAcquiredBread = new ItemHolder<bool>(false, false);
        private readonly NotifyItemChangedInventory<Item> _baggageItems = new NotifyItemChangedInventory<Item>();
        private readonly NotifyItemChangedInventory<Item> _storehouseItems = new NotifyItemChangedInventory<Item>();
        private readonly NotifyItemChangedInventory<Id> _equippedItemIds = new NotifyItemChangedInventory<Id>();
        private readonly NotifyItemChangedInventory<EquippedHeadgear> _equippedHeadgears = new NotifyItemChangedInventory<EquippedHeadgear>();
        /// <summary>
        /// GalleryModel adds item master ids here, not item instance ids.
        /// </summary>
        private readonly NotifyItemChangedInventory<Id> _acquiredItemIds = new NotifyItemChangedInventory<Id>();
        private readonly NotifyItemChangedInventory<Id> _purchasedShopMasterIds = new NotifyItemChangedInventory<Id>();
        private readonly NotifyItemChangedInventory<Id> _purchasedExtendStorehouseCapacityProductMasterIds = new NotifyItemChangedInventory<Id>();
        /// <summary>
        /// DungeonModel replaces this inventory with one Reset change when upgrading a save.
        /// </summary>
        private readonly NotifyItemChangedInventory<DungeonRecord> _dungeonRecords = new NotifyItemChangedInventory<DungeonRecord>();

        /// <summary>
        /// Keys come from nameof on the public properties, so name strings written elsewhere, such
        /// as "DungeonRecords" or "ExpeditionTicket", must match them exactly.
        /// </summary>
        private readonly Dictionary<string, Action<InventoryItemChangedArg>> _members;

        public SyncRepository()
        {
            _members = new Dictionary<string, Action<InventoryItemChangedArg>>
            {
                { nameof(Version), Apply(_version) },
                { nameof(Gold), Apply(_gold) },
                { nameof(Medal), Apply(_medal) },
                { nameof(ExpeditionTicket), Apply(_expeditionTicket) },
                { nameof(IsAcquiredBread), Apply(_isAcquiredBread) },
                { nameof(BaggageItems), _baggageItems.Apply },
                { nameof(StorehouseItems), _storehouseItems.Apply },
                { nameof(EquippedItemIds), _equippedItemIds.Apply },
                { nameof(EquippedHeadgears), _equippedHeadgears.Apply },
                { nameof(AcquiredItemIds), _acquiredItemIds.Apply },
                { nameof(PurchasedShopMasterIds), _purchasedShopMasterIds.Apply },
                { nameof(PurchasedExtendStorehouseCapacityProductMasterIds), _purchasedExtendStorehouseCapacityProductMasterIds.Apply },
                { nameof(DungeonRecords), _dungeonRecords.Apply },
            };
        }

        /// <summary>
        /// Casts arg.Item to the holder's type, so an Update for Gold must carry an int and one for
        /// Medal an int? or null.
        /// </summary>
        private static Action<InventoryItemChangedArg> Apply<T>(ItemHolder<T> holder) => arg => holder.Update((T)arg.Item, false);

        public INotifyItemChangedItem<int> Version => _version;
        public INotifyItemChangedItem<int> Gold => _gold;
        public INotifyItemChangedItem<int?> Medal => _medal;
        public INotifyItemChangedItem<int> ExpeditionTicket => _expeditionTicket;
        public INotifyItemChangedItem<bool> IsAcquiredBread => _isAcquiredBread;
        public INotifyItemChangedInventory<Item> BaggageItems => _baggageItems;
        public INotifyItemChangedInventory<Item> StorehouseItems => _storehouseItems;
        public INotifyItemChangedInventory<Id> EquippedItemIds => _equippedItemIds;
        public INotifyItemChangedInventory<EquippedHeadgear> EquippedHeadgears => _equippedHeadgears;
        public INotifyItemChangedInventory<Id> AcquiredItemIds => _acquiredItemIds;
        public INotifyItemChangedInventory<Id> PurchasedShopMasterIds => _purchasedShopMasterIds;
        public INotifyItemChangedInventory<Id> PurchasedExtendStorehouseCapacityProductMasterIds => _purchasedExtendStorehouseCapacityProductMasterIds;
        public INotifyItemChangedInventory<DungeonRecord> DungeonRecords => _dungeonRecords;

        /// <summary>
        /// 各変更を順に、名前が一致するメンバーへ適用する
        /// </summary>
        public void ChangeImmediate(IEnumerable<SyncDifferenceItem> items)
        {
            // There is no rollback: if a later name is unknown, the earlier changes in the same
            // batch stay applied.
            foreach (var item in items)
            {
                // Example: "Golds" is not a key and throws ArgumentException.
                if (!_members.TryGetValue(item.Name, out var apply))
                {
                    throw new ArgumentException("SyncRepository has no member " + item.Name + ".");
                }
                apply(item.Arg);
            }
        }

        /// <summary>
        /// Overwrites all thirteen members, Version included, in one batch. Inventories receive
        /// Reset changes and single values receive Update changes, and each collection is passed
        /// through EmptyIfNull first.
        /// </summary>
        public void Reset(SyncResult sync)
        {
            ChangeImmediate(new[]
            {
                new SyncDifferenceItem(nameof(Version), InventoryItemChangedArg.Update(sync.Version)),
                new SyncDifferenceItem(nameof(Gold), InventoryItemChangedArg.Update(sync.Gold)),
                new SyncDifferenceItem(nameof(Medal), InventoryItemChangedArg.Update(sync.Medal)),
                new SyncDifferenceItem(nameof(ExpeditionTicket), InventoryItemChangedArg.Update(sync.ExpeditionTicket)),
                new SyncDifferenceItem(nameof(IsAcquiredBread), InventoryItemChangedArg.Update(sync.IsAcquiredBread)),
                new SyncDifferenceItem(nameof(BaggageItems), InventoryItemChangedArg.Reset(sync.BaggageItems.EmptyIfNull())),
                new SyncDifferenceItem(nameof(StorehouseItems), InventoryItemChangedArg.Reset(sync.StorehouseItems.EmptyIfNull())),
                new SyncDifferenceItem(nameof(EquippedItemIds), InventoryItemChangedArg.Reset(sync.EquippedItemIds.EmptyIfNull())),
                new SyncDifferenceItem(nameof(EquippedHeadgears), InventoryItemChangedArg.Reset(sync.EquippedHeadgears.EmptyIfNull())),
                new SyncDifferenceItem(nameof(AcquiredItemIds), InventoryItemChangedArg.Reset(sync.AcquiredItemIds.EmptyIfNull())),
                new SyncDifferenceItem(nameof(PurchasedShopMasterIds), InventoryItemChangedArg.Reset(sync.PurchasedShopMasterIds.EmptyIfNull())),
                new SyncDifferenceItem(nameof(PurchasedExtendStorehouseCapacityProductMasterIds), InventoryItemChangedArg.Reset(sync.PurchasedExtendStorehouseCapacityProductMasterIds.EmptyIfNull())),
                new SyncDifferenceItem(nameof(DungeonRecords), InventoryItemChangedArg.Reset(sync.DungeonRecords.EmptyIfNull())),
            });
        }

        /// <summary>
        /// Uses the same name table as every other write instead of touching the holder directly.
        /// </summary>
        public void SetVersion(int version)
        {
            ChangeImmediate(new[] { new SyncDifferenceItem(nameof(Version), InventoryItemChangedArg.Update(version)) });
        }

        /// <summary>
        /// ToArray copies each inventory into a new array, so later additions or removals do not
        /// change the arrays in the returned SyncResult.
        /// </summary>
        public SyncResult ToSyncResult()
        {
            return new SyncResult
            {
                Version = Version.Item,
                Gold = Gold.Item,
                Medal = Medal.Item,
                ExpeditionTicket = ExpeditionTicket.Item,
                IsAcquiredBread = IsAcquiredBread.Item,
                BaggageItems = BaggageItems.Items.ToArray(),
                StorehouseItems = StorehouseItems.Items.ToArray(),
                EquippedItemIds = EquippedItemIds.Items.ToArray(),
                EquippedHeadgears = EquippedHeadgears.Items.ToArray(),
                AcquiredItemIds = AcquiredItemIds.Items.ToArray(),
                PurchasedShopMasterIds = PurchasedShopMasterIds.Items.ToArray(),
                PurchasedExtendStorehouseCapacityProductMasterIds = PurchasedExtendStorehouseCapacityProductMasterIds.Items.ToArray(),
                DungeonRecords = DungeonRecords.Items.ToArray(),
            };
        }
    }
}
