// Stand-in for Unity's engine (TextAsset); not the real thing.
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file asset.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = new UTF8Encoding(false).GetBytes(text ?? "");
        }

        public TextAsset(byte[] bytes)
        {
            m_Bytes = (byte[])(bytes ?? new byte[0]).Clone();
        }

        /// <summary>The content as UTF-8 text (without a byte order mark).</summary>
        public string text
        {
            get
            {
                var preamble = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, preamble, m_Bytes.Length - preamble);
            }
        }

        /// <summary>A copy of the raw content.</summary>
        public byte[] bytes => (byte[])m_Bytes.Clone();

        public override string ToString()
        {
            return text;
        }
    }
}
