/*
 * Symmetric encryption for save data using Rijndael in CBC mode with a 256-bit key, a 256-bit
 * block, zero padding and a fixed vector. The byte methods do the work, and the string methods
 * wrap them with UTF-8 and Base64. Each call builds a new cipher object from the stored key, so an
 * instance keeps no state except the key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrateVo.DotRike.Game
{
    /// <summary>
    /// AES 暗号化ラッパクラス.
    /// </summary>
    public class AesCryptography
    {
        /// <summary>
        /// CBC 用初期化ベクトル
        /// </summary>
        private const string AesInitVector = "PLACEHOLDER_AES_INIT_VECTOR_32CH";

        /// <summary>
        /// Text key whose UTF-8 bytes become the cipher key. Those bytes must be 16, 24 or 32 long,
        /// or creating the transform fails.
        /// </summary>
        string _aesKey;

        /// <summary>
        /// In bits, so each block is 32 bytes. That is wider than standard AES's fixed 128-bit
        /// block, and the vector's UTF-8 bytes must also total 32.
        /// </summary>
        private const int BlockSize = 256;
        private const int KeySize = 256;

        public AesCryptography(string aesKey)
        {
            _aesKey = aesKey;
        }

        /// <summary>
        /// 文字列に対する暗号化処理.
        /// </summary>
        /// <param name="strData">暗号化したい文字列</param>
        /// <returns>Base64 文字列になった暗号文字列</returns>
        public string Encrypt(string strData)
        {
            // Encrypts the UTF-8 bytes and returns Base64 text, which Decrypt(string) accepts.
            return System.Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(strData)));
        }

        /// <summary>
        /// 文字列に対する復号化処理.
        /// </summary>
        /// <param name="strData">復号化したい文字列</param>
        /// <returns>Base64 文字列でない平文文字列</returns>
        public string Decrypt(string strData)
        {
            return System.Text.Encoding.UTF8.GetString(Decrypt(System.Convert.FromBase64String(strData)));
        }

        //バイナリデータに対する暗号化処理
        public byte[] Encrypt(byte[] binData)
        {
            var aes = new RijndaelManaged();
            // Zero padding fills the last block with zero bytes. For example, 40 input bytes
            // become 64 bytes of ciphertext, while an input already a multiple of 32 gets no extra
            // block.
            aes.Padding = PaddingMode.Zeros;
            aes.Mode = CipherMode.CBC;
            aes.KeySize = KeySize;
            aes.BlockSize = BlockSize;

            byte[] encrypted = new byte[0];  //暗号化したデータを格納する変数
            byte[] keys = new byte[0];       //暗号化キーを格納する変数
            byte[] initVec = new byte[0];    //初期化ベクトルを格納する変数

            //keysに暗号化キーとなる文字列を格納しているよ
            keys = Encoding.UTF8.GetBytes(_aesKey);
            
            //initVecに初期化ベクトルを格納しているよ
            initVec = Encoding.UTF8.GetBytes(AesInitVector);

            //ICryptoTransform取得用変数を放り込んでいるよ
            //このCreateEncryptorにキーと初期化ベクトルを渡すと暗号化してくれるんやで
            var encryptor = aes.CreateEncryptor(keys, initVec);

            //MemoryStreamをstream変数に格納しているよ
            var stream = new MemoryStream();

            //stream変数をcStreamでラップしてCryptStreamに変えているよ
            //第２引数に暗号化機能持ちのICryptTransformを渡すことで暗号化してくれる
            var cStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);

            //暗号化対象をcStreamに放り込むよ
            var bytes = binData;
            cStream.Write(bytes, 0, bytes.Length);
            // FlushFinalBlock pads and writes the last block. Without it, trailing data stays
            // buffered and the output comes out short.
            cStream.FlushFinalBlock();

            //暗号化されたデータを返すよ
            encrypted = stream.ToArray();

            return encrypted;
        }

        //バイナリデータに対する復号化処理
        public byte[] Decrypt(byte[] binData)
        {
            var aes = new RijndaelManaged();
            aes.Padding = PaddingMode.Zeros;
            aes.Mode = CipherMode.CBC;
            aes.KeySize = KeySize;
            aes.BlockSize = BlockSize;

            byte[] decrypted = new byte[0];  //復号したデータを格納する変数
            byte[] keys = new byte[0];       //暗号化キーを格納する変数
            byte[] initVec = new byte[0];    //初期化ベクトルを格納する変数
            
            //keysに暗号化キーとなる文字列を格納しているよ
            keys = Encoding.UTF8.GetBytes(_aesKey);

            //initVecに初期化ベクトルを格納しているよ
            initVec = Encoding.UTF8.GetBytes(AesInitVector);

            //ICryptoTransform取得用変数を放り込んでいるよ
            //復号化メソッドを使えるようにしとるんやな
            var decryptor = aes.CreateDecryptor(keys, initVec);

            // byte配列を変数に格納して復号の準備
            var encrypted = binData;
            // Plaintext can't be longer than the ciphertext, so a buffer of that size holds the
            // whole result.
            decrypted = new byte[encrypted.Length];

            //復号化したものを変数に入れてreturnするよ
            var stream = new MemoryStream(encrypted);
            var cs = new CryptoStream(stream, decryptor, CryptoStreamMode.Read);
            // One Read fills the buffer, and the count it returns is the length before the zero
            // padding is trimmed.
            var length = cs.Read(decrypted, 0, decrypted.Length);

            //末尾のゼロパディングを取り除くよ
            while (length > 0 && decrypted[length - 1] == 0) length--;
            // Shrinks the buffer to the trimmed count, which removes every trailing zero byte. For
            // example, 64 bytes ending in 24 zeros give 40 bytes.
            Array.Resize(ref decrypted, length);

            return decrypted;
        }
    }
}
