/*
 * Saves, reads, checks and deletes a single replay-interruption file through SaveDataStorage
 * without a backup copy. Read gives default when the file is absent and throws when it can't be
 * decoded.
 */
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace BrateVo.DotRike.Game
{
    public class DungeonReplayInterruptionStorage : SaveDataStorage<DungeonReplayInterruptionData>
    {

        private const string ReplayInterruptionDataFileName = "replay-interruptiondata.dat";

        public DungeonReplayInterruptionStorage(IStorage storage, ISerializerFactory serializer, string aesKey) : base(storage, serializer, aesKey, false)
        {
        }

        public DungeonReplayInterruptionData Read()
        {
            return LoadStorage(ReplayInterruptionDataFileName);
        }

        public void Save(DungeonReplayInterruptionData data)
        {
            SaveStorage(ReplayInterruptionDataFileName, data);
        }

        /// <summary>
        /// True when the file exists, whether or not its content can be decoded.
        /// </summary>
        public bool ExistsDungeonReplayInterruptionData()
        {
            return ExistsStorage(ReplayInterruptionDataFileName);
        }

        public void Delete()
        {
            DeleteStorage(ReplayInterruptionDataFileName);
        }
    }
}
