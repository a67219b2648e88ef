/*
 * Converts the migration mapping of one hardware node that was registered under "plugin" and "Sony
 * IP-Camera*". Each entry is routed by a case-insensitive prefix test on its key: some are copied
 * unchanged, serial number, description and subtype get fixed replacement values, and entries
 * under "./params" are renamed through a lookup table. Entries whose key matches none of the
 * prefixes are left out of the result. Any exception stops the conversion and reaches the caller.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Extensions;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// MEF exports the class as ISetupMigrationExtension so a container that imports that contract
    /// can find it.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class SonyIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // One converter instance is handed to the registration together with the two selector
            // strings, so this instance serves every node the registration routes here.
            registration.SetConverter(new SonyIPCExtensionConverter(), "plugin", "Sony IP-Camera*");
        }

        internal class SonyIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// The comparer makes lookups ignore case under the current culture, so "01.
            /// ip-address" finds the same entry as "01. IP-Address".
            /// </summary>
            private static Dictionary<string, string> gscElleviaParamMap;

            static SonyIPCExtensionConverter()
            {
                // initialize all mapping params
                gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
                {
                    { "01. IP-Address", "connection.host" },
                    { "02. IP-Port", "connection.port" },
                    { "03. Username", "connection.user" },
                    { "04. Password", "connection.passEnc" }
                };
            }

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // The result is built in a new mapping, so the input dictionary is never modified.
                var migMapping = new MigrationMapping();
                try
                {
                    foreach(var kvp in Mapping)
                    {
                        // These are prefix tests, so a key such as "./Category/Name" also matches
                        // and is copied with its original key and value.
                        if (kvp.Key.ICaseStartsWith("./active") ||
                            kvp.Key.ICaseStartsWith("./category") ||
                            kvp.Key.ICaseStartsWith("./modulename") ||
                            kvp.Key.ICaseStartsWith("./subcategory") ||
                            kvp.Key.ICaseStartsWith("./type"))
                        {
                            // just copy the mappings
                            migMapping.Add(kvp);
                        }
                        else if(kvp.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // generate a new SerialNumber
                            migMapping.Add(kvp.Key, MigrationVariant.Create("Sony IPC {inc:n}", kvp.Value.ValueType));
                        }
                        else if(kvp.Key.ICaseStartsWith("./description"))
                        {
                            // generate a new Description
                            migMapping.Add(kvp.Key, MigrationVariant.Create("#Sony IPC", kvp.Value.ValueType));
                        }
                        else if(kvp.Key.ICaseStartsWith("./subtype"))
                        {
                            // generate a new Subtype
                            migMapping.Add(kvp.Key, MigrationVariant.Create("Sony IPC", kvp.Value.ValueType));
                        }
                        else if(kvp.Key.ICaseStartsWith("./inputs") ||
                                kvp.Key.ICaseStartsWith("./outputs") ||
                                kvp.Key.ICaseStartsWith("./modulechannels"))
                        {
                            // just copy them
                            migMapping.Add(kvp);
                        }
                        else if (kvp.Key.ICaseStartsWith("./params"))
                        {
                            // Takes the text after the last '/', e.g. "./Params/02. IP-Port" gives
                            // "02. IP-Port", which maps to "./Params/connection.port"; a bare
                            // "./Params" key gives "Params" and lands as "./Params/__gsc__Params".
                            string strChildName = kvp.Key.Substring(kvp.Key.LastIndexOf('/') + 1);
                            // map these param
                            if (gscElleviaParamMap.ContainsKey(strChildName) == true)
                            {
                                // convert the password
                                if(gscElleviaParamMap[strChildName] == "connection.passEnc")
                                {
                                    // The password is read as a string and passed through the
                                    // helper, and the returned bytes are stored with the
                                    // ElleviaBytes type instead of the input's type.
                                    byte[] passArr = DBIHelperFunctions.EncodePluginPassword(kvp.Value.AsString());
                                    migMapping.Add("./Params/" + gscElleviaParamMap[strChildName], MigrationVariant.Create(passArr, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    // Host, port and user keep their original value and type and
                                    // only get the new key.
                                    migMapping.Add("./Params/" + gscElleviaParamMap[strChildName], kvp.Value);
                                }
                            }
                            else
                            {
                                // these params couldn't be mapped, we map them with a __gsc__ prefix 
                                // to not overwrite others or to be overwritten by others
                                migMapping.Add("./Params/__gsc__" + strChildName, kvp.Value, new MigrationNote { NoteType = MigrationNote.Type.Info });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops only when a debugger is attached, so production runs simply rethrow.
                    if (System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                    // A bare throw keeps the original stack trace; the partly built mapping is
                    // discarded.
                    throw;
                }
                return new ExtConversionResult(migMapping);
            }
        }
    }
}
