/*
 * Registers a converter that rewrites one hardware node's variable mapping for a target plugin,
 * using a MEF export. SetRegistration passes a new converter instance to the registration, along
 * with a type string and a name pattern. Convert walks the incoming key-value pairs by path
 * prefix. It copies some unchanged, replaces identification fields with fixed literals, and
 * renames parameter entries through a static case-insensitive table. It drops every key that
 * matches no branch, then returns the collected mapping as a conversion result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;


namespace SetupMigration.Extensions
{
    /// <summary>
    /// The export lets a MEF composition container find this class when it gathers
    /// ISetupMigrationExtension implementations.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class PanasonicIPCExExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Ruft an Converter-Klasse je nach maschinennamen auf
            registration.SetConverter(new PanasonicIPCExExtensionConverter(), "plugin", "Panasonic Ex IPC *");
        }

        internal class PanasonicIPCExExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// The comparer makes lookups ignore case, so "Connection.Port" finds
            /// "connection.port", and the new key is written in the table's casing. Only the pass
            /// entry changes its name.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) 
            { 
                { "connection.host", "connection.host" }, 
                { "connection.httpsport", "connection.httpsport" },  
                { "connection.pass", "connection.passEnc" }, 
                { "connection.port", "connection.port" }, 
                { "connection.rtspport", "connection.rtspport" }, 
                { "connection.user", "connection.user" } 
            }; 

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // Collects the output; any key not added here is absent from the result.
                var nm = new MigrationMapping();
                try
                {
                    foreach (var gscNodeVar in Mapping)
                    {

                        // Importiere alle Standardwerte
                        if (gscNodeVar.Key.ICaseStartsWith("./Active") || gscNodeVar.Key.ICaseStartsWith("./Category") || gscNodeVar.Key.ICaseStartsWith("./ModuleName") || gscNodeVar.Key.ICaseStartsWith("./SubCategory") || gscNodeVar.Key.ICaseStartsWith("./Type"))
                        {
                            // Key and value are copied as they are; the tests match prefixes, so
                            // any key that starts with one of these paths lands here too.
                            nm.Add(gscNodeVar);
                        }
                        // Setze Werte die im neuen Plugin abweichen
                        else if (gscNodeVar.Key.ICaseStartsWith("./SerialNumber"))
                        {
                            // The new value keeps the old entry's ValueType; only the text is
                            // replaced.
                            nm.Add(gscNodeVar.Key, MigrationVariant.Create("Panasonic Ex IPC {inc:n}", gscNodeVar.Value.ValueType));
                        }
                        else if (gscNodeVar.Key.ICaseStartsWith("./Description"))
                        {
                            nm.Add(gscNodeVar.Key, MigrationVariant.Create("#Panasonic Ex IPC", gscNodeVar.Value.ValueType));
                        }
                        else if (gscNodeVar.Key.ICaseStartsWith("./SubType"))
                        {
                            nm.Add(gscNodeVar.Key, MigrationVariant.Create("Panasonic Ex IPC", gscNodeVar.Value.ValueType));
                        }
                        else if (gscNodeVar.Key.ICaseStartsWith("./Inputs") || gscNodeVar.Key.ICaseStartsWith("./Outputs") || gscNodeVar.Key.ICaseStartsWith("./ModuleChannels"))
                        {
                            // Entries under these subtrees pass through unchanged.
                            nm.Add(gscNodeVar);
                        }

                        // Mapping für "Params"-Nodes aus dem alten in den neuen Plugintyp
                        else if (gscNodeVar.Key.ICaseStartsWith("./Params"))
                        {
                            // Takes the text after the last slash: "./Params/Connection.Pass"
                            // gives "Connection.Pass". The bare key "./Params" gives "Params",
                            // which is not in the table and so goes to the else branch.
                            string sGscName = gscNodeVar.Key.Substring(gscNodeVar.Key.LastIndexOf('/') + 1);

                            if (gscElleviaParamMap.ContainsKey(sGscName))
                            {
                                if (gscElleviaParamMap[sGscName] == "connection.passEnc")
                                {
                                    // The old value is read as a string and encoded to bytes, so
                                    // "./Params/connection.pass" becomes
                                    // "./Params/connection.passEnc" with a byte-typed value.
                                    byte[] passEnc = DBIHelperFunctions.EncodePluginPassword(gscNodeVar.Value.AsString());
                                    nm.Add("./Params/" + gscElleviaParamMap[sGscName], MigrationVariant.Create(passEnc, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    // Other known names keep their original value and type under
                                    // the mapped key.
                                    nm.Add("./Params/" + gscElleviaParamMap[sGscName], gscNodeVar.Value);
                                }

                            }
                            else
                            {
                                // Unknown parameters keep their value under a "__gsc__" prefix,
                                // marked Info.
                                nm.Add("./Params/__gsc__" + sGscName, gscNodeVar.Value,
                     new MigrationNote()
                     {
                         NoteType = MigrationNote.Type.Info
                     });
                            }

                        }

                    }
                }
                catch (Exception)
                {
                    // Pauses in an attached debugger, then rethrows with the original stack trace,
                    // so the caller still sees the failure and no partial mapping is returned.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw;
                }
                return new ExtConversionResult(nm, ExtConversionWalkthrough.Conversion, "");             
            }
        }
    }
}
