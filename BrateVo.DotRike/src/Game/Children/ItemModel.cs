/*
 * Manages the player's items: equipment, baggage, storehouse, headgear, gold, medals and the
 * one-time bread item, all kept in the shared sync repository. Each change is built as a batch of
 * SyncDifferenceItem entries, applied with Repository.ChangeImmediate and then persisted with
 * Parent.SaveSyncResult. Most writes replace a whole inventory with a new array, so callers read
 * current items, derive a new list and hand it to a Reset method. Item ids are numbered from
 * GetMaxItemId across baggage and storehouse, so new items never reuse a held id. Initialize wires
 * repository change streams to a subject that republishes whether bread can be acquired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GeneratedCommon.Definitions;
using GeneratedCommon.Dependency;
using GeneratedCommon.Repository;
using WelneLio.Inventories;
using OcRx;

namespace BrateVo.DotRike.Game.Children
{
    public class ItemModel : ChildModelBase
    {
        /// <summary>
        /// Upper clamp applied by AddGold; gold can never be stored above this value.
        /// </summary>
        public const int MaximumGoldValue = 999999999;

        private MasterRepository Masters => Parent.Masters;
        private SyncRepository Repository => Parent.Repository;

        public INotifyItemChangedInventory<Id> EquippedItemIds => Repository.EquippedItemIds;
        public INotifyItemChangedInventory<Item> BaggageItems => Repository.BaggageItems;
        public INotifyItemChangedInventory<Item> StorehouseItems => Repository.StorehouseItems;
        public INotifyItemChangedInventory<EquippedHeadgear> EquippedHeadgears => Repository.EquippedHeadgears;
        public INotifyItemChangedItem<int> Gold => Repository.Gold;
        /// <summary>
        /// The stored medal value is nullable; an unset value is exposed as 0 so AddMedal can add
        /// to it directly.
        /// </summary>
        public INotifyItemChangedItem<int> Medal => Repository.Medal.Select(x => x ?? 0);

        /// <summary>
        /// Base capacity from master data plus purchased extensions, e.g. a base of 100 with two
        /// purchased packs of 50 each gives 200.
        /// </summary>
        public int StorehouseCapacity => Parent.Masters.StorehouseSettingMaster.DefaultStorehouseCapacity +
                                         AdditionalStorehouseCapacity;

        /// <summary>
        /// Counts distinct purchased product ids, so a repeated id never adds capacity twice; the
        /// count is multiplied by the fixed per-pack increase.
        /// </summary>
        public int AdditionalStorehouseCapacity =>
            Parent.Repository.PurchasedExtendStorehouseCapacityProductMasterIds.Items
                .Distinct()
                .Count() * Parent.Masters.StorehouseSettingMaster.ExtendStorehouseCapacity;

        public ProductMaster ExtendStorehouseCapacityProductMaster
        {
            get
            {
                // Candidate packs keep master order, so the first unpurchased one in that order is
                // the one offered next.
                var productIds = Parent.Masters.StorehouseSettingMaster.ExtendStorehouseCapacityProductMaster.Select(x => new Id(x.Id));
                var except = productIds.Except(Parent.Repository.PurchasedExtendStorehouseCapacityProductMasterIds.Items.ToArray());
                // Returns null once every pack is purchased; callers must handle that case.
                return except.Any() ? Parent.Masters.GetProduct(except.First().Value) : null;
            }
        }

        // 購入可能な拡張パックが残っているか
        public bool CanExtendStorehouse =>
            Parent.Repository.PurchasedExtendStorehouseCapacityProductMasterIds.Items
                .Distinct()
                .Count() <
            Parent.Masters.StorehouseSettingMaster
                .ExtendStorehouseCapacityProductMaster.Count();

        /// <summary>
        /// Resolves each equipped id to its baggage item, so equipment is only looked up in
        /// baggage, not in the storehouse.
        /// </summary>
        public IEnumerable<Item> EquippedItems =>
            EquippedItemIds.Items.Select(x => BaggageItems.GetItem(x.Value.ToIdentity()));

        public Item EquippedWeapon => EquippedItems
            ?.FirstOrDefault(x => x.ItemMaster.Type == ItemCategoryType.WEAPON);

        public Item EquippedShield => EquippedItems
            ?.FirstOrDefault(x => x.ItemMaster.Type == ItemCategoryType.SHIELD);

        /// <summary>
        /// Full means the count has reached or passed the character's capacity, so a bag at exactly
        /// capacity already counts as full.
        /// </summary>
        public bool IsBaggageFull(int characterMasterId) =>
            BaggageItems.Items.Count() >= Parent.ShopModel.GetBaggageCapacity(characterMasterId);

        /// <summary>
        /// Returns the headgear of the first entry for this character, or null when the character
        /// wears none.
        /// </summary>
        public ItemMaster GetEquippedHeadgear(int characterMasterId)
        {
            foreach (var headgear in EquippedHeadgears.Items)
            {
                if (headgear.CharacterMasterId == characterMasterId)
                {
                    return headgear.ItemMaster;
                }
            }

            return null;
        }

        public IEnumerable<ItemMaster> GetHeadgearItems(int characterMasterId)
        {
            var character = Masters.GetCharacter(characterMasterId);
            // A character without headgear ids gets an empty sequence instead of reaching the
            // yield-based helper.
            if (character.HeadgearItemIds == null)
            {
                return Enumerable.Empty<ItemMaster>();
            }

            return GetHeadgearItems(character).ToArray().OrderBy(x => x.Order);
        }

        public IEnumerable<ItemMaster> GetHeadgearItemsForAllCharacters()
        {
            var list = new List<ItemMaster>();
            foreach(var character in Masters.Characters)
            {
                list.AddRange(GetHeadgearItems(character));
            }
            // Merges every character's owned headgear into one list ordered by the master Order
            // value.
            return list.OrderBy(x => x.Order);
        }

        /// <summary>
        /// Yields each headgear master the player owns, either because some purchased shop rewards
        /// it or because it is recorded as acquired; continue keeps an item from being yielded
        /// twice when both are true.
        /// </summary>
        private IEnumerable<ItemMaster> GetHeadgearItems(CharacterMaster characterMaster)
        {
            foreach (var itemMaster in characterMaster.HeadgearItemMasters)
            {
                //購入済みかクリア扱いのものを返す
                if (Repository.PurchasedShopMasterIds.Items.Any(x=>Parent.Masters.GetShop(x.Value).GetRewardItems().Select(y => y.ItemMasterId).Contains(itemMaster.Id)))
                {
                    yield return itemMaster;
                    continue;
                }

                // A lookup result equal to default means the item master was never acquired.
                if (Repository.AcquiredItemIds.GetItem(itemMaster.Id.ToIdentity()) != default)
                {
                    yield return itemMaster;
                    continue;
                }
            }

        }

        // === パンによる成長 === //
        // パン取得済みかどうか
        private bool IsAcquiredBread => Repository.IsAcquiredBread.Item;

        // パン取得可能か変化イベント
        private BehaviorSubject<bool> _canAcquisitionBreadChanged = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Backed by a BehaviorSubject, so a new subscriber receives the latest value at once;
        /// until one of the watched streams fires that value is the initial false.
        /// </summary>
        public IObservable<bool> CanAcquisitionBreadChanged => _canAcquisitionBreadChanged;

        protected override void Initialize()
        {
            base.Initialize();

            // The bread flag and both item containers feed CanAcquisitionBread, so a change to any
            // of them republishes the recomputed value.
            Repository.IsAcquiredBread.Changed.Subscribe(_ =>
            {
                _canAcquisitionBreadChanged.OnNext(CanAcquisitionBread);
            });

            Repository.BaggageItems.Changed.Subscribe(_ =>
            {
                _canAcquisitionBreadChanged.OnNext(CanAcquisitionBread);
            });

            Repository.StorehouseItems.Changed.Subscribe(_ =>
            {
                _canAcquisitionBreadChanged.OnNext(CanAcquisitionBread);
            });
        }
        // === ここまで === //

        public int GetMaxItemId()
        {
            // Returns the highest id across baggage and storehouse, or 0 when both are empty, so
            // new ids start at 1.
            var itemList = BaggageItems.Items.Concat(StorehouseItems.Items);
            return itemList.Any() ? itemList.Max(x => x.Id) : 0;
        }

        /// <summary>
        /// Toggles equipment: an already equipped item is taken off, otherwise it replaces any
        /// equipped baggage item of the same category, so each category holds at most one equipped
        /// item.
        /// </summary>
        public void Equip(Item item)
        {
            if (!item.ItemMaster.Type.CanEquip())
            {
                // Non-equippable items leave equipment untouched and nothing is saved.
                return;
            }

            var list = EquippedItemIds.Items.ToList();
            if (list.Contains((Id)item.Id))
            {
                list.Remove((Id)item.Id);
            }
            else
            {
                // Collects every baggage item of the same category; removing those ids from the
                // list unequips the previous one, e.g. equipping weapon 8 while weapon 5 is worn
                // leaves 8 and drops 5.
                var sameTypeItemIds = BaggageItems.Items.Where(x => x.ItemMaster.Type == item.ItemMaster.Type).Select(x => x.Id).ToArray();
                list.RemoveAll(x => sameTypeItemIds.Contains(x.Value));
                list.Add((Id)item.Id);
            }

            ResetEquipmentItemIds(list.Select(x => x.Value).ToArray());
            // ResetEquipmentItemIds does not save, so saving here is what persists the change.
            Parent.SaveSyncResult();
        }

        public void EquipHeadgear(int characterMasterId, int? itemMasterId)
        {
            // Keeps other characters' entries and drops this character's, so each character has at
            // most one headgear and a null itemMasterId just removes it.
            var list = Repository.EquippedHeadgears.Items.Where(x => x.CharacterMasterId != characterMasterId).ToList();

            if (itemMasterId != null)
            {
                var addItem = new EquippedHeadgear(characterMasterId, itemMasterId.Value);
                // The new entry gets the master repository before it is stored so its ItemMaster
                // can be resolved.
                addItem.SetRepository(Masters);
                list.Add(addItem);
            }

            Repository.ChangeImmediate(new SyncDifferenceItem[]
            {
                new SyncDifferenceItem("EquippedHeadgears", InventoryItemChangedArg.Reset(list)),
            });
            Parent.SaveSyncResult();
        }

        /// <summary>
        /// Replaces the whole equipped id list without saving; callers save afterwards or rely on a
        /// later Reset method that saves.
        /// </summary>
        public void ResetEquipmentItemIds(int[] ids)
        {
            Repository.ChangeImmediate(new SyncDifferenceItem[]
            {
                new SyncDifferenceItem(
                    "EquippedItemIds", InventoryItemChangedArg.Reset(ids.Select(x => new Id(x)))),
            });
        }

        // 装備品
        public bool TryGetCharacterMaster(int itemMasterId, out CharacterMaster characterMaster)
        {
            // The out value is null whenever false is returned.
            characterMaster = null;
            foreach (var master in Masters.Characters)
            {
                // Returns the first character whose headgear list contains the item master id.
                if (master.HeadgearItemIds != null && master.HeadgearItemIds.Contains(itemMasterId))
                {
                    characterMaster = master;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ダンジョンのプレイヤーのバックパックと装備情報を、自宅のバックパックと装備情報に置換する
        /// ダンジョンから帰還時に実行される
        /// </summary>
        /// <param name="dungeonPlayerEquippedItemIds">ダンジョンのプレイヤーの装備品のItemIdリスト</param>
        /// <param name="dungeonPlayerBaggages">ダンジョンのプレイヤーのバックパック</param>
        public void MovePlayerBaggageFromDungeonToHome(int[] dungeonPlayerEquippedItemIds, Item[] dungeonPlayerBaggages)
        {
            // Dungeon items are renumbered from the current highest home id, so none collides with
            // an item already held.
            var lastId = GetMaxItemId() + 1;

            List<Item> baggageItems = new List<Item>();

            List<int> equippedItemIds = new List<int>();
            foreach (var item in dungeonPlayerBaggages)
            {
                // Every field except the id is taken from the dungeon item.
                Item home_item = new Item(lastId, item.ItemMasterId, item.Value, item.BonusAbility /* no copy */, item.IsCursed);
                home_item.SetRepository(Masters);
                baggageItems.Add(home_item);

                //装備品の場合は装備情報に追加
                int equippedItemIndex = Array.IndexOf(dungeonPlayerEquippedItemIds, item.Id);
                // Equipment is translated by old id, e.g. with a home maximum of 40 and dungeon
                // items 3 and 7 with 7 equipped, the new ids are 41 and 42 and the equipped list
                // becomes just 42.
                if (equippedItemIndex != -1)
                {
                    equippedItemIds.Add(home_item.Id);
                }

                lastId++;
            }

            // Equipment is set before the baggage reset; the baggage reset is the step that saves
            // both.
            ResetEquipmentItemIds(equippedItemIds.ToArray());
            ResetBaggageItem(baggageItems.ToArray());
        }

        /// <summary>
        /// Replaces baggage with exactly the given items, in order.
        /// </summary>
        public void ResetBaggageItem(Item[] items)
        {
            foreach (var item in items)
            {
                // Each item is bound to the master repository so its ItemMaster resolves after it
                // is stored.
                item.SetRepository(Masters);
            }

            var list = new List<SyncDifferenceItem>();

            list.Add(new SyncDifferenceItem("BaggageItems",
                                                    InventoryItemChangedArg.Reset(items)));

            // Gallery achievements for the stored item masters go into the same batch, so the
            // inventory and gallery change together in one ChangeImmediate call.
            var galleryAchievements = Parent.GalleryModel.CreateGalleryAchievementItems(items.Select(x => x.ItemMasterId));
            list.AddRange(Parent.GalleryModel.GetGalleryAchievementSyncDifferenceItems(galleryAchievements));

            Repository.ChangeImmediate(list.ToArray());
            Parent.SaveSyncResult();
        }

        /// <summary>
        /// Appends the given items after the current baggage with their ids as given.
        /// </summary>
        public void AddBaggageItem(Item[] items)
        {
            var resultItems = BaggageItems.Items.Concat(items).ToArray();
            ResetBaggageItem(resultItems);
        }

        /// <summary>
        /// Same steps as ResetBaggageItem, applied to the storehouse.
        /// </summary>
        internal void ResetStorehouseItem(Item[] items)
        {
            foreach (var item in items)
            {
                item.SetRepository(Masters);
            }

            var list = new List<SyncDifferenceItem>();

            list.Add(new SyncDifferenceItem("StorehouseItems",
                                            InventoryItemChangedArg.Reset(items)));

            var galleryAchievements = Parent.GalleryModel.CreateGalleryAchievementItems(items.Select(x => x.ItemMasterId));
            list.AddRange(Parent.GalleryModel.GetGalleryAchievementSyncDifferenceItems(galleryAchievements));

            Repository.ChangeImmediate(list.ToArray());

            Parent.SaveSyncResult();
        }

        internal void AddStorehouseItem(IEnumerable<Item> items)
        {
            var resultItems = StorehouseItems.Items.Concat(items).ToArray();

            ResetStorehouseItem(resultItems);
        }

        internal void AddStorehouseItems(RewardItem[] rewards)
        {
            // New reward items are numbered sequentially after the highest held id.
            int nextItemId = Parent.ItemModel.GetMaxItemId() + 1;
            int goldValue = 0;
            int ticketCount = 0;
            int medalValue = 0;
            var itemList = new List<Item>();

            foreach (var reward in rewards)
            {
                //報酬とアイテムでそれぞれ加算してまとめ取得する
                switch (reward.ItemMaster.Type)
                {
                    case ItemCategoryType.GOLD:
                        goldValue += reward.Value;
                        break;

                    case ItemCategoryType.EXPEDITION_TICKET:
                        ticketCount += reward.Value;
                        break;

                    case ItemCategoryType.MEDAL:
                        medalValue += reward.Value;
                        break;

                    default:
                        itemList.Add(new Item(nextItemId++, reward.ItemMasterId, reward.Value, null));
                        break;
                }
            }

            // The storehouse is reset and saved even when no reward was an item.
            AddStorehouseItem(itemList);
            if (goldValue > 0)
            {
                AddGold(goldValue);
            }

            if (ticketCount > 0)
            {
                Parent.ExpeditionModel.AddExpeditionTicket(ticketCount);
            }

            if (medalValue > 0)
            {
                AddMedal(medalValue);
            }
        }

        // === パンによる成長 === //
        // 取得可能かどうか
        public bool CanAcquisitionBread
        {
            get
            {
                // Bread is available only once: after the acquired flag is set this stays false.
                if (IsAcquiredBread)
                {
                    return false;
                }

                var breadItemMaster = Masters.DungeonSettingMaster.BreadItemMaster;
                // Without a configured bread item master nothing can be acquired.
                if (breadItemMaster == null) { return false; }
                // Holding the bread item in baggage or the storehouse also blocks acquisition.
                if (BaggageItems.Items.Any(x => x.ItemMasterId == breadItemMaster.Id)) { return false; }
                if (StorehouseItems.Items.Any(x => x.ItemMasterId == breadItemMaster.Id)) { return false; }

                return true;
            }
        }

        // パン取得
        public bool AddBread(int characterMasterId)
        {
            // Fails without changes when the baggage is full or no bread item master exists.
            if (IsBaggageFull(characterMasterId)) { return false; }

            var breadItemMaster = Masters.DungeonSettingMaster.BreadItemMaster;
            if (breadItemMaster == null) { return false; }

            var list = new List<SyncDifferenceItem>();

            // パン使用フラグ更新
            list.Add(new SyncDifferenceItem("IsAcquiredBread",
                InventoryItemChangedArg.Update(true)));

            // The bread item gets the next free id and a Value of 0.
            var breadItem = new Item(
                Parent.ItemModel.GetMaxItemId() + 1, breadItemMaster.Id, 0);
            breadItem.SetRepository(Masters);
            list.Add(new SyncDifferenceItem(
                "BaggageItems", InventoryItemChangedArg.Add(breadItem)));

            var galleryAchievements = Parent.GalleryModel.CreateGalleryAchievementItems(new [] { breadItem.ItemMasterId });
            list.AddRange(Parent.GalleryModel.GetGalleryAchievementSyncDifferenceItems(galleryAchievements));
            Repository.ChangeImmediate(list.ToArray());
            Parent.SaveSyncResult();

            return true;
        }
        // === ここまで === //

        public void AddGold(int addGold)
        {
            // Clamps the sum to 0..MaximumGoldValue, e.g. 999999000 plus 5000 stores 999999999,
            // and a negative addGold larger than the balance stores 0.
            var after = Math.Max(0, Math.Min(Repository.Gold.Item + addGold, MaximumGoldValue));
            Repository.ChangeImmediate(
                new[]
                {
                    new SyncDifferenceItem("Gold", InventoryItemChangedArg.Update(after)),
                });
            Parent.SaveSyncResult();
        }

        public void AddMedal(int addMedal)
        {
            // Same clamp as gold, but the upper limit comes from the shop settings master; the
            // update is typed as int? to match the nullable stored field.
            var after = Math.Max(0, Math.Min(Medal.Item + addMedal, Masters.ShopSettingMaster.TotalMedalUpperLimit));
            Repository.ChangeImmediate(
                new[]
                {
                    new SyncDifferenceItem("Medal",
                                           InventoryItemChangedArg.Update<int?>(after)),
                });
            Parent.SaveSyncResult();
        }

        public void SellItem(params int[] ids)
        {
            // Sold items are unequipped first so no equipped id points at a removed item.
            var equippedIds = Repository.EquippedItemIds.Items.Select(x => x.Value).ToList();
            equippedIds.RemoveAll(x => ids.Contains(x));
            ResetEquipmentItemIds(equippedIds.ToArray());

            // The sale price is summed before either container is rebuilt, since the items are
            // gone afterwards; ids that match nothing add nothing.
            var addGold = Repository.BaggageItems.Items.Concat(Repository.StorehouseItems.Items)
                .ToArray()
                .Where(x => ids.Contains(x.Id))
                .Sum(x => x.ItemMaster.GetSellingPrice(x.Value));

            var baggages = BaggageItems.Items.ToList();
            baggages.RemoveAll(x => ids.Contains(x.Id));
            // Each container reset saves separately, and AddGold saves once more.
            ResetBaggageItem(baggages.ToArray());
            var storehouses = StorehouseItems.Items.ToList();
            storehouses.RemoveAll(x => ids.Contains(x.Id));
            ResetStorehouseItem(storehouses.ToArray());

            AddGold(addGold);
        }

        /// <summary>
        /// Rebuilds equipment, storehouse and baggage in that order; the storehouse and baggage
        /// resets each save.
        /// </summary>
        private void ResetItems(Item[] storehouseItems, Item[] baggageItems, Id[] equipmentItemIds)
        {
            ResetEquipmentItemIds(equipmentItemIds.Select(x => x.Value).ToArray());
            ResetStorehouseItem(storehouseItems);
            ResetBaggageItem(baggageItems);
        }

        public bool MoveToBaggage(int characterMasterId, params int[] ids)
        {
            var capacity = Parent.CharacterModel.GetBaggageCapacity(characterMasterId);
            // Capacity is checked against the number of requested ids, e.g. 18 held, capacity 20
            // and 3 ids gives 21, so the move is refused without any change.
            if (BaggageItems.Items.Count() + ids.Count() > capacity)
            {
                return false;
            }

            var removeItems = StorehouseItems.Items.Where(x => ids.Contains(x.Id)).ToArray();
            var left = StorehouseItems.Items.Where(x => !ids.Contains(x.Id)).ToArray();
            // Moved items go to the end of the baggage; equipment ids are passed through
            // unchanged.
            var appendBaggageItems = BaggageItems.Items.Concat(removeItems).ToArray();

            ResetItems(left, appendBaggageItems, EquippedItemIds.Items.ToArray());
            return true;
        }

        public bool MoveToStorehouse(params int[] ids)
        {
            var capacity = StorehouseCapacity;
            if (StorehouseItems.Items.Count() + ids.Count() > capacity)
            {
                return false;
            }

            // Items moved to the storehouse are unequipped, since equipment is only resolved from
            // baggage.
            var equippedIds = EquippedItemIds.Items.Where(x => !ids.Contains(x.Value)).ToArray();
            var removeItems = BaggageItems.Items.Where(x => ids.Contains(x.Id)).ToArray();
            var left = BaggageItems.Items.Where(x => !ids.Contains(x.Id)).ToArray();
            var appendStorehouseItems = StorehouseItems.Items.Concat(removeItems).ToArray();

            ResetItems(appendStorehouseItems, left, equippedIds);
            return true;
        }

        public void ExtendStorehouseCapacity(int productMasterId)
        {
            var id = new Id(productMasterId);
            // Buying a pack that is already recorded is ignored and nothing is saved.
            if (Repository.PurchasedExtendStorehouseCapacityProductMasterIds.Items.Contains(id))
            {
                return;
            }

            Repository.ChangeImmediate(new[]
            {
                    new SyncDifferenceItem(
                        "PurchasedExtendStorehouseCapacityProductMasterIds",
                        InventoryItemChangedArg.Add(id)),
            });
            Parent.SaveSyncResult();
        }

        /// <summary>
        /// Merges arrows of one item master into stacks of at most 99, in input order, changing
        /// Value on the given items themselves; a mixed or empty input is returned unchanged.
        /// </summary>
        private Item[] CompactArrows(IEnumerable<Item> arrowItems)
        {
            var items = EnumerableEx.EmptyIfNull(arrowItems).ToArray();
            if (items.Length == 0)
            {
                return items;
            }

            var head = items[0];
            if (!items.All(e => e.ItemMaster.Id == head.ItemMaster.Id))
            {
                return items;
            }

            var stack = new Stack<Item>();
            foreach (var e in items)
            {
                if (stack.Count == 0)
                {
                    stack.Push(e);
                    continue;
                }

                // Tops up the current stack, e.g. values 60, 60, 50 become 99 (60+39), then 71
                // (21+50); the last item drops to 0 and is discarded.
                if (stack.Peek().Value < 99)
                {
                    var remain = Math.Min(99 - stack.Peek().Value, e.Value);
                    stack.Peek().Value += remain;
                    e.Value -= remain;
                }

                if (e.Value > 0)
                {
                    stack.Push(e);
                }
            }

            // Reversing the stack restores push order, so the first item of each run stays first
            // and keeps its id.
            return stack.Reverse().ToArray();
        }

        /// <summary>
        /// Stable split that puts equipped items first while keeping order inside each group.
        /// </summary>
        private Item[] SortByEquipped(IEnumerable<Item> items, Predicate<Item> isEquippedItem)
        {
            var equippedItems = new List<Item>();
            var notEquippedItems = new List<Item>();
            foreach (var e in EnumerableEx.EmptyIfNull(items))
            {
                if (isEquippedItem(e))
                {
                    equippedItems.Add(e);
                }
                else
                {
                    notEquippedItems.Add(e);
                }
            }

            return equippedItems.Concat(notEquippedItems).ToArray();
        }

        /// <summary>
        /// Arrows are split off so they can be merged before the final ordering.
        /// </summary>
        private Tuple<Item[], Item[]> PartitionByArrow(IEnumerable<Item> items)
        {
            var arrowItems = new List<Item>();
            var notArrowItems = new List<Item>();
            foreach (var e in EnumerableEx.EmptyIfNull(items))
            {
                if (e.ItemMaster.Type == ItemCategoryType.ARROW)
                {
                    arrowItems.Add(e);
                }
                else
                {
                    notArrowItems.Add(e);
                }
            }

            return Tuple.Create(arrowItems.ToArray(), notArrowItems.ToArray());
        }

        public void Sort(ItemStorageType type)
        {
            switch (type)
            {
                case ItemStorageType.Baggage:
                {
                    var (arrowItems, notArrowItems) = PartitionByArrow(BaggageItems.Items);
                    var equippedItemIds = new HashSet<int>(EquippedItemIds.Items.Select(x => x.Value));
                    Predicate<Item> isEquipped = item => equippedItemIds.Contains(item.Id);
                    // Equipped arrows are placed first in their group, so they become the stack
                    // base that absorbs the others and keep their equipped id; ItemComparer gets
                    // the equipped ids to order the result.
                    var sorted = arrowItems.GroupBy(e => e.ItemMaster.Id)
                        .SelectMany(e => CompactArrows(SortByEquipped(e, isEquipped)))
                        .Concat(notArrowItems)
                        .OrderBy(e => e, new ItemComparer(equippedItemIds.ToArray()));
                    ResetBaggageItem(sorted.ToArray());
                }
                    break;

                case ItemStorageType.Storehouse:
                {
                    var (arrowItems, notArrowItems) = PartitionByArrow(StorehouseItems.Items);
                    // The storehouse has no equipment, so arrows are merged in their stored order
                    // and ItemComparer gets no equipped ids.
                    var sorted = arrowItems.GroupBy(e => e.ItemMaster.Id)
                        .SelectMany(e => CompactArrows(e))
                        .Concat(notArrowItems)
                        .OrderBy(e => e, new ItemComparer());
                    ResetStorehouseItem(sorted.ToArray());
                }
                    break;
            }
        }
    }
}
