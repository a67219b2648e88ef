/*
 * Registers a hardware converter, exported through MEF, for plugin nodes matching "GbfStreamer*",
 * and rewrites the settings of such a node during setup migration. Convert walks the incoming
 * key/value mapping once and copies each pair into a new MigrationMapping. Licence channel keys
 * get a note, serial number keys get a fixed template value and subtype keys get a fixed name. The
 * result is wrapped as a Conversion walkthrough with an empty message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Extensions;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class GBFStreamerExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Binds a new converter instance to the "plugin" category with a wildcard name
            // pattern.
            registration.SetConverter(new GBFStreamerConverter(), "plugin", "GbfStreamer*");
        }

        internal class GBFStreamerConverter : ISetupMigrationHardwareConverter
        {
            #region ISetupMigrationHardwareConverter Methods
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {

                MigrationMapping conv = new MigrationMapping();
                try
                {
                    foreach (var pair in Mapping)
                    {
                        // Licence entries stay in the result but carry a useless note, so the user
                        // sees they are no longer needed.
                        if (pair.Key.IsLike("./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                        {
                            conv.Add(pair, new MigrationNote()
                                {
                                    NoteType = MigrationNote.Type.Useless,
                                    Message = "Unnecessary in G-Core"
                                });
                        }
                        else if (pair.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // Any key starting with ./serialnumber is replaced, not only the exact
                            // key, and the new value keeps the original's value type.
                            conv.Add(pair.Key, MigrationVariant.Create("GBF Streamer {inc:n}", pair.Value.ValueType));
                        }
                        else if (pair.Key.ICaseStartsWith("./subtype"))
                        {
                            conv.Add(pair.Key, MigrationVariant.Create("GBF Streamer", pair.Value.ValueType));
                        }
                        else
                        {
                            conv.Add(pair);
                        }
                    }

                    return new ExtConversionResult(conv,
                        ExtConversionWalkthrough.Conversion,
                        string.Empty);
                }
                catch (Exception)
                {
                    // Pauses under a debugger before rethrowing so the failing state can be
                    // inspected; the bare throw keeps the original stack trace.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    throw;
                }

            }
            #endregion

        }
    }
}
