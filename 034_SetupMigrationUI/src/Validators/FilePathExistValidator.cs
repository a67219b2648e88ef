namespace SetupMigration.UI.Validators
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Controls;

    public class FilePathExistValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null counts as empty, and quotes are trimmed and variables expanded as in the view
            // model so the same input passes both.
            var path = Environment.ExpandEnvironmentVariables((value == null ? "" : value.ToString()).Trim().Trim('"'));
            if (String.IsNullOrEmpty(path))
            {
                return new ValidationResult(false, "Must give a path");                
            }

            if (File.Exists(path))
            {
                // Only the ending is checked, so any extension ending in "set" is accepted,
                // ".xset" and ".set" included.
                if(Path.GetExtension(path).ToLower().EndsWith("set"))
                    return new ValidationResult(true, null);
                return new ValidationResult(false, @"given file does not end with the "".xset"" or "".set"" file extension");
            }

            // A directory path also ends up here, since File.Exists is false for directories.
            return new ValidationResult(false, "File not found");            
        }
    }
}
