using System.Linq;
using GeneratedCommon.Definitions;
using GeneratedCommon.Dependency;
using GeneratedCommon.Repository;
using WelneLio.Inventories;

namespace BrateVo.DotRike.Game.Children
{
    public class DungeonModel : ChildModelBase
    {
        /// <summary>
        /// Brings the dungeon records of an older save up to the current version: saves before version 1
        /// kept one record per run, now one per dungeon with its deepest floor.
        /// Returns whether anything changed.
        /// </summary>
        internal bool UpdateDungeonRecords(SyncRepository repository, int currentSaveDataVersion)
        {
            if (repository.Version.Item >= currentSaveDataVersion)
            {
                return false;
            }

            var records = repository.DungeonRecords.Items
                .GroupBy(x => x.DungeonMasterId)
                .Select(x => new DungeonRecord(x.Key, x.Max(y => y.MaxFloor)))
                .ToArray();
            repository.ChangeImmediate(new[]
            {
                new SyncDifferenceItem("DungeonRecords", InventoryItemChangedArg.Reset(records)),
            });
            repository.SetVersion(currentSaveDataVersion);
            return true;
        }
    }
}
