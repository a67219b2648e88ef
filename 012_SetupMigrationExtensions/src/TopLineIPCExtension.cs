/*
 * Converts one migrated hardware node's key/value mapping into a new mapping for a TopLine IPC
 * camera plugin. The exported extension registers its converter under "plugin" and "TOPLINE IPC
 * *". The converter's Convert walks each incoming entry once and picks by key prefix whether to
 * copy it, replace its value with a fixed string, rename a parameter, encode a password or drop
 * it. Parameter names are looked up in a static, case-insensitive table shared by all calls, and
 * any exception is rethrown after breaking into an attached debugger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Extensions;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Prefix test that ignores case under the current culture; every key check in the
        /// converter goes through it, so "./Params/x" and "./params/x" are treated alike.
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class TopLineIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new TopLineIPCExtensionConverter(), "plugin", "TOPLINE IPC *");
        }

        internal class TopLineIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Maps source parameter names to target names, with case-insensitive lookups. Only
            /// connection.pass gets a new name, and that new name is also what triggers password
            /// encoding below.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(
                StringComparer.CurrentCultureIgnoreCase
                ) {
                    { @"connection.host", @"connection.host" },
                    { @"connection.httpsport", @"connection.httpsport" },
                    { @"connection.pass", @"connection.passEnc" },
                    { @"connection.port", @"connection.port" },
                    { @"connection.rtspport", @"connection.rtspport" },
                    { @"connection.user", @"connection.user" }
                };

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // Built from scratch, so any key matching none of the prefixes below is left out
                // of the result. Because the tests are prefix matches, a key such as "./typeinfo"
                // also counts as "./type".
                MigrationMapping targetMapping = new MigrationMapping();

                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> kv in Mapping)
                    {
                        if (kv.Key.ICaseStartsWith(@"./active")
                        || kv.Key.ICaseStartsWith(@"./category")
                        || kv.Key.ICaseStartsWith(@"./modulename")
                        || kv.Key.ICaseStartsWith(@"./subcategory")
                        || kv.Key.ICaseStartsWith(@"./type")
                        )
                        {
                            targetMapping.Add(kv);
                        }
                        else if (kv.Key.ICaseStartsWith(@"./serialnumber"))
                        {
                            // The serial number, description and subtype values are replaced by
                            // fixed strings, each created with the source value's type.
                            targetMapping.Add(kv.Key, MigrationVariant.Create(@"TopLine IPC {inc:n}", kv.Value.ValueType));
                        }
                        else if (kv.Key.ICaseStartsWith(@"./description"))
                        {
                            targetMapping.Add(kv.Key, MigrationVariant.Create(@"#G-Cam/TopLine IPC", kv.Value.ValueType));
                        }
                        else if (kv.Key.ICaseStartsWith(@"./subtype"))
                        {
                            targetMapping.Add(kv.Key, MigrationVariant.Create(@"TopLine IPC", kv.Value.ValueType));
                        }
                        else if (kv.Key.ICaseStartsWith(@"./inputs")
                        || kv.Key.ICaseStartsWith(@"./outputs")
                        || kv.Key.ICaseStartsWith(@"./modulechannels")
                        )
                        {
                            targetMapping.Add(kv);
                        }
                        else if (kv.Key.ICaseStartsWith(@"./params"))
                        {
                            // The parameter name is the text after the last '/', so
                            // "./Params/connection.user" gives "connection.user".
                            string paramOriginalName = kv.Key.Substring(kv.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(paramOriginalName))
                            {
                                // The test is on the mapped name, so it fires for connection.pass
                                // in any letter case. The plain-text value is replaced by the
                                // bytes from EncodePluginPassword and stored as ElleviaBytes under
                                // "./Params/connection.passEnc".
                                if (gscElleviaParamMap[paramOriginalName] == "connection.passEnc")
                                {
                                    Byte[] encPass = DBIHelperFunctions.EncodePluginPassword(kv.Value.AsString());
                                    targetMapping.Add("./Params/" + gscElleviaParamMap[paramOriginalName], MigrationVariant.Create(encPass, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    // Other known parameters keep their value but take the table's
                                    // spelling of the name, e.g. "CONNECTION.HOST" becomes
                                    // "./Params/connection.host".
                                    targetMapping.Add("./Params/" + gscElleviaParamMap[paramOriginalName], kv.Value);
                                }
                            }
                            else
                            {
                                // Unknown parameters are kept, not dropped: they get the "__gsc__"
                                // prefix and an Info note so they show up for manual review.
                                targetMapping.Add("./Params/__gsc__" + paramOriginalName, kv.Value, new MigrationNote { NoteType = MigrationNote.Type.Info});
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in the debugger only when one is attached. The bare throw then passes
                    // the original exception and stack trace to the caller, so no partial mapping
                    // is returned.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    throw;
                }

                // Reached only after every entry has been handled without an exception.
                return new ExtConversionResult(targetMapping, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
