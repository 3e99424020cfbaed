using GeneratedCommon.Definitions;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// A dungeon left in the middle: where the player was and what they carried.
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
    /// Interruption data written by hand for debugging, with the seed to start the floor from.
    /// </summary>
    public class DebugDungeonInterruptionData : DungeonInterruptionData
    {
        public uint Seed { get; set; }
    }

    /// <summary>
    /// A dungeon run to replay: its seed and the player's inputs.
    /// </summary>
    public class DungeonReplayData
    {
        public int DungeonMasterId { get; set; }
        public uint Seed { get; set; }
        public int[] Inputs { get; set; }
    }

    /// <summary>
    /// A replay left in the middle: which replay and how far.
    /// </summary>
    public class DungeonReplayInterruptionData
    {
        public string ReplayFileNamePrefix { get; set; }
        public int InputIndex { get; set; }
    }

    /// <summary>
    /// How a dungeon run ended, kept until the player is back home.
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
