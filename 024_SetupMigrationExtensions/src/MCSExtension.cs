/*
 * Registers a converter that copies each entry of a hardware setting mapping into a new mapping.
 * Keys matching the module channel licensing pattern are kept with a note marking them
 * unnecessary, keys starting with the subtype prefix get a fixed text value, and the rest pass
 * through unchanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class MCSExtension : SetupMigration.Interfaces.ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new MCSConverter(), "plugin", "MCS");
        }

        internal class MCSConverter : ISetupMigrationHardwareConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var NewMap = new MigrationMapping();

                try
                {
                    foreach (var s in Mapping)
                    {
                        if (StringEx.IsLike(s.Key, "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                        {
                            NewMap.Add(s, new MigrationNote() { NoteType = MigrationNote.Type.Useless, Message = "Unnecessary in G-Core" });
                        }
                        else if (s.Key.ICaseStartsWith("./subtype"))
                        {
                            // Keeps the old value's type for the replacement text.
                            NewMap.Add(s.Key, MigrationVariant.Create("Media Channel Simulator", s.Value.ValueType));
                        }
                        else
                            NewMap.Add(s);
                    }
                }
                catch (Exception)
                {
                    // Breaks only under an attached debugger; the bare throw keeps the original
                    // stack trace, and no partial mapping is returned.
                    if (Debugger.IsAttached) Debugger.Break();

                    throw;
                }
                return new ExtConversionResult(NewMap, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
