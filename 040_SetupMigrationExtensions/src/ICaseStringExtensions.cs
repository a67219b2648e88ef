/*
 * Tests whether a string starts with another, ignoring case under the current culture.
 */
namespace SetupMigration.Extensions {
    static class ICaseStringExtensions {
        internal static bool ICaseStartsWith (this string str, string cmp) {
            return str.StartsWith(cmp, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
