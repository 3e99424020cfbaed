/*
 * Plain data holders for dungeon runs with no logic. They cover a snapshot for resuming an
 * interrupted run, a debug variant that fixes the floor's starting seed, and a replay made of a
 * seed plus a list of inputs. They also cover a resume point inside a replay file and the result
 * of a run. Item arrays here use the same Item type as the save data.
 */
using GeneratedCommon.Definitions;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// ダンジョン中断データ
    /// </summary>
    public class DungeonInterruptionData
    {
        public int DungeonMasterId { get; set; }
        public int Floor { get; set; }
        public int Turn { get; set; }
        public int[] EquippedItemIds { get; set; }
        public Item[] BaggageItems { get; set; }
    }

    /// <summary>
    /// デバッグ用の中断データ。階層開始時のシードを指定できる。
    /// </summary>
    public class DebugDungeonInterruptionData : DungeonInterruptionData
    {
        public uint Seed { get; set; }
    }

    /// <summary>
    /// ダンジョンのリプレイデータ。シードとプレイヤーの入力を持つ。
    /// </summary>
    public class DungeonReplayData
    {
        public int DungeonMasterId { get; set; }
        public uint Seed { get; set; }
        /// <summary>
        /// Together with Seed, these inputs are the only state a replay stores beyond the dungeon
        /// id.
        /// </summary>
        public int[] Inputs { get; set; }
    }

    /// <summary>
    /// リプレイ中断データ
    /// </summary>
    public class DungeonReplayInterruptionData
    {
        public string ReplayFileNamePrefix { get; set; }
        public int InputIndex { get; set; }
    }

    /// <summary>
    /// ダンジョンの結果データ。帰還するまで保持する。
    /// </summary>
    public class DungeonResultData
    {
        public int DungeonMasterId { get; set; }
        public int Floor { get; set; }
        public bool IsCleared { get; set; }
        public int[] EquippedItemIds { get; set; }
        public Item[] BaggageItems { get; set; }
    }
}
