/*
 * Provides a case-insensitive prefix check on strings using the current culture's comparison
 * rules.
 */
using System;

namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
