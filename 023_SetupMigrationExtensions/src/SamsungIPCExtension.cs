/*
 * Converts a migrated "Samsung IPC" plugin node's settings into the target layout, and is exported
 * through MEF so the migration host can discover it. SetRegistration attaches the converter to
 * "plugin" nodes matching "Samsung IPC *". Convert walks every source key by prefix and does one
 * of four things: copies structural entries unchanged, replaces identity fields with fixed Samsung
 * IPC values, renames known connection parameters (encoding the password), or forwards unknown
 * parameters under a prefixed name with an info note. Keys matching no prefix are left out of the
 * result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using System.Diagnostics;

using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Compares with the current culture and ignores case, so "./Params/x" and "./params/x"
        /// both match the same branch.
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class SamsungIPCExtension : ISetupMigrationExtension
    {
        #region ISetupMigrationExtension Members
        public void SetRegistration(
            ISetupMigrationRegistration registration)
        {
            // The converter instance is stateless apart from the static parameter map, so one
            // instance serves every matching node.
            registration.SetConverter(new SamsungIPCExtensionConverter(), "plugin", "Samsung IPC *");
        }

        internal class SamsungIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
                /// <summary>
                /// Maps source parameter names to target names, and lookups ignore case. Only
                /// "connection.pass" changes name, to "connection.passEnc", and Convert uses that
                /// target name to decide when to encode.
                /// </summary>
                static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) {
                    {"connection.host", "connection.host"},
                    {"connection.httpsport", "connection.httpsport"},
                    {"connection.pass", "connection.passEnc"},
                    {"connection.port", "connection.port"},
                    {"connection.rtspport", "connection.rtspport"},
                    {"connection.user", "connection.user"},
                };

            public override ExtConversionResult Convert(Guid NodeID, System.Collections.Generic.Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping converted = new MigrationMapping();

                try
                {
                    // An entry that matches none of the prefix branches below is not added, so it
                    // is silently dropped from the converted mapping.
                    foreach (var value in Mapping)
                    {
                        if (value.Key.ICaseStartsWith("./active") ||
                            value.Key.ICaseStartsWith("./category") ||
                            value.Key.ICaseStartsWith("./modulename") ||
                            value.Key.ICaseStartsWith("./subcategory") ||
                            value.Key.ICaseStartsWith("./type"))
                        {
                            converted.Add(value);
                        }
                        else if (value.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The original serial number is discarded. Only its value type is
                            // kept, and the literal template text is stored in its place.
                            converted.Add(value.Key, MigrationVariant.Create("Samsung IPC {inc:n}", value.Value.ValueType));
                        }
                        else if (value.Key.ICaseStartsWith("./description"))
                        {
                            converted.Add(value.Key, MigrationVariant.Create("#Samsung IPC", value.Value.ValueType));
                        }
                        else if (value.Key.ICaseStartsWith("./subtype"))
                        {
                            converted.Add(value.Key, MigrationVariant.Create("Samsung IPC", value.Value.ValueType));
                        }
                        else if (value.Key.ICaseStartsWith("./inputs") ||
                                 value.Key.ICaseStartsWith("./outputs") ||
                                 value.Key.ICaseStartsWith("./modulechannels"))
                        {
                            converted.Add(value);
                        }
                        else if (value.Key.ICaseStartsWith("./params"))
                        {   // convert known parameters properly:
                            // Takes the text after the last slash. For example,
                            // "./params/connection.pass" gives "connection.pass", and a key
                            // without a slash yields the whole key.
                            var paramName = value.Key.Substring(value.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(paramName))
                            {   // password encoding ->
                                if (gscElleviaParamMap[paramName] == "connection.passEnc")
                                {
                                    // The password is read as a string, encoded, and stored as
                                    // ElleviaBytes rather than in its original type.
                                    var encpass = DBIHelperFunctions.EncodePluginPassword(value.Value.AsString());
                                    converted.Add(@"./Params/" + gscElleviaParamMap[paramName],
                                                  MigrationVariant.Create(encpass, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    // Known non-password parameters keep their source value but
                                    // are written under the "./Params/" path with the mapped name.
                                    converted.Add(@"./Params/" + gscElleviaParamMap[paramName], value.Value);
                                }
                            }
                            else
                            {   // forward notes for unknown parameters:
                                // For example, "./params/foo" becomes "./Params/__gsc__foo", and
                                // the attached Info note flags it for review.
                                converted.Add(@"./Params/__gsc__" + paramName, value.Value,
                                    new MigrationNote() { NoteType = MigrationNote.Type.Info });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // This only pauses when a debugger is attached. The rethrow keeps the original
                    // exception and stack for the caller.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw;
                }

                // The result carries the converted mapping with the Conversion walkthrough and an
                // empty string argument.
                return new ExtConversionResult(converted, ExtConversionWalkthrough.Conversion, "");
            }
        }

        #endregion
    }
}
