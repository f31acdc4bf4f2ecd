/*
 * Encrypts text with Rijndael and packs the result as Base64, and reverses that, giving empty text
 * instead of an exception when any step fails. Enc and Dec fill the shared static key and IV on
 * every call before the private helpers use them. Dec(data, true) lets a stored value be read
 * whether it was encrypted or kept in the clear.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ARM {
    public static class Cryptor_AES {
        private static byte[] key;
        private static byte[] iv;

        /// <summary>
        /// The key is 32 bytes (256 bits) and the IV 16 bytes (the Rijndael block size); other
        /// sizes would make CreateEncryptor or CreateDecryptor throw.
        /// </summary>
        private static void InicializeKeyAndVector() {
            // key and vector bytes are placeholders, the real values are supplied on deployment
            key = new byte[32];
            iv = new byte[16];
        }

        private static byte[] RijndaelEncrypt(string data) {
            try {
                Rijndael rijndael = Rijndael.Create();
                MemoryStream memoryStream = new MemoryStream();
                // Text flows through StreamWriter into CryptoStream into MemoryStream; closing
                // both in finally flushes the final padded block, so ToArray must be read after
                // the close, which MemoryStream still allows.
                CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, rijndael.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream);
                try {
                    try {
                        streamWriter.Write(data);
                    } catch (Exception ex) {
                        return (byte[])null;
                    }
                } finally {
                    streamWriter.Close();
                    cryptoStream.Close();
                }
                byte[] array = memoryStream.ToArray();
                memoryStream.Close();
                return array;
            } catch {
                return (byte[])null;
            }
        }

        private static string RijndaelDecrypt(byte[] data) {
            try {
                Rijndael rijndael = Rijndael.Create();
                MemoryStream memoryStream = new MemoryStream(data);
                CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, rijndael.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                StreamReader streamReader = new StreamReader((Stream)cryptoStream);
                string str = (string)null;
                try {
                    try {
                        // A wrong key, damaged padding or a null array from B64Dec all end as a
                        // null result.
                        str = streamReader.ReadToEnd();
                    } catch (Exception ex) {
                        return (string)null;
                    }
                } finally {
                    streamReader.Close();
                    cryptoStream.Close();
                    memoryStream.Close();
                }
                return str;
            } catch {
                return (string)null;
            }
        }

        public static string Enc(string data) {
            InicializeKeyAndVector();
            return B64.B64Enc(Cryptor_AES.RijndaelEncrypt(data));
        }

        public static string Dec(string data) {
            InicializeKeyAndVector();
            string str1 = Cryptor_AES.RijndaelDecrypt(B64.B64Dec(data));
            string str2 = str1;
            if (str2 == null) {
                str2 = string.Empty;
            }
            return str2;
        }

        /// <summary>
        /// As Dec; with returnDataOnError a text that does not decrypt (kept in the clear) comes back
        /// as it is instead of empty.
        /// </summary>
        public static string Dec(string data, bool returnDataOnError) {
            // Example: Dec("abc", true) fails because "abc" is not valid Base64, so "abc" comes
            // back unchanged; with false the result is "". Empty input skips decryption.
            string str = string.IsNullOrEmpty(data) ? string.Empty : Dec(data);
            return str.Length == 0 && returnDataOnError ? data : str;
        }
    }
}
