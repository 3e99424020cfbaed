/*
 * Pairs a SyncResult save snapshot with the time it was created and carries no behavior of its
 * own.
 */
using System;
using GeneratedCommon.Dependency;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// 復元用に書き出すセーブデータ
    /// </summary>
    public class Backup
    {
        public DateTime CreatedAt { get; set; }
        public SyncResult SyncResult { get; set; }
    }
}
