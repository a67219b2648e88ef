/*
 * Adds a prefix check that ignores case using current culture rules.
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
