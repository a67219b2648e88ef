/*
 * Registers a hardware converter for the "plugin" category named "ACS Keba Passador" and rewrites
 * that device's migration mapping entry by entry. Licensed keys under module channels get a note
 * marking them as unnecessary. Serial number and subtype values are replaced by the device name,
 * and every other entry is copied unchanged.
 */
using SetupMigration.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;


namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Case-insensitive prefix test under the current culture, so "./SerialNumber1" matches
        /// "./serialnumber".
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
            => str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
    }

    [Export(typeof(Interfaces.ISetupMigrationExtension))]
    public class ACSKebaPassadorExtension : Interfaces.ISetupMigrationExtension
    {
        public void SetRegistration(Interfaces.ISetupMigrationRegistration registration)
        {
            // The MEF export above lets the host find this extension, which then binds the
            // converter under both strings.
            registration.SetConverter(new ACSKebaPassadorConverter(), "plugin", "ACS Keba Passador");
        }

        internal class ACSKebaPassadorConverter : Interfaces.ISetupMigrationHardwareConverter
        {
            public override Interfaces.ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var result = new MigrationMapping();

                try
                {
                    foreach (var variant in Mapping)
                    {
                        // Tested first, so a key matching this pattern gets the note instead of
                        // being copied.
                        if (StringEx.IsLike(variant.Key, "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                        {
                            result.Add(variant, new MigrationNote()
                            {
                                NoteType = MigrationNote.Type.Useless,
                                Message = "Unnecessary in G-Core"
                            });
                        }
                        else if (variant.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // Keeps the original value type but sets the value to the device name,
                            // for every key with this prefix.
                            result.Add(variant.Key, MigrationVariant.Create("ACS Keba Passador", variant.Value.ValueType));
                        }
                        else if (variant.Key.ICaseStartsWith("./subtype"))
                        {
                            result.Add(variant.Key, MigrationVariant.Create("ACS Keba Passador", variant.Value.ValueType));
                        }
                        else
                        {
                            result.Add(variant);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in an attached debugger before rethrowing, so the caller still
                    // receives the original exception.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    throw;
                }

                return new Interfaces.ExtConversionResult(result, default(Interfaces.ExtConversionWalkthrough), "");
            }
        }
    }
}
