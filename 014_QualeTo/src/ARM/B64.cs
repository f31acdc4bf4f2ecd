/*
 * Wraps the framework's Base64 conversions so that any failure, a null argument included, comes
 * back as an empty string or null instead of an exception.
 */
using System;
using System.Text;

namespace ARM {
    internal static class B64 {
        public static string B64Enc(string data) {
            byte[] bytes = (byte[])null;
            try {
                bytes = Encoding.ASCII.GetBytes(data);
                return Convert.ToBase64String(bytes, 0, bytes.Length);
            } catch (Exception e) {
                return "";
            }
        }

        public static string B64Enc(byte[] data) {
            try {
                return Convert.ToBase64String(data, 0, data.Length);
            } catch (Exception e) {
                return "";
            }
        }

        public static byte[] B64Dec(string data) {
            try {
                return Convert.FromBase64String(data);
            } catch (Exception e) {
                // Invalid Base64 text ends here, and Cryptor_AES.Dec turns the null into an empty
                // result.
                return (byte[])null;
            }
        }
    }
}
