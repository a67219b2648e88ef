/*
 * Lets MEF discovery register a converter under "plugin" and "ACS Garny" that rewrites a node's
 * setup key/value mapping. Convert walks every entry: licensed module channel keys are kept with a
 * note marking them useless, and serial number and subtype values become the text "ACS Garny" with
 * the original value type. All other entries are copied unchanged. Failures rethrow after breaking
 * into an attached debugger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    [Export(typeof (ISetupMigrationExtension))]
    public class ACSGarnyExtension : ISetupMigrationExtension
    {
        internal class ACSGarnyConverter : ISetupMigrationHardwareConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var result = new MigrationMapping();
                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> pair in Mapping)
                    {
                        // Checks run in order and the first match wins; the later tests are prefix
                        // matches, so a key such as "./SerialNumber2" is also replaced.
                        if (pair.Key.IsLike(@"./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                            result.Add(pair, new MigrationNote {NoteType = MigrationNote.Type.Useless, Message = "Unnecessary in G-Core"});
                        else if (pair.Key.ICaseStartsWith(@"./serialnumber"))
                            result.Add(pair.Key, MigrationVariant.Create("ACS Garny", pair.Value.ValueType));
                        else if (pair.Key.ICaseStartsWith(@"./subtype"))
                            result.Add(pair.Key, MigrationVariant.Create("ACS Garny", pair.Value.ValueType));
                        else
                            result.Add(pair);
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                return new ExtConversionResult(result);
            }
        }

        #region ISetupMigrationExtension Member

        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new ACSGarnyConverter(), "plugin", "ACS Garny");
        }

        #endregion
    }
}
