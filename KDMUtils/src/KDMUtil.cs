using System;
using System.Security.Cryptography;
using System.Text;

namespace KDMUtils
{
    public static class KDMUtil
    {
        /// <summary>
        /// 判断字符串是否为GUID
        /// </summary>
        public static bool IsGUID(string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }

        /// <summary>
        /// UTF-8字节的MD5值，大写十六进制
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in data)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 校验输入的MD5值是否与hash相同，不区分大小写
        /// </summary>
        public static bool VerifyMd5Hash(string input, string hash)
        {
            return string.Equals(GetMd5Hash(input), hash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
