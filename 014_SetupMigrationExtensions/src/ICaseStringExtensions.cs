/*
 * Adds a case-insensitive prefix test on strings that uses the current culture.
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
