/*
 * Turns a string into an uppercase hex MD5 digest of its UTF-8 bytes, giving 32 characters for the
 * 16 hash bytes. Null or empty input returns an empty string without hashing.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
namespace PritaVio.Config.Utils
{
    public class MD5Util
    {
        /// <summary>
        /// 取字符串的md5签名
        /// </summary>
        /// <param name="str">待签名的字符串</param>
        /// <returns>签名值</returns>
        public static string GetMD5String(string str)
        {
            if (string.IsNullOrEmpty(str)) return string.Empty;

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);

            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(bytes);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            // "x2" writes lowercase, so a byte 0xAB becomes "ab" and then "AB".
            return sb.ToString().ToUpper();
        }
    }
}
