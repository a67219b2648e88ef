/*
 * Exposes a MEF export whose SetRegistration hands the registration a JournalConverter together
 * with the "plugin" and "GscJournal" strings. The converter copies the incoming setting dictionary
 * into a new MigrationMapping in a single pass. For each entry, the first key rule that matches
 * decides what is added, and the other rules are skipped. Any exception breaks into a debugger if
 * one is attached and is then rethrown, so no partial mapping is returned.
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
    public class JournalExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new JournalConverter(), "plugin","GscJournal");
        }

        internal class JournalConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Walks every setting once; licence flags become useless notes, serial number and
            /// subtype get fixed values, everything else passes through.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var result = new MigrationMapping();
                try
                {
                    
                    foreach (var item in Mapping)
                    {
                        //remove license 
                        if (StringEx.IsLike(item.Key, "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                        {
                            result.Add(item, new MigrationNote()
                            {
                                NoteType = MigrationNote.Type.Useless,
                                Message = "Unnecessary in G-Core",
                            });
                            // The continue stops a licence entry from also being added unchanged
                            // at the end of the loop.
                            continue;
                        }
                        
                        //journal plugin specific
                        if (item.Key.ICaseStartsWith("./serialnumber")){
                            result.Add(item.Key, MigrationVariant.Create("ElleviaJournalSerial", item.Value.ValueType));
                            continue; 
                        }
                        if (item.Key.ICaseStartsWith("./subtype"))
                        {
                            result.Add(item.Key, MigrationVariant.Create("Journal", item.Value.ValueType));
                            continue; 
                        }

                        // Entries matching no rule are added as they are.
                        result.Add(item);
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    // A bare throw keeps the original stack trace, and the break only fires when a
                    // debugger is attached.
                    throw;
                }
                return new ExtConversionResult(result, ExtConversionWalkthrough.Conversion, "");
            }
        }

    }
}
