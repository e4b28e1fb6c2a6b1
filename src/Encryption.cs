/*
 * Decrypts a Base64 string with DES, using the same key bytes as both key and IV, and returns the
 * result read as text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UpdaterUtils
{
    public class Encryption
    {
        public static string DecryptDES(string cryptedString, string key)
        {
            try
            {
                // Null and empty input both throw ArgumentNullException before any decoding.
                if (string.IsNullOrEmpty(cryptedString)) 
                    throw new ArgumentNullException("The string which needs to be decrypted can not be null.");
                using (var cryptoProvider = new DESCryptoServiceProvider())
                {
                    using (var memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString)))
                    {
                        // DES needs an 8-byte key and IV, so the key string must encode to exactly
                        // 8 bytes, or CreateDecryptor throws.
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(ConvertToBytes(key), ConvertToBytes(key)), CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        private static byte[] ConvertToBytes(string value)
        {
            // On .NET Framework, Encoding.Default is the system ANSI code page, so a non-ASCII key
            // can give different bytes on different machines.
            return Encoding.Default.GetBytes(value);
        }
    }
}
