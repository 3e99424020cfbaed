/*
 * Works out whether expeditions are unlocked by comparing dungeon records with a floor threshold
 * from master data. It also changes the ticket count through the parent's repository and saves
 * after each change.
 */
using System;
using System.Linq;
using GeneratedCommon.Repository;
using WelneLio.Inventories;

namespace BrateVo.DotRike.Game.Children
{
    /// <summary>
    /// 遠征。いずれかのダンジョンで解放階層まで到達すると解放される。
    /// </summary>
    public class ExpeditionModel : ChildModelBase
    {
        public bool IsUnlocked { get; private set; }

        public INotifyItemChangedItem<int> ExpeditionTicket => Parent.Repository.ExpeditionTicket;

        public void UpdateUnlockState()
        {
            var floor = Parent.Masters.DungeonSettingMaster.ExpeditionUnlockFloor;
            // IsUnlocked is set only here, so it stays stale until this is called again; with a
            // threshold of 10, a record of 12 unlocks.
            IsUnlocked = Parent.Repository.DungeonRecords.Items.Any(x => x.MaxFloor >= floor);
        }

        public void AddExpeditionTicket(int count)
        {
            // Clamps at zero: 3 tickets plus -5 stores 0.
            var after = Math.Max(0, ExpeditionTicket.Item + count);
            Parent.Repository.ChangeImmediate(new[]
            {
                new SyncDifferenceItem("ExpeditionTicket", InventoryItemChangedArg.Update(after)),
            });
            Parent.SaveSyncResult();
        }
    }
}
