/*
 * Adds a case-insensitive prefix test on strings, using current-culture rules, which the
 * converters use to match migration keys.
 */
using System;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Shortcut for StartsWith(_, CurrentCultureIgnoreCase)
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
