/*
 * Upgrades an old save's dungeon records. When the stored version is below the current one, the
 * records are merged into one per dungeon that keeps its deepest floor. They are written back as a
 * single Reset change, and the version is raised so the upgrade runs only once. The method returns
 * whether anything changed.
 */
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
        /// セーブデータのバージョンが古い場合、ダンジョン記録をダンジョンごとの最高到達階層にまとめてバージョンを更新する。
        /// 更新した場合は true を返す。
        /// </summary>
        internal bool UpdateDungeonRecords(SyncRepository repository, int currentSaveDataVersion)
        {
            if (repository.Version.Item >= currentSaveDataVersion)
            {
                return false;
            }

            // Example: records (1,3), (1,7) and (2,5) become (1,7) and (2,5).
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
