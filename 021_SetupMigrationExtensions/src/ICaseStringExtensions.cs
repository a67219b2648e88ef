using System;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// Extensions on strings like ICaseStartsWith.
    /// </summary>
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Checks whether the given string starts with the compare string, ignoring case under the current culture.
        /// </summary>
        /// <param name="str">Source string</param>
        /// <param name="cmp">Compare value</param>
        /// <returns>Compare result</returns>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            // Culture-sensitive and case-insensitive, so "./Params" and "./params" both match; a
            // null str throws, a null cmp throws ArgumentNullException.
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
