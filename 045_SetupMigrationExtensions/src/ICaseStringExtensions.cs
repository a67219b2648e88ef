/*
 * Prefix test that ignores case under the current culture's comparison rules.
 */
using System;

namespace SetupMigration.Extensions
{
  internal static class ICaseStringExtensions
  {
    internal static bool ICaseStartsWith(this string str, string cmp)
    {
      return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
    }
  }
}
