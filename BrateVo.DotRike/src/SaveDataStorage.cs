/*
 * Generic base for files holding one value of T. Values are serialized, encrypted when a key is
 * given, and written to a temporary file that then replaces the target. Saving retries on failure,
 * and loading can fall back to a backup copy that each save keeps when backups are enabled.
 * Subclasses supply file names and call the protected methods, while the static pair serves
 * callers with no storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GeneratedCommon.Serialization;
using WelneLio.Storage;
using BrateVo.DotRike.Game;

namespace BrateVo.DotRike
{
    public class SaveDataStorage<T>
    {
        /// <summary>
        /// Suffixes appended to the full name, so "a.dat" becomes "a.dat.tmp" and "a.dat.bak".
        /// </summary>
        private const string TmpFileExtensions = ".tmp";
        private const string BakFileExtensions = ".bak";

        private IStorage _storage;
        private ISerializerFactory _serializer;
        private AesCryptography _aesCryptography;

        /// <summary>
        /// When true, each save first copies the current file to .bak, and a failed load falls back
        /// to that copy.
        /// </summary>
        private bool _isBackup;

        internal SaveDataStorage(IStorage storage, ISerializerFactory serializer, string aesKey, bool isBackup)
        {
            _storage = storage;
            _serializer = serializer;

            if (!string.IsNullOrEmpty(aesKey))
            {
                _aesCryptography = new AesCryptography(aesKey);
            }

            _isBackup = isBackup;
        }

        protected void SaveStorage(string filePath, T data)
        {
            //一時ファイルに書き込んでからファイル差し替え
            //セーブ中にクラッシュしてもファイルが破損しないようにする

            //バックアップが必要な場合はバックアップをとる
            if (_isBackup && _storage.Exists(filePath))
            {
                // The copy is taken before the new write, so it holds the last saved version even
                // if this write goes wrong.
                var bakFilePath = filePath + BakFileExtensions;
                _storage.Copy(filePath, bakFilePath, true);
            }

            var buffer = SerializeStorage(data);
            SaveStorage(filePath, buffer);
        }

        private void SaveStorage(string filePath, byte[] data)
        {
            Exception lastException = null;
            // Makes up to 10 attempts. An exception waits 10 ms before retrying, while a false
            // result retries at once. The last exception is kept even if later attempts return
            // false, and it is thrown in place of the IOException at the end.
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    if (SaveStorageInternal(filePath, data))
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    lastException = e;
                    //セーブに失敗したらちょっと待つ
                    Thread.Sleep(10);
                }
            }

            //セーブに失敗してたらエラー
            if (lastException != null)
            {
                throw new AggregateException(lastException);
            }
            throw new IOException("Saving failed. :" + filePath);
        }

        private bool SaveStorageInternal(string filePath, byte[] buffer)
        {
            // Data goes to the .tmp file first, so the target changes only after the full buffer
            // has been written.
            var tmpFilePath = filePath + TmpFileExtensions;

            using (var stream = _storage.OpenWrite(tmpFilePath))
            {
                var writer = new BinaryWriter(stream);
                writer.Write(buffer);
                stream.Flush();
                writer.Close();
            }

            // A temp file that is missing after the write counts as a failed attempt, so the retry
            // loop tries again.
            if (!_storage.Exists(tmpFilePath))
            {
                return false;
            }

            ExportOriginalFile(filePath, tmpFilePath);
            return true;
        }

        protected T LoadStorage(string filePath)
        {
            // A missing file returns default, which is null for reference types, without an error.
            if (!_storage.Exists(filePath))
            {
                return default(T);
            }


            var data = default(T);
            Exception lastException = null;
            try
            {
                data = LoadStorageInternal(filePath);
            }
            catch (Exception e)
            {
                lastException = e;
            }


            // Without backup the error is rethrown. With backup, an existing .bak is loaded and
            // then moved over the original, which uses up the .bak. If the .bak is also
            // undecodable, LoadStorageInternal deletes it and throws.
            if (lastException != null)
            {
                //バクアップ設定されてなかったら gg p:b
                if (!_isBackup)
                {
                    throw new AggregateException(lastException);
                }

                var bakFilePath = filePath + BakFileExtensions;
                if (_storage.Exists(bakFilePath))
                {
                    data = LoadStorageInternal(bakFilePath);

                    //バックアップ成功したら移す。
                    ExportOriginalFile(filePath, bakFilePath);
                }
                else
                {
                    throw new AggregateException(lastException);
                }

            }

            return data;
        }

        /// <summary>
        /// Reads every byte and decodes it. When decoding throws, the file is deleted before the
        /// error is rethrown, so the next load finds no file and returns default. Errors from
        /// opening the stream are not caught here.
        /// </summary>
        private T LoadStorageInternal(string filePath)
        {
            Exception lastException = null;
            using (var stream = _storage.OpenRead(filePath))
            {
                try
                {
                    var reader = new BinaryReader(stream);
                    var buffer = reader.ReadBytes((int)stream.Length);
                    return DeserializeStorage(buffer);
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }

            //壊れたファイルを消す。
            _storage.Delete(filePath);
            throw new AggregateException(lastException);
        }

        /// <summary>
        /// Swaps the files: the existing target is renamed to .del, the source is moved in, and
        /// .del is deleted. If the second move fails, the old data remains under .del.
        /// </summary>
        private void ExportOriginalFile(string originalFilePath, string tmpFilePath)
        {
            if (_storage.Exists(originalFilePath))
            {
                //既存ファイルをリネームしてから置き換える
                var deleteFilePath = originalFilePath + ".del";

                //遺骸掃除
                if (_storage.Exists(deleteFilePath))
                {
                    // A .del left over from an interrupted swap is removed so that the rename has
                    // a free name.
                    _storage.Delete(deleteFilePath);
                }

                _storage.Move(originalFilePath, deleteFilePath);
                _storage.Move(tmpFilePath, originalFilePath);
                _storage.Delete(deleteFilePath);
            }
            else
            {
                //ファイルが存在しないのでそのまま移動する。
                _storage.Move(tmpFilePath, originalFilePath);
            }
        }





        protected byte[] SerializeStorage(T saveData)
        {
            return SerializeStorage(_serializer, _aesCryptography, saveData);
        }

        /// <summary>
        /// Static so that code without a storage can reuse it. A null cipher returns the
        /// serializer's bytes unchanged.
        /// </summary>
        public static byte[] SerializeStorage(ISerializerFactory serializer, AesCryptography aesCryptography, object saveData)
        {
            var buffer = serializer.SerializeToBytes(saveData);
            if (aesCryptography == null)
            {
                return buffer;
            }

            return aesCryptography.Encrypt(buffer);
        }

        protected T DeserializeStorage(byte[] data)
        {
            return DeserializeStorage(_serializer, _aesCryptography, data);
        }

        /// <summary>
        /// Empty input skips decryption and is rejected. Decrypted data that trims to nothing, such
        /// as all zero bytes, is rejected with FormatException as well.
        /// </summary>
        public static T DeserializeStorage(ISerializerFactory serializer, AesCryptography aesCryptography, byte[] data)
        {
            if (aesCryptography != null && data.Length > 0)
            {
                data = aesCryptography.Decrypt(data);
            }
            if (data.Length == 0)
            {
                throw new FormatException("Invalid Storage Data. ");
            }

            return serializer.DeserializeFromBytes<T>(data);
        }

        protected bool ExistsStorage(string filePath)
        {
            return _storage.Exists(filePath);
        }

        protected void DeleteStorage(string filePath)
        {
            _storage.Delete(filePath);
        }

        /// <summary>
        /// Lists the files of the whole storage, not only those of this type, so callers filter by
        /// name.
        /// </summary>
        protected IEnumerable<string> GetStorageFiles()
        {
            return _storage.GetFiles();
        }



        /// <summary>
        /// Decodes text directly with the serializer, with no file and no decryption.
        /// </summary>
        protected T DeserializeFromString(string json)
        {
            return _serializer.DeserializeFromString<T>(json);
        }

        protected TResult DeserializeFromString<TResult>(string json)
        {
            return _serializer.DeserializeFromString<TResult>(json);
        }


    }
}
