/*
 * Turns a Backup into bytes and back using the shared SaveDataStorage routines, without touching
 * storage, and encrypts only when a key was given.
 */
using GeneratedCommon.Serialization;

namespace BrateVo.DotRike.Game
{
    public class BackupSerializer
    {
        private ISerializerFactory _serializer;
        private AesCryptography _aesCryptography;

        public BackupSerializer(ISerializerFactory serializer, string aesKey)
        {
            _serializer = serializer;

            // A null or empty key leaves the cipher null, so data passes through plain
            // serialization only.
            if (!string.IsNullOrEmpty(aesKey))
            {
                _aesCryptography = new AesCryptography(aesKey);
            }
        }

        public byte[] Serialize(Backup saveData)
        {
            return SaveDataStorage<Backup>.SerializeStorage(_serializer, _aesCryptography, saveData);
        }

        public Backup Deserialize(byte[] data)
        {
            return SaveDataStorage<Backup>.DeserializeStorage(_serializer, _aesCryptography, data);
        }
    }
}
