/*
 * Adds a string extension method that tests for a prefix, ignoring case under current-culture
 * rules.
 */
namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
