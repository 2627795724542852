/*
 * Extension methods that turn loosely typed values, mostly strings or boxed objects, into ints,
 * longs, ushorts, decimals, floats, doubles, bools, bytes, dates and joined strings, returning a
 * fallback instead of throwing. The numeric To* methods share one pipeline. Null gives the
 * default, and the ToString text is trimmed and stripped of leading zeros. Empty text gives zero,
 * a leading dot gets a zero prefix, and the text must be a sign, digits and an optional fraction.
 * It is then parsed with invariant culture before clamping and range checks. The ConvertTo*
 * methods instead hand the raw text to the target type's TryParse.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BELMEZA.Core.Extension
{
    /// <summary>
    /// 通用类型转换
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// 如果不能转换成int32，则返回defaultValue
        /// </summary>
        /// <param name="str"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int ConvertToInt(this string str, int defaultValue)
        {
            // The cast selects the object overload; without it the call would bind to this same
            // string overload and recurse without end.
            return ConvertToInt((object)str, defaultValue);
        }
        /// <summary>
        /// 如果不能转换成int32，则返回0
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int ConvertToInt(this string str)
        {
            // Goes through the string overload above, which forwards to the object overload, so
            // every ConvertToInt ends in the same TryParse logic.
            return ConvertToInt(str, 0);
        }
        /// <summary>
        /// 如果不能转换成int32，则返回0
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int ConvertToInt(this object obj)
        {
            return ConvertToInt(obj, 0);
        }
        /// <summary>
        /// 如果不能转换成int32，则返回defaultValue
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int ConvertToInt(this object obj, int defaultValue)
        {
            int result = defaultValue;
            if (obj == null)
            {
                return defaultValue;
            }
            // int.TryParse uses the current culture and accepts surrounding spaces and a sign but
            // no fraction, so "12" gives 12 while "12.5" or "abc" give defaultValue.
            if (!int.TryParse(obj.ToString(), out result))
            {
                // TryParse writes 0 to result when it fails, so the default has to be restored
                // here.
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// List转换成拼凑成以逗号分隔的字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="SplitChar">分隔符</param>
        /// <returns></returns>
        public static string ConvertToSplitString<T>(this List<T> list, string SplitChar)
        {
            string result = string.Empty;
            // A null or empty list gives an empty string; each element is turned into text with
            // ToString, so elements must not be null.
            if (list != null && list.Count > 0)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    result += list[i].ToString();
                    // The separator goes only between items: [1, 2, 3] with "|" gives "1|2|3",
                    // with no trailing separator.
                    if (i < (list.Count - 1))
                    {
                        result += SplitChar;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// List转换成拼凑成以逗号分隔的字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ConvertToSplitString<T>(this List<T> list)
        {
            return ConvertToSplitString(list, ",");
        }

        /// <summary>
        /// 转换成Bool型
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool ConvertToBool(this object obj, bool defaultValue = false)
        {
            bool result = defaultValue;
            if (obj != null)
            {
                // bool.TryParse accepts only "true" or "false" in any case, with surrounding
                // spaces; "1" or "yes" give the default, unlike ToBool below.
                if (!bool.TryParse(obj.ToString(), out result))
                {
                    result = defaultValue;
                }
            }
            return result;
        }
        /// <summary>
        /// 转换成Bool型
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool ConvertToBool(this string obj, bool defaultValue = false)
        {
            bool result = defaultValue;
            if (obj != null)
            {
                if (!bool.TryParse(obj, out result))
                {
                    result = defaultValue;
                }
            }
            return result;
        }

        public static int ToInt32(this object obj)
        {
            return ToInt32(obj, 0);
        }
        public static int ToInt32(this object obj, int defaultValue, int maxValueAllowed = int.MaxValue)
        {
            if (obj == null)
                return defaultValue;

            // Trim removes surrounding white space and TrimStart removes leading zeros: " 007 "
            // becomes "7", while "0", "000" or "   " become empty.
            var wantStr = obj.ToString().Trim().TrimStart('0');

            // Empty text here means the input was blank or all zeros, which gives 0 rather than
            // defaultValue.
            if (wantStr == string.Empty)
                return 0;

            // Restores a zero so that "0.5", stripped to ".5", still matches the pattern and
            // parses as 0.5.
            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            // Only plain decimal notation passes: "-12" and "+3.5" pass, while "1e3", "1,000",
            // "12." and "0x1F" give defaultValue.
            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return defaultValue;
            }

            // Rejects text whose integer part, sign included, is longer than 11 characters without
            // parsing it: "123456789012" gives defaultValue.
            if (wantStr.Length > 11 && wantStr.Split(new char[] { '.' }, StringSplitOptions.None)[0].Length > 11)
                return defaultValue;

            decimal trueValue;
            if (!decimal.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return defaultValue;

            // Values above the ceiling are clamped, not rejected: with maxValueAllowed 100, "250"
            // returns 100, and with the default ceiling "3000000000" returns int.MaxValue.
            if (trueValue > maxValueAllowed)
                return maxValueAllowed;

            // Values below int.MinValue, such as "-3000000000", give defaultValue.
            if (trueValue > new decimal(int.MaxValue) || trueValue < new decimal(int.MinValue))
                return defaultValue;

            // The cast truncates toward zero: "12.9" gives 12 and "-12.9" gives -12.
            return (int)trueValue;
        }
        public static long ToInt64(this object obj)
        {
            return ToInt64(obj, 0, long.MaxValue);
        }
        public static long ToInt64(this object obj, int defaultValue, long maxValueAllowed = long.MaxValue)
        {
            // Widens the int default so both overloads share the long implementation.
            return ToInt64(obj, (long)defaultValue, maxValueAllowed);
        }
        public static long ToInt64(this object obj, long defaultValue, long maxValueAllowed = long.MaxValue)
        {
            if (obj == null)
                return defaultValue;

            var wantStr = obj.ToString().Trim().TrimStart('0');

            if (wantStr == string.Empty)
                return 0L;

            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return defaultValue;
            }

            decimal trueValue;
            // There is no length pre-check here; text too large for decimal makes TryParse fail
            // and gives defaultValue.
            if (!decimal.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return defaultValue;

            // The clamp only applies upward; huge negative text such as "-99999999999999999999"
            // falls through to the range check below and gives defaultValue.
            if (trueValue > maxValueAllowed)
                return maxValueAllowed;

            if (trueValue > new decimal(long.MaxValue) || trueValue < new decimal(long.MinValue))
                return defaultValue;

            return (long)trueValue;
        }
        public static ushort ToUInt16(this object obj)
        {
            return ToUInt16(obj, 0, ushort.MaxValue);
        }
        public static ushort ToUInt16(this object obj, ushort defaultValue, ushort maxValueAllowed = ushort.MaxValue)
        {
            if (obj == null)
                return defaultValue;

            var wantStr = obj.ToString().Trim().TrimStart('0');

            if (wantStr == string.Empty)
                return 0;

            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return defaultValue;
            }

            decimal trueValue;
            if (!decimal.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return defaultValue;

            if (trueValue > maxValueAllowed)
                return maxValueAllowed;

            // Negative text passes the pattern but is caught here: "-5" gives defaultValue, while
            // "70000" was already clamped to 65535 above.
            if (trueValue > new decimal(ushort.MaxValue) || trueValue < new decimal(ushort.MinValue))
                return defaultValue;

            return (ushort)trueValue;
        }
        /// <summary>
        /// Same pipeline with no range checks; blank or all-zero text still gives zero, not
        /// defaultVal.
        /// </summary>
        public static decimal ToDecimal(this object obj, decimal defaultVal)
        {
            if (obj == null)
                return defaultVal;

            var wantStr = obj.ToString().Trim().TrimStart('0');

            if (wantStr == string.Empty)
                return decimal.Zero;

            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return defaultVal;
            }

            decimal trueValue;
            if (!decimal.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return defaultVal;

            return trueValue;
        }
        public static decimal ToDecimal(this object obj, bool isRounding = true)
        {
            // Null and every other failure return zero, since there is no caller-chosen default
            // here.
            if (obj == null)
                return decimal.Zero;

            var wantStr = obj.ToString().Trim().TrimStart('0');

            if (wantStr == string.Empty)
                return decimal.Zero;

            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return decimal.Zero;
            }

            decimal trueValue;
            if (!decimal.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return decimal.Zero;

            return trueValue;
        }
        public static float ToFloat(this object obj, float defaultVal = 0f)
        {
            if (obj == null)
                return defaultVal;

            var wantStr = obj.ToString().Trim().TrimStart('0');

            if (wantStr == string.Empty)
                return 0;

            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            // The pattern also blocks exponent forms such as "1e3" that float.TryParse would
            // otherwise accept.
            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return defaultVal;
            }

            float trueValue;
            if (!float.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return defaultVal;

            return trueValue;
        }
        public static double ToDouble(this object obj, double defaultVal = 0d)
        {
            if (obj == null)
                return defaultVal;

            var wantStr = obj.ToString().Trim().TrimStart('0');

            if (wantStr == string.Empty)
                return 0;

            if (wantStr.StartsWith("."))
                wantStr = "0" + wantStr;

            if (!Regex.IsMatch(wantStr, @"^(-|\+)?\d+(\.\d+)?$"))
            {
                return defaultVal;
            }

            double trueValue;
            if (!double.TryParse(wantStr, System.Globalization.CultureInfo.InvariantCulture, out trueValue))
                return defaultVal;

            return trueValue;
        }
        public static DateTime ToDate(this object obj)
        {
            if (obj == null)
                return new DateTime(1900, 1, 1);

            try
            {
                // Convert.ToDateTime parses with the current culture, so the accepted text depends
                // on the machine; null or a parse failure gives the fixed year-1900 fallback.
                return Convert.ToDateTime(obj.ToString());
            }
            catch
            {
                return new DateTime(1900, 1, 1);
            }
        }
        public static DateTime ToDate(this string value, string format)
        {
            try
            {
                // The text must match format exactly under invariant culture, e.g. "yyyyMMdd"
                // accepts only eight digits in that order; a null value or a mismatch throws, is
                // caught, and gives the year-1900 fallback.
                return DateTime.ParseExact(value, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }
            return new DateTime(1900, 1, 1);
        }
        /// <summary>
        /// Object转换为字符串表达形式，若对象为NULL则返回空字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>字符串</returns>
        public static string ToStr(this object obj, string defaultValue = "")
        {
            // defaultValue is used only for null; a non-null object's text is returned as it is,
            // even if empty.
            if (obj != null)
                return obj.ToString();

            return defaultValue;
        }
        public static bool ToBool(this object obj, bool defaultValue = false)
        {
            if (obj == null)
                return defaultValue;

            if (obj is bool)
                return (bool)obj;

            // A non-bool value is true only for "true" in any case or exactly "1"; anything else,
            // including " true" or "yes", is false, so defaultValue applies only to null.
            return string.Equals(obj.ToString(), "true", StringComparison.OrdinalIgnoreCase) || string.Equals(obj.ToString(), "1");
        }
        public static byte ToByte(this object obj, byte defaultValue = 0)
        {
            if (obj == null)
                return defaultValue;

            if (obj is byte)
                return (byte)obj;

            // Unparsable text gives 0 from ToInt32, not defaultValue, and fractions truncate, so
            // "abc" gives 0 and "12.7" gives 12.
            int tmp = ToInt32(obj);
            // Results outside 0 to 255, such as "300" or "-1", give defaultValue.
            if (tmp > 255)
                return defaultValue;
            if (tmp < 0)
                return defaultValue;
            return (byte)tmp;
        }
    }
}
