/*
 * Returns the given array itself in both directions, with no copy or conversion.
 */
namespace WelneLio.Storage
{
    /// <summary>
    /// バイナリのまま何もしないシリアライザ
    /// </summary>
    public class ThroughBinarySerializer : IBinarySerializer<byte[]>
    {
        public byte[] Serialize(byte[] value)
        {
            return value;
        }

        public byte[] Deserialize(byte[] value)
        {
            return value;
        }
    }
}
