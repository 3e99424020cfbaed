// Stand-in for Unity's engine (Texture, Texture2D); not the real thing.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    /// <summary>A texture whose LoadImage decodes PNG, JPEG or GIF bytes (with System.Drawing) and takes their size.</summary>
    public class Texture2D : Texture
    {
        private static readonly object s_DecodeLock = new object();

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Decodes the image and takes its size; false (texture unchanged) when the bytes are not a PNG, JPEG or GIF image.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || !IsSupported(data)) return false;
            try
            {
                lock (s_DecodeLock)
                {
                    using (var stream = new MemoryStream(data, false))
                    using (var image = Image.FromStream(stream, false, true))
                    {
                        width = image.Width;
                        height = image.Height;
                        return true;
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is ExternalException || e is OutOfMemoryException)
            {
                return false;
            }
        }

        private static bool IsSupported(byte[] data)
        {
            var png = data.Length > 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            var jpeg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            var gif = data.Length > 6 && data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F' && data[3] == (byte)'8';
            return png || jpeg || gif;
        }
    }
}
