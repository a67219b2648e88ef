/*
 * Case-insensitive, current-culture prefix and suffix checks; the database converter uses the
 * suffix check to flag mapping keys ending in 3 or 4.
 */
using System;

namespace SetupMigration.Extensions {
	internal static class ICaseStringExtensions {
		internal static bool ICaseStartsWith(this String str, String cmp) {
			return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
		}
		internal static bool ICaseEndsWith(this String str, String cmp) {
			return str.EndsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
