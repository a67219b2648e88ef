/*
 * Case-insensitive prefix test under the current culture, used to match migration mapping keys.
 */
using System;

namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this String str, String cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
