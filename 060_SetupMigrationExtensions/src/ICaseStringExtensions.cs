/*
 * Adds a case-insensitive, current-culture prefix test to strings, used here for matching mapping
 * keys.
 */
using System;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith( this string str, string cmp )
        {
            return str.StartsWith( cmp, StringComparison.CurrentCultureIgnoreCase );
        }
    }
}
