/*
 * Removes every line-break character from a string and joins the remaining text together.
 */
using System;
using System.Diagnostics.Contracts;

namespace Solnoto.Extensions
{
    public static class StringExtensions
    {
        public static string RemoveLineEndings(this string value)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // U+2028 and U+2029 are the Unicode line and paragraph separators.
            var lineSeparator = ((char)0x2028).ToString();
            var paragraphSeparator = ((char)0x2029).ToString();
            return value.Replace("\r\n", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty).Replace(lineSeparator, string.Empty).Replace(paragraphSeparator, string.Empty);
        }
    }
}
