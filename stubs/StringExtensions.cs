// Stand-in for LORVIVIO.Base.Extensions, which cannot be had: only the members the commands call.
using System;
using System.Globalization;

namespace LORVIVIO.Base.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Formats the string with the specified arguments using the current culture.
        /// </summary>
        public static string FormatCurrent(this string format, params object[] args)
        {
            return String.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats the value with the specified format using the invariant culture.
        /// </summary>
        public static string ToStringInvariant(this int value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
