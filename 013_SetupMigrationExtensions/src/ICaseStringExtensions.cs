/*
 * Prefix test ignoring case under the current culture, used for migration key matching.
 */
using System;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this String str, String cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
