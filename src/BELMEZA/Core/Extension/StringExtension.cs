using System;
using System.Runtime.InteropServices;

namespace BELMEZA.Core.Extension
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtension
    {
        private const int LOCALE_SYSTEM_DEFAULT = 2048;
        private const int LCMAP_SIMPLIFIED_CHINESE = 33554432;
        private const int LCMAP_TRADITIONAL_CHINESE = 67108864;

        /// <summary>
        /// Windows kernel32 entry point, resolved on first call, so only ToSimplified and
        /// ToTraditional depend on it being present.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int LCMapString(int Locale, int dwMapFlags, string lpSrcStr, int cchSrc,[Out] string lpDestStr, int cchDest);

        /// <summary>
        /// 过滤条件中的SQL保留字符
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public static string FilterSql(this string sqlString)
        {
            // Null becomes "", so callers can keep chaining string calls.
            if (sqlString == null)
            {
                return "";
            }
            // Single quotes are doubled, so the text stays inside a quoted literal; semicolons are
            // removed, ASCII parentheses become full-width ones and "0x" is split.
            // Example: "a;b(0x1)'" becomes "ab（0 x1）''".
            sqlString = sqlString.Replace("'", "''");
            sqlString = sqlString.Replace(";", "");
            sqlString = sqlString.Replace("(", "（");
            sqlString = sqlString.Replace(")", "）");
            sqlString = sqlString.Replace("0x", "0 x");
            return sqlString;
        }

        /// <summary>
        /// 按指定长度分割字符串，如果超过度数则以...结尾
        /// </summary>
        /// <param name="SourceString">需要分割字符串源</param>
        /// <param name="Length">需要分割长度</param>
        /// <param name="IsAppendMore">是否在超过长度后添加...默认添加</param>
        /// <returns></returns>
        public static string CutString(this string SourceString, int Length, bool IsAppendMore = true)
        {
            // SourceString must be non-null and Length non-negative. With IsAppendMore the result
            // can be Length + 3 characters long: "abcdef" with 3 gives "abc...".
            if (SourceString.Length > Length)
            {
                if (IsAppendMore)
                {
                    return SourceString.Substring(0, Length) + "...";
                }
                else
                {
                    return SourceString.Substring(0, Length);
                }
            }
            else
            {
                return SourceString;
            }
        }
        /// <summary>
        /// 转换为简体中文
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToSimplified(this string source)
        {
            // The output buffer is sized to the source, so the result is always exactly as long as
            // the source. A null source throws.
            string target = new string(' ', source.Length);
            LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_SIMPLIFIED_CHINESE, source, source.Length, target, source.Length);
            return target;
        }
        /// <summary>
        /// 转换为繁体中文
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToTraditional(this string source)
        {
            // Same buffer rule as ToSimplified: the result has the source's length, and a null
            // source throws.
            string target = new string(' ', source.Length);
            LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_TRADITIONAL_CHINESE, source, source.Length, target, source.Length);
            return target;
        }
    }
}
