/*
 * Gives strings a prefix test that ignores case under the current culture's comparison rules.
 */
namespace SetupMigration.Extensions
{
    using System;

    static internal class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith (this string str, string cmp)
        {
            return str.StartsWith (cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
