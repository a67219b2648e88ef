using System;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// Extension methods for stirngs to ignore case.
    /// </summary>
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Determines whether the beginning of this string instance matches the specified string while ignoring case.
        /// </summary>
        /// <param name="str">The object on which ICaseStartsWith is called.</param>
        /// <param name="cmp">The string to comapre with.</param>
        /// <returns>true if cmp matches the beginning of this string; otherwise, false.</returns>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            // Uses the current culture rather than ordinal comparison, so results for non-ASCII
            // keys can vary by machine locale. Throws if cmp is null, and an empty cmp always
            // matches.
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
