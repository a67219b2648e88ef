/*
 * Registers a MEF-exported converter for "plugin" nodes matching "E2 IP-Camera*" and turns each
 * node's key/value mapping into a new MigrationMapping. Convert walks the input entries once.
 * Structural keys are copied unchanged, while serial number, description and subtype get fixed
 * replacement values. Parameter keys are renamed through a static case-insensitive table, and the
 * password is re-encoded as bytes. Keys matching none of the prefixes are dropped from the result.
 */
using System;
using SetupMigration.Interfaces;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel.Composition;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Extensions;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class E2IPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new E2IPCExtensionConverter(), "plugin", "E2 IP-Camera*");
        }

        internal class E2IPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Keys are the last path segment of a "./params" entry and values are the target names
            /// placed under "./Params/". Only the password entry changes its name, and Convert
            /// tests for that target name to decide when to encode. Lookups ignore case, so
            /// "Connection.Host" also matches.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap =
                new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
                    {"connection.host",      "connection.host"     },
                    {"connection.httpsport", "connection.httpsport"},
                    {"connection.user",      "connection.user"     },
                    {"connection.pass",      "connection.passEnc"  },
                    {"connection.port",      "connection.port"     },
                    {"connection.rtspport",  "connection.rtspport" }
                };

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                try
                {
                    var lResult = new MigrationMapping();
                    foreach (var lKVp in Mapping)
                    {
                        // These are prefix tests, not equality tests, so a key such as
                        // "./typeinfo" also counts as "./type". The branch order matters only
                        // where one prefix starts another, which none of these do.
                        if ((lKVp.Key.ICaseStartsWith("./active")) ||
                            (lKVp.Key.ICaseStartsWith("./category")) ||
                            (lKVp.Key.ICaseStartsWith("./modulename")) ||
                            (lKVp.Key.ICaseStartsWith("./subcategory")) ||
                            (lKVp.Key.ICaseStartsWith("./type")))
                        {
                            lResult.Add(lKVp);
                        }
                        else if (lKVp.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // Only the value is replaced, and the original entry's value type is
                            // reused for it.
                            lResult.Add(lKVp.Key, MigrationVariant.Create("E2 IPC {inc:n}", lKVp.Value.ValueType));
                        }
                        else if (lKVp.Key.ICaseStartsWith("./description"))
                        {
                            lResult.Add(lKVp.Key, MigrationVariant.Create("#G-Cam/E2 IPC", lKVp.Value.ValueType));
                        }
                        else if (lKVp.Key.ICaseStartsWith("./subtype"))
                        {
                            lResult.Add(lKVp.Key, MigrationVariant.Create("E2 IPC", lKVp.Value.ValueType));
                        }
                        else if ((lKVp.Key.ICaseStartsWith("./inputs")) ||
                                 (lKVp.Key.ICaseStartsWith("./outputs")) ||
                                 (lKVp.Key.ICaseStartsWith("./modulechannels")))
                        {
                            lResult.Add(lKVp);
                        }
                        else if (lKVp.Key.ICaseStartsWith("./params"))
                        {
                            // This takes the text after the last '/'. For example,
                            // "./params/connection.host" gives "connection.host", while a bare
                            // "./params" key gives "params", which is not in the table and so
                            // lands in the unmapped branch.
                            var lsParamkey = lKVp.Key.Substring(lKVp.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(lsParamkey))
                            {
                                if (gscElleviaParamMap[lsParamkey] == "connection.passEnc")
                                {
                                    // The password is read as a string and stored as ElleviaBytes,
                                    // so this is the one entry whose value type changes.
                                    var lbPassword = ALVEZO.Ellevia.Wrapper.DBI.DBIHelperFunctions.EncodePluginPassword(lKVp.Value.AsString());
                                    lResult.Add("./Params/" + gscElleviaParamMap[lsParamkey], MigrationVariant.Create(lbPassword, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    lResult.Add("./Params/" + gscElleviaParamMap[lsParamkey], lKVp.Value);
                                }
                            }
                            else
                            {
                                // Unmapped parameters are kept under a "__gsc__" prefix with a
                                // info note so they can be reviewed after migration.
                                lResult.Add("./Params/__gsc__" + lsParamkey, lKVp.Value, new MigrationNote { NoteType = MigrationNote.Type.Info });
                            }
                        }
                    }
                    return new ExtConversionResult(lResult);
                }
                catch (Exception)
                {
                    // Breaks only when a debugger is attached; the bare throw then rethrows the
                    // exception with its original stack trace.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw;
                }
            }
        }
    }
}
