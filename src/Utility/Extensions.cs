using System;
using System.Globalization;

namespace Utility.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The date and time the trimmed text gives in the format, or null when it does not match.
        /// </summary>
        public static DateTime? toDate(this string sText, string sFormat)
        {
            DateTime dt;
            if (sText != null && DateTime.TryParseExact(sText.Trim(), sFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
            return null;
        }
    }
}
