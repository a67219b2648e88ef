/*
 * Converts the stored settings of one camera plugin device into a new mapping during setup
 * migration. The class is exported through MEF, and SetRegistration hands a converter to the
 * registration for plugin nodes whose name fits a pattern. Convert walks every key of the old
 * mapping and handles it by prefix. Structural keys are copied, name fields get fixed placeholder
 * text, and connection parameters are renamed through a static table, with the password
 * re-encoded. Keys that match no prefix are dropped, and any exception is rethrown after breaking
 * into an attached debugger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;
using ALVEZO.Ellevia.Wrapper;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Prefix test using the current culture and ignoring case, so "./Params/x" matches
        /// "./params"; calling it on a null string throws NullReferenceException.
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class DynacolorIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Passes a new converter together with a category and a name pattern; how that pattern
            // is matched is left to the registration.
            registration.SetConverter(new DynacolorIPCExtensionConverter(), @"plugin", @"Dynacolor IPC *");
        }

        internal class DynacolorIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Shared, case-insensitive table from old parameter names to new ones; only the
            /// password entry changes its name, and that name is what Convert tests to choose the
            /// encoding path.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
                { "connection.host", @"connection.host" },
				{ "connection.httpsport", @"connection.httpsport" },
				{ "connection.pass", @"connection.passEnc" },
				{ "connection.port", @"connection.port" },
				{ "connection.rtspport", @"connection.rtspport" },
				{ "connection.user", @"connection.user" },
            };
            public override ExtConversionResult Convert(System.Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping NewMapping = new MigrationMapping();
                // Stays empty unless a module name key is seen; with several such keys, the last
                // one's message wins.
                string message = string.Empty;
                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> pair in Mapping)
                    {
                        // Because this is a prefix match, keys nested below these paths are copied
                        // unchanged too.
                        if (pair.Key.ICaseStartsWith(@"./active") || pair.Key.ICaseStartsWith(@"./category") || pair.Key.ICaseStartsWith(@"./subcategory") || pair.Key.ICaseStartsWith(@"./type"))
                        {
                            NewMapping.Add(pair);
                        }
                        else if (pair.Key.ICaseStartsWith(@"./modulename"))
                        {
                            NewMapping.Add(pair);
                            // Copies the module name and also records a warning built from its
                            // string value.
                            message = string.Format(@"The Dynacolor-Plugin {0} could not be converted! This media channel will not show pictures at all", pair.Value.AsString());
                        }
                        else if (pair.Key.ICaseStartsWith(@"./serialnumber"))
                        {
                            // The placeholder text is stored as a literal, braces included, and
                            // keeps the original value's type.
                            NewMapping.Add(pair.Key, MigrationVariant.Create(@"Dynacolor Plugin not available at G-Core  {inc:n}", pair.Value.ValueType));
                        }
                        else if (pair.Key.ICaseStartsWith(@"./description"))
                        {
                            NewMapping.Add(pair.Key, MigrationVariant.Create(@"Dynacolor Plugin not available at G-Core", pair.Value.ValueType));
                        }
                        else if (pair.Key.ICaseStartsWith(@"./subtype"))
                        {
                            NewMapping.Add(pair.Key, MigrationVariant.Create(@"Dynacolor Plugin not available at G-Core", pair.Value.ValueType));
                        }
                        else if (pair.Key.ICaseStartsWith(@"./inputs") || pair.Key.ICaseStartsWith(@"./outputs") || pair.Key.ICaseStartsWith(@"./modulechannels"))
                        {
                            NewMapping.Add(pair);
                        }
                        else if (pair.Key.ICaseStartsWith(@"./params"))
                        {
                            // Takes the text after the last slash, so "./Params/connection.pass"
                            // gives "connection.pass". Every key here starts with "./", so a slash
                            // is always found.
                            string paramName = pair.Key.Substring(pair.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(paramName))
                            {
                                if (gscElleviaParamMap[paramName] == @"connection.passEnc")
                                {
                                    // has to be set in a special way
                                    byte[] encoded = DBIHelperFunctions.EncodePluginPassword(pair.Value.AsString());
                                    // The password is stored as encoded bytes under the renamed
                                    // key, e.g. "./Params/connection.passEnc".
                                    NewMapping.Add(@"./Params/" + gscElleviaParamMap[paramName], MigrationVariant.Create(encoded, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    // Other mapped parameters keep their value and get the new
                                    // name under "./Params/".
                                    NewMapping.Add(@"./Params/" + gscElleviaParamMap[paramName], pair.Value);
                                }
                            }
                            else
                            {
                                // Parameters with no mapping are kept under a "__gsc__" prefix and
                                // tagged as an info note, so they stay visible without being read
                                // as live settings.
                                NewMapping.Add(@"./Params/__gsc__" + paramName, pair.Value, new MigrationNote() { NoteType = MigrationNote.Type.Info });

                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Pauses only when a debugger is attached; the bare throw then rethrows with
                    // the original stack trace.
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    throw;
                }
                // The result always turns the device into a dummy, even when the message is empty.
                return new ExtConversionResult(NewMapping, ExtConversionWalkthrough.Dummy, message);
            }
        }
    }
}
