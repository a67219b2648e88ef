/*
 * Adds a string extension that tests, ignoring case under the current culture, whether a string
 * starts with another.
 */
using System;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
