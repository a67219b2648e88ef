/*
 * Registers a converter for plugin nodes whose names match "Axis IP-Camera*" and rewrites each
 * source entry into a target mapping. Convert walks every input entry once, and the first matching
 * prefix branch decides its fate. Some keys are copied unchanged, while serial number, description
 * and subtype get fixed text values. Keys under params are renamed through the static name table,
 * and the password is encoded to bytes. Parameters the table lacks are kept under a prefixed name
 * with an info note.
 */
using SetupMigration.Extensions;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class AxisIPCExtension : SetupMigration.Interfaces.ISetupMigrationExtension
    {

        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // One converter instance is created here and bound to the "plugin" category with a
            // wildcard name pattern.
            registration.SetConverter(new AxisIPCConverter(), "plugin", "Axis IP-Camera*");
        }

        internal class AxisIPCConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Keys are source parameter names, meaning the last path segment, and values are
            /// target names. Only the password entry is renamed, and Convert checks for its target
            /// name to decide when to encode. Lookups ignore case under the current culture.
            /// </summary>
            private static Dictionary<string, string> gscElleviaParamMap;

            static AxisIPCConverter()
            {
                gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
                {
                    { "connection.host", "connection.host" },
                    { "connection.httpsport", "connection.httpsport" },
                    { "connection.pass", "connection.passEnc" },
                    { "connection.port", "connection.port" },
                    { "connection.rtspport", "connection.rtspport" },
                    { "connection.user", "connection.user" }
                };
            }

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var lTargetMapping = new MigrationMapping();
                try
                {
                    foreach (var varItem in Mapping)
                    {
                        // Prefix checks ignore case, and the first matching branch wins, so a key
                        // such as "./ActiveState" is also treated as "./active" and copied.
                        if (varItem.Key.ICaseStartsWith("./active") ||
                            varItem.Key.ICaseStartsWith("./category") ||
                            varItem.Key.ICaseStartsWith("./modulename") ||
                            varItem.Key.ICaseStartsWith("./subcategory") ||
                            varItem.Key.ICaseStartsWith("./type"))
                        {
                            lTargetMapping.Add(varItem);
                        }
                        else if (varItem.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The value is replaced with fixed text, but the source value's type
                            // is kept.
                            lTargetMapping.Add(varItem.Key, MigrationVariant.Create("Axis IPC {inc:n}", varItem.Value.ValueType));
                        }
                        else if (varItem.Key.ICaseStartsWith("./description"))
                        {
                            lTargetMapping.Add(varItem.Key, MigrationVariant.Create("#Axis IPC", varItem.Value.ValueType));
                        }
                        else if (varItem.Key.ICaseStartsWith("./subtype"))
                        {
                            lTargetMapping.Add(varItem.Key, MigrationVariant.Create("Axis IPC", varItem.Value.ValueType));
                        }
                        else if (varItem.Key.ICaseStartsWith("./inputs") ||
                            varItem.Key.ICaseStartsWith("./outputs") ||
                            varItem.Key.ICaseStartsWith("./modulechannels"))
                        {
                            lTargetMapping.Add(varItem);
                        }
                        else if (varItem.Key.ICaseStartsWith("./params"))
                        {
                            // Takes the text after the last slash, so "./Params/Connection.Pass"
                            // yields "Connection.Pass", which the case-insensitive table still
                            // finds.
                            string sParamName = varItem.Key.Substring(varItem.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(sParamName))
                            {
                                // The plain password is not copied; it is encoded and stored as
                                // bytes under the renamed key.
                                if (gscElleviaParamMap[sParamName] == "connection.passEnc")
                                {
                                    var lEncoded = DBIHelperFunctions.EncodePluginPassword(varItem.Value.AsString());
                                    lTargetMapping.Add("./Params/" + gscElleviaParamMap[sParamName],
                                                       MigrationVariant.Create(lEncoded, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    // Known parameters keep their value but are rewritten under
                                    // "./Params/" plus the mapped name, whatever the casing of the
                                    // source path.
                                    lTargetMapping.Add("./Params/" + gscElleviaParamMap[sParamName], varItem.Value);
                                }
                            }
                            else
                            {
                                // Unknown parameters are not dropped: they are kept with a
                                // "__gsc__" prefix and an Info note.
                                lTargetMapping.Add("./Params/__gsc__" + sParamName, varItem.Value, new MigrationNote { NoteType = MigrationNote.Type.Info });
                            }
                        }
                        else
                        {
                            // Keys matching no prefix pass through unchanged.
                            lTargetMapping.Add(varItem);
                        }
                    }
                }
                catch (Exception)
                {
                    // Breaks only when a debugger is attached; the bare throw keeps the original
                    // stack trace.
                    if (Debugger.IsAttached)
                    { Debugger.Break(); }
                    throw;
                }
                return new ExtConversionResult(lTargetMapping, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }


    
}
