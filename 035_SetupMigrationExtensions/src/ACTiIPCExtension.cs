/*
 * Converts one camera node's migration settings into a new mapping, keyed by setting path. The
 * exported extension registers the nested converter, and the converter's Convert walks every input
 * entry once. Each entry is sorted by key prefix: some are copied unchanged, some get fixed
 * placeholder text, connection parameters are renamed, and any other key is dropped. The result is
 * always flagged as a dummy walkthrough, with a warning text if a module name was seen.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions
    {
        /// <summary>
        /// Compares with current-culture rules, ignoring case, so "./params/Host" counts as
        /// starting with "./Params".
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class ACTiIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Hands the converter to the registration under the two given keys; the converter
            // keeps no state between calls.
            registration.SetConverter(new ACTiIPCExtensionConverter(), "plugin", "ACTi IP camera *");
        }

        internal class ACTiIPCExtensionConverter
                : ISetupMigrationHardwareConverter // inherit from ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Old parameter names to new ones, matched ignoring case; a name not listed here is
            /// kept but moved under the "__gsc__" prefix.
            /// </summary>
            private static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
            {
                { "Host", "connection.host" },
                { "HTTPPort", "connection.port" },
                { "User", "connection.user" },
                { "Pass", "connection.passEnc" }
            };

            /// <summary>
            /// Keys matching no prefix below are left out of the result entirely.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping ret = new MigrationMapping();
                string messages = string.Empty;

                try
                {
                    foreach (var cur in Mapping)
                    {
                        if (cur.Key.ICaseStartsWith("./Active") ||
                            cur.Key.ICaseStartsWith("./Category") ||
                            cur.Key.ICaseStartsWith("./SubCategory") ||
                            cur.Key.ICaseStartsWith("./Type"))
                        {
                            ret.Add(cur);
                        }
                        else if (cur.Key.ICaseStartsWith("./ModuleName"))
                        {
                            ret.Add(cur);
                            // Only the last module name seen survives, because each match
                            // overwrites the message.
                            messages = string.Format("The ACTi-Plugin {0} could not be converted! This media channel will not show pictures at all", cur.Value.AsString());
                        }
                        else if (cur.Key.ICaseStartsWith("./SerialNumber"))
                        {
                            // The original value type is kept so the replaced entry still fits the
                            // slot it came from.
                            ret.Add(cur.Key, MigrationVariant.Create("ACTiIPC not available at G-Core {inc:n}", cur.Value.ValueType));
                        }
                        else if (cur.Key.ICaseStartsWith("./Description"))
                        {
                            ret.Add(cur.Key, MigrationVariant.Create("ACTiIPC not available at G-Core", cur.Value.ValueType));
                        }
                        else if (cur.Key.ICaseStartsWith("./SubType"))
                        {
                            ret.Add(cur.Key, MigrationVariant.Create("ACTiIPC not available at G-Core", cur.Value.ValueType));
                        }
                        else if (cur.Key.ICaseStartsWith("./Inputs") ||
                                 cur.Key.ICaseStartsWith("./Outputs") ||
                                 cur.Key.ICaseStartsWith("./ModuleChannels"))
                        {
                            ret.Add(cur);
                        }
                        else if (cur.Key.ICaseStartsWith("./Params"))
                        {
                            // parse connection parameters from given param entries
                            string paramName = cur.Key.Substring(cur.Key.LastIndexOf('/') + 1);

                            // The name is the text after the last slash, e.g. "./Params/HTTPPort"
                            // gives "HTTPPort", stored as "./Params/connection.port".
                            if (gscElleviaParamMap.ContainsKey(paramName))
                            {
                                // The password is the only mapped parameter whose value is
                                // transformed: it is encoded to bytes and stored with the bytes
                                // node type instead of the source value's type.
                                if (gscElleviaParamMap[paramName] == "connection.passEnc")
                                {
                                    byte[] encPassword = DBIHelperFunctions.EncodePluginPassword(cur.Value.AsString());
                                    ret.Add(@"./Params/" + gscElleviaParamMap[paramName], MigrationVariant.Create(encPassword, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    ret.Add(@"./Params/" + gscElleviaParamMap[paramName], cur.Value);
                                }
                            }
                            else
                            {
                                // Prefix parameters with '__gsc__'
                                ret.Add("./Params/__gsc__" + paramName, cur.Value, new MigrationNote() { NoteType = MigrationNote.Type.Info });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A debugger stops here for inspection; without one the exception just passes
                    // on.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                // The camera is not available any more, so the result marks the channel as a dummy.
                return new ExtConversionResult(ret, ExtConversionWalkthrough.Dummy, messages);
            }
        }
    }
}
