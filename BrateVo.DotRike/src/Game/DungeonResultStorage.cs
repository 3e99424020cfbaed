/*
 * Keeps a single dungeon result file through SaveDataStorage without a backup copy. Save replaces
 * it, Read returns default if the file is absent and throws if it can't be decoded, and Exists and
 * Delete act on the file.
 */
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace BrateVo.DotRike.Game
{
    public class DungeonResultStorage : SaveDataStorage<DungeonResultData>
    {
        private const string FileName = "resulting_data.dat";

        public DungeonResultStorage(IStorage storage, ISerializerFactory serializer, string aesKey)
            : base(storage, serializer, aesKey, false)
        {
        }

        public void Save(DungeonResultData dungeonData)
        {
            SaveStorage(FileName, dungeonData);
        }

        public DungeonResultData Read()
        {
            return LoadStorage(FileName);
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
