/*
 * Converts an ACS Inform node's setup entries into a new migration mapping, registered through MEF
 * so the host can call SetRegistration. Each key is tested in order: licensing entries are kept
 * with an attached note, serial-number and subtype entries get the fixed string "ACS Inform" in
 * place of their value, and every other entry is copied as is.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    using Mapping = Dictionary<string, MigrationVariant>;

    /// <summary>
    /// MEF export under the interface type is what lets a composition container discover and create
    /// this class.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class ACSInformExtension : ISetupMigrationExtension
    {
        public void SetRegistration(SetupMigration.Interfaces.ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new ACSInformConverter(), "plugin", "ACS Inform");
        }

        internal class ACSInformConverter : SetupMigration.Interfaces.ISetupMigrationHardwareConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Mapping Mapping)
            {
                MigrationMapping migMap = new MigrationMapping();
                try
                {
                    // The branches are checked in order, so a key matching the licensing pattern
                    // never reaches the prefix tests.
                    foreach (KeyValuePair<string, MigrationVariant> keyValue in Mapping)
                    {
                        // Licensing entries are copied through with a useless note attached rather
                        // than being dropped.
                        if (StringEx.IsLike(keyValue.Key, "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                        {
                            migMap.Add(keyValue, new MigrationNote{NoteType = MigrationNote.Type.Useless,
                                Message = "Unnecessary in G-Core"});
                            continue;
                        }
                        else if (keyValue.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The value keeps its original ValueType but its content becomes the
                            // fixed string, e.g. "./serialnumber" = 12345 becomes "ACS Inform".
                            migMap.Add(keyValue.Key,
                                       MigrationVariant.Create("ACS Inform", keyValue.Value.ValueType));
                            continue;
                        }
                        else if (keyValue.Key.ICaseStartsWith("./subtype"))
                        {
                            migMap.Add(keyValue.Key,
                                       MigrationVariant.Create("ACS Inform", keyValue.Value.ValueType));
                            continue;
                        }
                        //else fall-through and add
                        migMap.Add(keyValue);
                    }
                }
                catch (Exception)
                {
                    // The exception is rethrown with its stack intact and no partial mapping is
                    // returned; the break happens only under a debugger.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw;
                }
                return new ExtConversionResult(migMap);
            }
        }
    }
}
