/*
 * Adds a culture-aware, case-insensitive prefix test used for matching mapping keys.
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
