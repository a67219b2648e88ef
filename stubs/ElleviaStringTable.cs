// Stand-in for the maker's string table (ElleviaControls.Resources), which can't be had: it holds
// plain English texts for the keys the migration core asks for and hands back the key for any other.
using System.Collections.Generic;

namespace ElleviaControls.Resources
{
    public static class ElleviaStringTable
    {
        static readonly Dictionary<string, string> _Texts = new Dictionary<string, string>
        {
            { "str_SetupMigration_TheConversionWasSuccessful", "The conversion was successful." },
            { "str_SetupMigration_NotAvailableChangedToDummy", "The device is not available any more and was changed to a dummy." },
            { "str_SetupMigration_InAdditionToGCore", "Default declarations: " },
            { "str_SetupMigration_TheConversionFailed", "No converter could convert this part." },
        };

        public static string GetResourceString(string key)
        {
            string text;
            return _Texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
