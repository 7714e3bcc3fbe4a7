using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalriVio.Helpers
{
    public class SecurityHelper
    {
        /// <summary>
        /// AES accepts only 16, 24 or 32 byte keys, and assigning any other length to aesAlg.Key
        /// throws.
        /// </summary>
        static byte[] Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");
        /// <summary>
        /// 16 bytes, one AES block, which CBC requires of the IV; DecryptString_Aes reuses this
        /// same value, so they must stay equal.
        /// </summary>
        static byte[] IV = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
            0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f };


        public static string EncryptString_Aes(string plainText)
        {
            byte[] encrypted;

            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Mode and padding must match DecryptString_Aes exactly, or decryption fails or
                // returns garbage.
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;


                // Create an encryptor to perform the stream transform.
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // PKCS7 always adds 1–16 bytes, e.g. 5 UTF-8 bytes become 16, 16 become
                        // 32, and an empty or null string becomes one 16-byte block.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the writer is disposed: that flushes and closes the
                        // CryptoStream, which writes the final padded block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return Convert.ToBase64String(encrypted);
        }

        public static string DecryptString_Aes(string encryptedText)
        {
            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;
            // Malformed Base64 throws FormatException here; a wrong key or damaged data throws
            // CryptographicException on padding. Neither is caught.
            byte[] cipherText = Convert.FromBase64String(encryptedText);
            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;


                // Create a decrytor to perform the stream transform.
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
