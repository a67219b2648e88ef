using System;

namespace SetupMigration.Extensions
{
	/// <summary>
	/// Implementation class for Static String-Extensions that are handling case-insensitive Strings
	/// </summary>
	static internal class ICaseStringExtensions
	{
		/// <summary>
		/// Convenience method to keep the code more readable
		/// </summary>
		static internal bool ICaseStartsWith(this String str, String cmp)
		{
			// Uses the current culture, so results may differ between machines with different
			// culture settings.
			return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
		}
	}//eoc
}//eons
