/*
 * Hashes text as UTF-8 with MD5 and returns 32 uppercase hex characters, two per hash byte.
 */
using System.Text;

namespace Selnotec.ERP.Common.Security
{
    /// <summary>
    /// MD5 加密(32 位大写十六进制)
    /// </summary>
    public static class MD5
    {
        public static string Encrypt(string value)
        {
            // Null is hashed as the empty string, so null and "" give the same result.
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(value ?? ""));
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
