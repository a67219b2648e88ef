/*
 * Registers a converter, found through the exported ISetupMigrationExtension, for entries matched
 * by the strings "plugin" and "Basler IPC *". The converter walks every key of the incoming
 * mapping and sorts it by case-insensitive path prefix. Structural keys are copied unchanged.
 * Identity fields get fixed replacement text. Parameters are renamed through a lookup table, with
 * the password encoded to bytes. Keys matching no prefix are left out of the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class BaslerIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new BaslerIPCExtensionConverter(), "plugin", "Basler IPC *");
        }

        internal class BaslerIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Keyed by the last path segment of a parameter key, ignoring case; every target
            /// equals its source except the password, which becomes connection.passEnc.
            /// </summary>
            static Dictionary<String, String> gscElleviaParamMap = new Dictionary<String, String>(StringComparer.CurrentCultureIgnoreCase)
            {
                { "connection.host",        "connection.host" },
                { "connection.httpsport",   "connection.httpsport" },
                { "connection.pass",        "connection.passEnc" },
                { "connection.port",        "connection.port" },
                { "connection.rtspport",    "connection.rtspport" },
                { "connection.user",        "connection.user" },
            };

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<String, MigrationVariant> Mapping)
            {
                MigrationMapping lElleviaMigrMap = new MigrationMapping();

                try
                {
                    foreach (KeyValuePair<String, MigrationVariant> lKVP in Mapping)
                    {
                        // Matching is by prefix, so a key such as "./typeExtra" also falls into
                        // this branch.
                        if (lKVP.Key.ICaseStartsWith("./active") ||
                            lKVP.Key.ICaseStartsWith("./category") ||
                            lKVP.Key.ICaseStartsWith("./modulename") ||
                            lKVP.Key.ICaseStartsWith("./subcategory") ||
                            lKVP.Key.ICaseStartsWith("./type"))
                        {
                            lElleviaMigrMap.Add(lKVP);
                        }
                        else if (lKVP.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The old serial number is discarded; only its value type is kept with
                            // the fixed template text.
                            lElleviaMigrMap.Add(lKVP.Key, MigrationVariant.Create("Basler IPC {inc:n}", lKVP.Value.ValueType));
                        }
                        else if (lKVP.Key.ICaseStartsWith("./description"))
                        {
                            lElleviaMigrMap.Add(lKVP.Key, MigrationVariant.Create("#Basler IPC", lKVP.Value.ValueType));
                        }
                        else if (lKVP.Key.ICaseStartsWith("./subtype"))
                        {
                            lElleviaMigrMap.Add(lKVP.Key, MigrationVariant.Create("Basler IPC", lKVP.Value.ValueType));
                        }
                        else if (lKVP.Key.ICaseStartsWith("./inputs") ||
                                 lKVP.Key.ICaseStartsWith("./outputs") ||
                                 lKVP.Key.ICaseStartsWith("./modulechannels"))
                        {
                            lElleviaMigrMap.Add(lKVP);
                        }
                        else if (lKVP.Key.ICaseStartsWith("./params"))
                        {
                            // The text after the last '/' picks the table entry, e.g.
                            // "./Params/Connection/Pass" gives "Pass", which maps to
                            // "./Params/connection.passEnc"; a bare "./params" gives "params",
                            // which is not in the table.
                            String lRight = lKVP.Key.Substring(lKVP.Key.LastIndexOf('/') + 1);

                            if (gscElleviaParamMap.ContainsKey(lRight) == true)
                            {
                                // This exact, case-sensitive check against the table's target name
                                // is what routes the password to encoding.
                                if (gscElleviaParamMap[lRight] == "connection.passEnc")
                                {
                                    // The plain text password is replaced by its encoded bytes, so
                                    // the output stores ElleviaBytes instead of the original value
                                    // type.
                                    Byte[] lRes = DBIHelperFunctions.EncodePluginPassword(lKVP.Value.AsString());
                                    lElleviaMigrMap.Add("./Params/" + gscElleviaParamMap[lRight], MigrationVariant.Create(lRes, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    lElleviaMigrMap.Add("./Params/" + gscElleviaParamMap[lRight], lKVP.Value);
                                }
                            }
                            else
                            {
                                // Unknown parameters keep their value under a prefixed name and
                                // carry an Obsolete note.
                                lElleviaMigrMap.Add("./Params/__gsc__" + lRight, lKVP.Value, new MigrationNote { NoteType = MigrationNote.Type.Obsolete });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in the debugger only when one is attached; the rethrow then keeps the
                    // original stack and returns no partial mapping.
                    if (Debugger.IsAttached == true)
                        Debugger.Break();

                    throw;
                }

                // Reports the collected mapping as a conversion, passing an empty string as the
                // third argument.
                return new ExtConversionResult(lElleviaMigrMap, ExtConversionWalkthrough.Conversion, String.Empty);
            }
        }
    }
}
