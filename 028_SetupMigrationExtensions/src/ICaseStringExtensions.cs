/*
 * Adds a case-insensitive StartsWith extension, using the current culture, for matching setting
 * keys.
 */
using System;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        internal static Boolean ICaseStartsWith(this String str, String cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
