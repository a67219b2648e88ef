/*
 * Adds a string extension that tests for a prefix under the current culture while ignoring case.
 */
namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
