/*
 * Keeps one interrupted-dungeon file through SaveDataStorage with no backup copy. Read returns
 * default when the file is absent and throws when it can't be decoded. Exists and Delete act on
 * that one file.
 */
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace BrateVo.DotRike.Game
{
    public class DungeonInterruptionStorage : SaveDataStorage<DungeonInterruptionData>
    {
        private const string FileName = "interruptiondata.dat";

        public DungeonInterruptionStorage(IStorage storage, ISerializerFactory serializer, string aesKey)
            : base(storage, serializer, aesKey, false)
        {
        }

        public void Save(DungeonInterruptionData dungeonData)
        {
            SaveStorage(FileName, dungeonData);
        }

        public DungeonInterruptionData Read()
        {
            return LoadStorage(FileName);
        }

        /// <summary>
        /// Parses text directly through the serializer, skipping the file and any decryption. The
        /// debug variant does the same for another result type.
        /// </summary>
        public DungeonInterruptionData Deserialize(string json)
        {
            return DeserializeFromString(json);
        }

        public DebugDungeonInterruptionData Debug_Deserialize(string json)
        {
            return DeserializeFromString<DebugDungeonInterruptionData>(json);
        }

        public bool Exists()
        {
            return ExistsStorage(FileName);
        }

        public void Delete()
        {
            DeleteStorage(FileName);
        }
    }
}
