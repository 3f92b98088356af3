using System;
using System.Security.Cryptography;
using System.Text;

namespace MelvoZa.Form.Common
{
    /// <summary>
    /// Deterministic DES (CBC, PKCS7) with Base64 text. Key and IV are the two halves of the MD5
    /// of the key text, so keys of any length work and equal input gives equal output.
    /// </summary>
    public static class Cryptography
    {
        public static string EncryptDES(string plainText, string key)
        {
            byte[] iv;
            using (DES des = CreateDes(key, out iv))
            {
                return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv));
            }
        }

        public static string DecryptDES(string cipherText, string key)
        {
            byte[] iv;
            using (DES des = CreateDes(key, out iv))
            {
                return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(cipherText), iv));
            }
        }

        private static DES CreateDes(string key, out byte[] iv)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(key));
            DES des = DES.Create();
            des.Key = hash[..8];
            iv = hash[8..];
            return des;
        }
    }
}
