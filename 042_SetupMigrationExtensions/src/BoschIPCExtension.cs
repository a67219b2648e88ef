using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Extensions;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class BoschIPCExtension: ISetupMigrationExtension
    {
        //
        // this happens during import manager loading, the Converter is registered to import
        // under the assumption it handles specific node types and import files.
        //
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new BoschIPCExtensionConverter(), "plugin", "Bosch_ipc*");
        }

        //
        // this class does the actual conversion work. It gets called repeatedly during the
        // import process.
        //
        internal class BoschIPCExtensionConverter: ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Maps the last segment of a "./params" key to its target parameter name. Lookups
            /// ignore case, so "PORT" and "port" both map to "connection.port".
            /// </summary>
            static Dictionary<String, String> gscElleviaParamMap = new Dictionary<String, String>(StringComparer.CurrentCultureIgnoreCase)
            {
                { "Host", "connection.host" },
                { "Port", "connection.port" },
                { "User", "connection.user" },
                { "Password", "connection.passEnc" }
            };

            /// <summary>
            /// Builds a new mapping from the source node's entries. Keys that match none of the
            /// prefixes below are dropped, not copied.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<String, MigrationVariant> Mapping)
            {
                var migrationMapping = new MigrationMapping();
                String extraInfos = String.Empty;
                try
                {
                    foreach(var keyValuePair in Mapping)
                    {
                        // Prefix checks run in order, so "./subtype" must never be tested after
                        // "./type"; "./type" does not match it, but a shorter prefix placed
                        // earlier would swallow longer keys.
                        if (keyValuePair.Key.ICaseStartsWith("./active") ||
                            keyValuePair.Key.ICaseStartsWith("./category") ||
                            keyValuePair.Key.ICaseStartsWith("./subcategory") ||
                            keyValuePair.Key.ICaseStartsWith("./type"))
                        {
                            // copy required system fields from original data
                            migrationMapping.Add(keyValuePair);
                        }
                        else if (keyValuePair.Key.ICaseStartsWith("./modulename"))
                        {
                            migrationMapping.Add(keyValuePair);
                            // Only the last "./modulename" entry sets the notice, because each
                            // match replaces the text rather than appending to it.
                            extraInfos = String.Format("The BOSCH-Plugin {0} was converted to an HTTPUniversalPlugin! ", keyValuePair.Value.AsString());
                            extraInfos += Environment.NewLine;
                            extraInfos += "Check Settings! No more DI/DO and MotionDetection Support. Streaming depends on URI of HTTP-Plugin.";
                        }
                        else if (keyValuePair.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The "{inc:n}" text is written through literally, since the doubled
                            // braces escape the interpolation.
                            migrationMapping.Add(keyValuePair.Key, MigrationVariant.Create($"Universal HTTP IPC {{inc:n}}", keyValuePair.Value.ValueType));
                        }
                        else if (keyValuePair.Key.ICaseStartsWith("./description"))
                        {
                            migrationMapping.Add(keyValuePair.Key, MigrationVariant.Create($"#Universal HTTP IPC", keyValuePair.Value.ValueType));
                        }
                        else if (keyValuePair.Key.ICaseStartsWith("./subtype"))
                        {
                            migrationMapping.Add(keyValuePair.Key, MigrationVariant.Create("Universal HTTP IPC", keyValuePair.Value.ValueType));
                        }
                        else if (keyValuePair.Key.ICaseStartsWith("./inputs") ||
                                 keyValuePair.Key.ICaseStartsWith("./outputs") ||
                                 keyValuePair.Key.ICaseStartsWith("./modulechannels"))
                        {
                            migrationMapping.Add(keyValuePair);
                        }
                        else if (keyValuePair.Key.ICaseStartsWith("./params"))
                        {
                            //
                            // all other values need to go into params; this my not be possible if they do
                            // not exist in the target type. All other values are unknown, may lead to import errors
                            //
                            String strKey = keyValuePair.Key.Substring(keyValuePair.Key.LastIndexOf('/') + 1);
                            // The key is cut after its last slash, so "./Params/Host" gives "Host"
                            // and a key with no slash stays whole.
                            if (gscElleviaParamMap.ContainsKey(strKey))
                            {
                                if (gscElleviaParamMap[strKey] == "connection.passEnc")
                                {
                                    // The password goes into "connection.passEnc" in encoded
                                    // binary form, never as the plain string.
                                    byte[] encPassword = DBIHelperFunctions.EncodePluginPassword(keyValuePair.Value.AsString());
                                    migrationMapping.Add("./Params/" + gscElleviaParamMap[strKey], MigrationVariant.Create(encPassword, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    if (gscElleviaParamMap[strKey] == "connection.host")
                                    {
                                        // use host to build Snapshot URI
                                        migrationMapping.Add("./Params/stream.storage.SnapshotUri", MigrationVariant.Create($"http://{keyValuePair.Value.AsString()}/snap.jpg?JpegSize=XL&JpegQuality=21", keyValuePair.Value.ValueType));
                                    }
                                    // Port, user and host keep their original values and only
                                    // change key names.
                                    migrationMapping.Add("./Params/" + gscElleviaParamMap[strKey], keyValuePair.Value);
                                }
                            }
                            else
                            {
                                // transfer everything, but mark unknown params with a "__gsc__" prefix, since the import params
                                // may be invalid inside of the <params> subtable.
                                migrationMapping.Add("./Params/__gsc__" + strKey, keyValuePair.Value, new MigrationNote { NoteType = MigrationNote.Type.Info });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in an attached debugger, then rethrows so the caller still sees the
                    // failure.
                    if (Debugger.IsAttached) Debugger.Break();
                    throw;                        
                }
                // The notice stays empty when no "./modulename" entry was present.
                return new ExtConversionResult(migrationMapping, ExtConversionWalkthrough.Conversion, extraInfos);
            }
        }

        //
        // if you do not implement ISetupMigrationExtension interface with export, it will not be loaded or imported!
        // simple as that.
        //
    }
}
