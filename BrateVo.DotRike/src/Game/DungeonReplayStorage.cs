/*
 * Stores replay data as one file per caller-chosen prefix, with every name sharing a fixed suffix.
 * Files go through SaveDataStorage without backup copies, and a bulk delete clears them all.
 */
using System;
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace BrateVo.DotRike.Game
{
    public class DungeonReplayStorage : SaveDataStorage<DungeonReplayData>
    {
        const string ReplayDataFileNameSuffix = "-replaydata.dat";

        public DungeonReplayStorage(IStorage storage, ISerializerFactory serializer, string aesKey)
            : base(storage, serializer, aesKey, false)
        {
        }

        /// <summary>
        /// For example, the prefix "run1" maps to "run1-replaydata.dat".
        /// </summary>
        string GetReplayDataFileName(string fileNamePrefix)
        {
            return fileNamePrefix + ReplayDataFileNameSuffix;
        }

        public void Save(string fileNamePrefix, DungeonReplayData data)
        {
            // A null replay is skipped, so any older file under that name stays.
            if (data != null)
            {
                SaveStorage(GetReplayDataFileName(fileNamePrefix), data);
            }
        }

        public DungeonReplayData Read(string fileNamePrefix)
        {
            return LoadStorage(GetReplayDataFileName(fileNamePrefix));
        }

        public void Delete(string fileNamePrefix)
        {
            DeleteStorage(GetReplayDataFileName(fileNamePrefix));
        }

        public bool Exists(string fileNamePrefix)
        {
            return ExistsStorage(GetReplayDataFileName(fileNamePrefix));
        }

        /// <summary>
        /// Removes each listed file whose name ends with the suffix, so replays saved under any
        /// prefix go while other save files stay.
        /// </summary>
        public void DeleteAll()
        {
            foreach (var name in GetStorageFiles())
            {
                if (name.EndsWith(ReplayDataFileNameSuffix))
                {
                    DeleteStorage(name);
                }
            }
        }
    }
}
