/*
 * Exports, through MEF, an extension that registers a hardware converter with SetConverter under
 * the strings "plugin" and "Skidata2GB". The converter walks every entry of the given mapping and
 * builds a new one. Licence flag entries go in as notes instead of values. Serial-number and
 * subtype entries keep their key and value type but get a fixed string value. All other entries
 * are copied unchanged. Any exception is rethrown, after first breaking into a debugger if one is
 * attached.
 */
namespace SetupMigration.Extensions
{
    using System;
    using SetupMigration.Interfaces;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ComponentModel.Composition;

    [Export (typeof (ISetupMigrationExtension))]
    public class Skidata2GBExtension : ISetupMigrationExtension
    {
        public void SetRegistration (ISetupMigrationRegistration registration)
        {
            registration.SetConverter (new Skidata2GBConverter (),
                "plugin", "Skidata2GB");
        }


        internal class Skidata2GBConverter : ISetupMigrationHardwareConverter
        {
            public override ExtConversionResult Convert (Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var result = new MigrationMapping ();
                try {
                    foreach (var current_Map in Mapping) {
                        // Licence flags are dropped from the values, and each one is recorded with
                        // a useless note instead.
                        if (current_Map.Key.IsLike ("./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase)) {
                            result.Add (current_Map, new MigrationNote {
                                NoteType = MigrationNote.Type.Useless,
                                Message = "Unnecessary in G-Core"
                            });
                            continue;
                        }

                        // This is a prefix match that ignores case, so keys such as
                        // "./SerialNumber" or "./serialnumber/extra" also land here. The checks
                        // run in order, and continue makes the first match win.
                        if (current_Map.Key.ICaseStartsWith ("./serialnumber")) {
                            result.Add (current_Map.Key, MigrationVariant.Create ("Skidata2GBSerial", current_Map.Value.ValueType));
                            continue;
                        }
                        if (current_Map.Key.ICaseStartsWith ("./subtype")) {
                            result.Add (current_Map.Key, MigrationVariant.Create ("Skidata2GB", current_Map.Value.ValueType));
                            continue;
                        }

                        result.Add (current_Map);
                    }
                } catch (Exception) {
                    if (Debugger.IsAttached) {
                        Debugger.Break ();
                    }
                    // The bare throw keeps the original stack trace, so callers see the same
                    // failure with or without a debugger.
                    throw;
                }
                return new ExtConversionResult (result);
            }
        }

    }

}
