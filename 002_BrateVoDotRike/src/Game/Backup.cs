using System;
using GeneratedCommon.Dependency;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// The player's save data handed out to be restored elsewhere.
    /// </summary>
    public class Backup
    {
        public DateTime CreatedAt { get; set; }
        public SyncResult SyncResult { get; set; }
    }
}
