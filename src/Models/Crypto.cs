/*
 * Provides symmetric encryption helpers: a per-instance single-byte XOR mask built from an
 * integer, and static AES-family routines. EncryptStringAes and DecryptStringAes work as a pair.
 * Both derive the same key from the shared secret and salt through Rfc2898DeriveBytes, and the
 * encrypted text carries its own random IV in a length-prefixed header that ReadByteArray parses
 * back. EncryptStringAES_CryptoJS_Formated uses a fixed key and IV instead and emits bare
 * ciphertext with no header, so its output is not in the format DecryptStringAes reads.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ApiSup.Models
{
    public class Crypto
    {
        /// <summary>
        /// Mask byte that Xor applies to every character; it is fixed once the constructor has run.
        /// </summary>
        private readonly byte _key;

        private const string SharedSecret = "SHARED_SECRET_PLACEHOLDER";

        public static byte[] SharedSecretBArr { get { return ASCIIEncoding.ASCII.GetBytes(SharedSecret); } }

        /// <summary>
        /// A zero key gives mask 0, which leaves text unchanged. Any other key gives 0x21 plus the
        /// sum of its decimal digits, with byte arithmetic wrapping modulo 256. Example: 123 gives
        /// 33 + 3 + 2 + 1 = 39.
        /// </summary>
        public Crypto(int key)
        {
            if (key == 0)
                _key = 00;
            else
            {
                _key = 0x21;
                for (; key/10 != 0; key /= 10)
                    _key += (byte)(key%10);
                _key += (byte) key;
            }
        }

        /// <summary>
        /// Non-ASCII characters become '?' before masking. For a non-negative key the mask is at
        /// most 115 (33 plus 82, the largest digit sum of an int), so ASCII stays ASCII and calling
        /// Xor twice on the same instance restores the text.
        /// </summary>
        public string Xor(string text)
        {
            var s = ASCIIEncoding.ASCII.GetBytes(text);
            for (var x = 0; x < s.Length; x++)
                s[x] ^= _key;
            return ASCIIEncoding.ASCII.GetString(s);
        }

        public static readonly byte[] Salt = ASCIIEncoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Each access returns a new deriver whose bytes start from the beginning; reusing one
        /// instance would hand out the following bytes of its stream instead.
        /// </summary>
        public static Rfc2898DeriveBytes RfcKey { get { return new Rfc2898DeriveBytes(SharedSecret, Salt); } }
        /// <summary>
        /// Converts the algorithm's key size from bits to bytes; RijndaelManaged defaults to 256
        /// bits, giving 32 key bytes.
        /// </summary>
        public static byte[] RfcKeyBytes(Rfc2898DeriveBytes key, RijndaelManaged alg) { return key.GetBytes(alg.KeySize / 8); }

        /// <summary>
        /// Each access builds a new DES provider with a fixed key and IV; DES requires both to be
        /// exactly 8 bytes.
        /// </summary>
        public static DESCryptoServiceProvider DesCryptoServiceProvider { get { return new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes("DES_KEY_"), IV = Encoding.ASCII.GetBytes("DES_IV__") }; } }


        public static string EncryptStringAes(string plainText)
        {
            var outStr = string.Empty;                       // Encrypted string to return
            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

            // Whitespace-only input is rejected with ArgumentNullException too.
            if (string.IsNullOrWhiteSpace(plainText))
                throw new ArgumentNullException(nameof(plainText));

            try
            {

                var fromSharedPass = new Rfc2898DeriveBytes(SharedSecret, Salt);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();
                // A fresh deriver makes this key match the one DecryptStringAes derives. The IV is
                // never set, so the algorithm generates a random one and two encryptions of the
                // same text differ.
                aesAlg.Key = RfcKeyBytes(fromSharedPass, aesAlg);


                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    // The header is the IV length as 4 bytes in BitConverter's machine byte order,
                    // then the IV. Both are written to the plain memory stream before CryptoStream
                    // wraps it, so they stay unencrypted for ReadByteArray.
                    var IVLength = BitConverter.GetBytes(aesAlg.IV.Length);
                    msEncrypt.Write(IVLength, 0, 4);

                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // This runs after the CryptoStream is disposed, which writes the final padded
                    // block; MemoryStream.ToArray still works although that disposal closed the
                    // stream.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());

                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        public static string DecryptStringAes(string cipherText)
        {
            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // RijndaelManaged object used to decrypt the data.
            RijndaelManaged aesAlg = null;

            // Blank input throws here instead of returning an empty string like the other
            // failures.
            if (string.IsNullOrWhiteSpace(cipherText))
                throw new ArgumentNullException(nameof(cipherText));

            try
            {
                var fromSharedPass = new Rfc2898DeriveBytes(SharedSecret, Salt);

                using (var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = RfcKeyBytes(fromSharedPass, aesAlg);
                    // Reading the IV header first leaves the stream positioned at the ciphertext,
                    // which is where the decrypting CryptoStream starts.
                    aesAlg.IV = ReadByteArray(memoryStream);


                    // Create a decrytor to perform the stream transform.
                    var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for decryption.
                    using (var csDecrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Bad base64, a malformed header, a wrong key or broken padding all end here.
                // Because EncryptStringAes refuses blank text, an empty result marks a failure.
                return string.Empty;
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }

        /// <summary>
        /// Reads a 4-byte length, then exactly that many bytes; a short read throws
        /// SystemException. Example: header bytes 16,0,0,0 on a little-endian machine yield a
        /// 16-byte array.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }

        public static string EncryptStringAES_CryptoJS_Formated(string text)
        {
            string passphrase, ivPassphrass;
            // Key and IV are the same bytes, and the Rijndael key length, and so the AES variant,
            // follows from this byte count.
            passphrase = ivPassphrass = "AES_KEY_16_CHARS";

            var key = Encoding.UTF8.GetBytes(passphrase);
            var iv = Encoding.UTF8.GetBytes(ivPassphrass);


            // Only the ciphertext is encoded, with no IV header, so a decryptor must already know
            // both the key and the IV.
            return Convert.ToBase64String(EncryptStringToBytes(text, key, iv));
        }

        /// <summary>
        /// Null or empty text, key or IV throws ArgumentNullException. CBC with PKCS7 pads the
        /// output to whole 16-byte blocks; for example, 5 ASCII characters give 16 bytes of
        /// ciphertext.
        /// </summary>
        private static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("Key");
            byte[] encrypted;
            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Padding = PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;

                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Taken after the StreamWriter is disposed, which also disposes the
                        // CryptoStream and flushes the final padded block into the memory stream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }
    }
}
