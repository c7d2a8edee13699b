/*
 * Builds a digit string of the requested length from a cryptographic random source.
 */
using System.Security.Cryptography;
using System.Text;

namespace Selnotec.ERP.Common
{
    public static class NumberHelper
    {
        /// <summary>
        /// 指定位数的随机数字串
        /// </summary>
        public static string RndNum(int length)
        {
            StringBuilder sb = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                // Each digit is 0 to 9 with equal chance. Length 0 gives an empty string, and a
                // negative length throws from the StringBuilder constructor.
                sb.Append(RandomNumberGenerator.GetInt32(10));
            }
            return sb.ToString();
        }
    }
}
