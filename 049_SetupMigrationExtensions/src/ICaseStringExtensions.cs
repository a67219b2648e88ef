/*
 * Adds a case-insensitive StartsWith to strings; the comparison uses the current culture, so
 * results can depend on the thread's culture.
 */
#region

using System;

#endregion

namespace SetupMigration.Extensions
{

    internal static class ICaseStringExtensions
    {

        /// <summary>
        /// Enables StartsWith, case insensitive
        /// </summary>
        internal static bool ICaseStartsWith(this String str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
