/*
 * Converts full-width characters to their half-width forms and leaves all other characters as they
 * are.
 */
using System.Text;

namespace Selnotec.ERP.Common
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 全角转半角
        /// </summary>
        public static string ToDBC(string input)
        {
            StringBuilder sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                // The ideographic space becomes a plain space, and other full-width forms shift
                // down by 0xFEE0, so U+FF21 becomes U+0041 'A'. A null input throws.
                if (c == '\u3000')
                    sb.Append(' ');
                else if (c > '\uFF00' && c < '\uFF5F')
                    sb.Append((char)(c - 0xFEE0));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
