using GeneratedCommon.Dependency;
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// The player's save data, with a backup of the previous save.
    /// </summary>
    public class SyncResultStorage : SaveDataStorage<SyncResult>
    {
        private const string FileName = "syncresult.dat";

        public SyncResultStorage(IStorage storage, ISerializerFactory serializer, string aesKey)
            : base(storage, serializer, aesKey, true)
        {
        }

        public SyncResult Load()
        {
            return LoadStorage(FileName);
        }

        public void Save(SyncResult sync)
        {
            SaveStorage(FileName, sync);
        }

        public byte[] Serialize(SyncResult sync)
        {
            return SerializeStorage(sync);
        }

        /// <summary>
        /// Deletes the save and its backup, so that an old backup is never taken for a later save.
        /// </summary>
        public void Clear()
        {
            DeleteStorage(FileName);
            DeleteStorage(FileName + ".bak");
        }
    }
}
