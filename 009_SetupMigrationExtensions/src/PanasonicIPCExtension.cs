/*
 * Exports, through MEF, a migration extension that registers a hardware converter for one kind of
 * plugin node. The converter walks each key/value entry of a node's mapping and copies structural
 * entries unchanged. It replaces the serial number, description and subtype with fixed notices,
 * and renames known connection parameters to new dotted names, encoding the password into bytes.
 * Unknown parameters are kept under a prefixed name with an Obsolete note, and entries that match
 * no prefix are left out. The result carries the built mapping plus a warning text that is set
 * when a module name entry is seen.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class PanasonicIPCExtension : ISetupMigrationExtension
    {
        /// <summary>
        /// Called with the host's registration object; the converter instance passed on holds no
        /// state of its own beyond the static map.
        /// </summary>
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new PanasonicIPCExtensionConverter(), "plugin", "PanasonicPlugin*");
        }

        internal class PanasonicIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Maps the last segment of a params key to its new name; lookups ignore case, so
            /// "host" and "HOST" both match.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
                {
                    {"Host", "connection.host"},
                    {"User", "connection.user"},
                    {"Password", "connection.passEnc"},
                    {"Port", "connection.port"},
                };

            /// <summary>
            /// Key tests are case-insensitive prefix checks in a fixed order, and each branch ends
            /// with continue, so only the first matching branch handles an entry.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping gscResult = new MigrationMapping();
                // Stays empty unless a module name entry appears; if several appear, only the last
                // one's text survives.
                string gscWalkthotoughMSG = string.Empty;
                try
                {
                    foreach (var gscEntry in Mapping)
                    {
                        if (gscEntry.Key.ICaseStartsWith("./active") ||
                            gscEntry.Key.ICaseStartsWith("./category") ||
                            gscEntry.Key.ICaseStartsWith("./subcategory") ||
                            gscEntry.Key.ICaseStartsWith("./type"))
                        {
                            gscResult.Add(gscEntry);
                            continue;
                        }
                        if (gscEntry.Key.ICaseStartsWith("./modulename"))
                        {
                            gscResult.Add(gscEntry);
                            // The original module name is kept in the mapping and also quoted in
                            // the warning.
                            gscWalkthotoughMSG = string.Format("The Panasonic-Plugin {0} could not be converted!", gscEntry.Value.AsString());
                            gscWalkthotoughMSG += Environment.NewLine;
                            gscWalkthotoughMSG += "This media channel will not show pictures at all";
                            continue;
                        }
                        if (gscEntry.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // Keeps the original value type but replaces the value with fixed
                            // text, including a placeholder token that is passed on unchanged.
                            gscResult.Add(gscEntry.Key, MigrationVariant.Create("Panasonic Plugin not available at G-Core {inc:n}", gscEntry.Value.ValueType));
                            continue;
                        }
                        if (gscEntry.Key.ICaseStartsWith("./description"))
                        {
                            gscResult.Add(gscEntry.Key, MigrationVariant.Create("Panasonic Plugin not available at G-Core", gscEntry.Value.ValueType));
                            continue;
                        }
                        if (gscEntry.Key.ICaseStartsWith("./subtype"))
                        {
                            gscResult.Add(gscEntry.Key, MigrationVariant.Create("Panasonic Plugin not available at G-Core", gscEntry.Value.ValueType));
                            continue;
                        }
                        if (gscEntry.Key.ICaseStartsWith("./inputs") ||
                            gscEntry.Key.ICaseStartsWith("./outputs") ||
                            gscEntry.Key.ICaseStartsWith("./modulechannels"))
                        {
                            gscResult.Add(gscEntry);
                            continue;
                        }
                        if (gscEntry.Key.ICaseStartsWith("./params"))
                        {
                            // Takes the text after the last slash, so "./Params/Port" gives
                            // "Port", which the map turns into "./Params/connection.port".
                            string gscParam = gscEntry.Key.Substring(gscEntry.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(gscParam))
                            {
                                // The password is the one mapped entry whose value changes: its
                                // string is encoded by the helper and stored as a byte node
                                // instead of being copied.
                                if (gscElleviaParamMap[gscParam] == "connection.passEnc")
                                {
                                    byte[] gscEncodedPassword = DBIHelperFunctions.EncodePluginPassword(gscEntry.Value.AsString());
                                    gscResult.Add("./Params/" + gscElleviaParamMap[gscParam], MigrationVariant.Create(gscEncodedPassword, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    gscResult.Add("./Params/" + gscElleviaParamMap[gscParam], gscEntry.Value);
                                }
                            }
                            else
                                gscResult.Add("./Params/__gsc__" + gscParam, gscEntry.Value, new MigrationNote { NoteType = MigrationNote.Type.Obsolete});
                            continue;
                        }
                    }
                }
                catch (Exception)
                {
                    // Pauses in an attached debugger, then rethrows with the original stack, so no
                    // partial result is returned.
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    throw;
                }
                return new ExtConversionResult(gscResult, ExtConversionWalkthrough.Dummy, gscWalkthotoughMSG);
            }
        }
    }

}
