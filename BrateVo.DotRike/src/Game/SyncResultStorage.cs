/*
 * Saves and loads the SyncResult save under one fixed file name through SaveDataStorage, and can
 * turn a SyncResult into bytes without writing it. Clear deletes both that file and the same name
 * with ".bak" appended.
 */
using GeneratedCommon.Dependency;
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// セーブデータの保存先。前回のセーブをバックアップとして残す。
    /// </summary>
    public class SyncResultStorage : SaveDataStorage<SyncResult>
    {
        private const string FileName = "syncresult.dat";

        /// <summary>
        /// The key and a true flag are passed unchanged to the base constructor.
        /// </summary>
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
        /// セーブデータとそのバックアップを削除する
        /// </summary>
        public void Clear()
        {
            DeleteStorage(FileName);
            DeleteStorage(FileName + ".bak");
        }
    }
}
