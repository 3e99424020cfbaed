/*
 * Presents one PlayerPrefs string value as a seekable stream. The constructor decodes the Base64
 * value into a MemoryStream, reads and writes act on that copy, and Save encodes it back. Changes
 * reach PlayerPrefs only on Flush, or on Dispose when something was written.
 */
using System;
using System.IO;
using UnityEngine;

namespace WelneLio.Storage
{
    public class PlayerPrefsStream : Stream
    {
        private string Key { get; }
        private MemoryStream Stream { get; set; }
        private bool IsDirty { get; set; }

        public PlayerPrefsStream(string key)
        {
            Key = key;

            Load();
        }

        private void Load()
        {
            Stream = new MemoryStream();

            // A missing key gives an empty stream.
            if (PlayerPrefs.HasKey(Key))
            {
                var data = PlayerPrefs.GetString(Key);
                var bytes = Convert.FromBase64String(data);
                Stream.Write(bytes, 0, bytes.Length);
                // Writing the bytes leaves Position at the end, so it is reset to read from the
                // start.
                Stream.Position = 0;
            }
        }

        private void Save()
        {
            var bytes = Stream.ToArray();
            // Base64 stores 3 bytes as 4 characters, so 300 bytes become a 400-character string.
            var data = Convert.ToBase64String(bytes);
            try
            {
                PlayerPrefs.SetString(Key, data);
                IsDirty = false;
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, and IsDirty stays set.
                Debug.Log(e.ToString());
                throw;
            }
        }

        public override bool CanRead => Stream.CanRead;
        public override bool CanSeek => Stream.CanSeek;
        public override bool CanWrite => Stream.CanWrite;

        public override void Flush()
        {
            Stream.Flush();
            // Flush saves even when nothing has changed.
            Save();
        }

        public override long Length => Stream.Length;

        public override long Position
        {
            get { return Stream.Position; }
            set { Stream.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return Stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            Stream.SetLength(value);
            IsDirty = true;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Stream.Write(buffer, offset, count);
            IsDirty = true;
        }

        // Flushされずに閉じられた書き込みもここで保存する
        protected override void Dispose(bool disposing)
        {
            // Only a dirty stream is saved, and the save runs before base.Dispose.
            if (disposing && IsDirty)
            {
                Save();
            }
            base.Dispose(disposing);
        }
    }
}
