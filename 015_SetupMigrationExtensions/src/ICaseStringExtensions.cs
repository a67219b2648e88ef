using System;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// StartsWith with Comparison type CurrentCultureIgnoreCase.
    /// </summary>
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Determines whether this string instance starts with the specified string, using <see cref="StringComparison.CurrentCultureIgnoreCase" />.
        /// </summary>
        /// <param name="str">Base string.</param>
        /// <param name="cmp">The string to compare.</param>
        /// <returns>
        ///     <c>true</c> if the string instance starts with <c>cmp</c>; otherwise, <c>false</c>.
        /// </returns>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            // The comparison follows the current culture, so prefix matching of keys can differ
            // between machines with different culture settings.
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
