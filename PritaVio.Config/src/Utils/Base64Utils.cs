/*
 * Converts between text and Base64 with a chosen encoding, UTF-8 unless one is passed. The static
 * Base64Encode and Base64Decode return their input unchanged when Convert fails. The instance
 * methods Base64Code and Base64Decode let its exceptions reach the caller.
 */
using System;
using System.Text;

namespace PritaVio.Config.Utils
{
    public class Base64Utils
    {
        public string Base64Code(string Message)
        {
            //将字符串编码转换为base-64编码的字符串
            string strEncode = Convert.ToBase64String(Encoding.UTF8.GetBytes(Message));
            return strEncode;
        }

        public string Base64Decode(string Message)
        {
            //将base-64编码的字符串转换为已编码字符串
            byte[] bytes = Convert.FromBase64String(Message);
            string strDecode = Encoding.UTF8.GetString(bytes);
            return strDecode;
        }


        /// <summary>
        /// 对源字符串进行Base64编码
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string Base64Encode(string source)
        {
            return Base64Encode(Encoding.UTF8, source);
        }
        /// <summary>
        /// 对源字符串进行Base64编码
        /// </summary>
        /// <param name="encodeType"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string Base64Encode(Encoding encodeType, string source)
        {
            string encode = string.Empty;
            // GetBytes runs outside the try, so a null source throws to the caller instead of
            // being returned unchanged.
            byte[] bytes = encodeType.GetBytes(source);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = source;
            }
            return encode;
        }

        /// <summary>
        /// 对Base64编码字符串进行解码
        /// </summary>
        /// <param name="encodeType">编码类型：UTF8,Unicode</param>
        /// <param name="result">编码后的字符</param>
        /// <returns></returns>
        public static string Base64Decode(Encoding encodeType,string result)
        {
            string decode = string.Empty;
            try
            {
                byte[] bytes = Convert.FromBase64String(result);
                decode = encodeType.GetString(bytes);
            }
            catch
            {
                // Input that is not valid Base64 comes back unchanged, so abc, whose length is not
                // a multiple of four, returns abc and looks the same as decoded text.
                decode = result;
            }
            return decode;


        }
    }
}
