/*
 * Migrates the settings of three hardware plugin types by rewriting their key/value mappings. MEF
 * finds the exported extension as an ISetupMigrationExtension, and its SetRegistration hands the
 * registration one converter per plugin name. Each converter's Convert walks the incoming mapping
 * once and copies every entry into a new MigrationMapping. Along the way it replaces the values of
 * keys that contain certain text, attaches an info note to each replaced value, and in one
 * converter also renames keys. The converters keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;
using System.IO;
using ALVEZO.Ellevia.Wrapper.DBI;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// The Export attribute is what lets MEF composition discover and create this class; without it
    /// SetRegistration is never called.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class ATMExtension : ISetupMigrationExtension
    {
        #region ISetupMigrationExtension implementation
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Each call pairs a converter with the category "plugin" and a plugin name, so the
            // registration can pick the converter for nodes of that plugin.
            registration.SetConverter(new COMConverter(), "plugin", "gsccom");
            registration.SetConverter(new COMATMConverter(), "plugin", "gsccom-atm");
            registration.SetConverter(new ATMNETConverter(), "plugin", "ATM-Net");
        }
        #endregion

        #region COMConverter
        internal class COMConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Fixed serial written in place of the value of any serial-number entry.
            /// </summary>
            const string serial = "gngcom{6C507966-D8FC-11DC-A660-0013770360F3}";
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping result = new MigrationMapping();
                // Any exception breaks into an attached debugger and is then rethrown with its
                // stack trace kept, so no partial mapping is ever returned.
                try
                {
                    foreach (var item in Mapping)
                    {
                        // Matching is a substring test that ignores case under the current
                        // culture, so "Device.SerialNumber" and "serialnumber" both match. Because
                        // the serial test runs first, a key containing both "serialnumber" and
                        // "subtype" gets the serial value.
                        if (item.Key.Contains("SerialNumber", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.Add(item.Key,
                                MigrationVariant.Create(serial, ElleviaNodeType.ElleviaString),
                                new MigrationNote { NoteType = MigrationNote.Type.Info, Message = "Serial number changed to G-Core serial number." });
                        }
                        else if(item.Key.Contains("subtype", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.Add(item.Key,
                                MigrationVariant.Create("gngcom", ElleviaNodeType.ElleviaString),
                                new MigrationNote { NoteType = MigrationNote.Type.Info, Message = "Subtype changed to G-Core subtype." });
                        }
                        else
                        {
                            // Unmatched entries are copied with key and value unchanged.
                            result.Add(item);
                        }
                    }
                    return new ExtConversionResult(result);
                }
                catch (Exception) { if (Debugger.IsAttached) Debugger.Break(); throw; }
            }
        }
        #endregion
        #region COMATMConverter
        internal class COMATMConverter : ISetupMigrationHardwareConverter
        {
            const string serial = "gngcom-atm{C4BC0B88-D901-11DC-A660-0013770360F3}";
            /// <summary>
            /// Follows the same steps as COMConverter with its own serial and subtype, plus a third
            /// rule that renames keys.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping result = new MigrationMapping();
                try
                {
                    foreach (var item in Mapping)
                    {
                        if (item.Key.Contains("SerialNumber", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.Add(item.Key,
                                MigrationVariant.Create(serial, ElleviaNodeType.ElleviaString),
                                new MigrationNote { NoteType = MigrationNote.Type.Info, Message = "Serial number changed to G-Core serial number." });
                        }
                        else if (item.Key.Contains("subtype", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.Add(item.Key,
                                MigrationVariant.Create("gngcom-atm", ElleviaNodeType.ElleviaString),
                                new MigrationNote { NoteType = MigrationNote.Type.Info, Message = "Subtype changed to G-Core subtype." });
                        }
                        else if (item.Key.Contains("GscCom", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // For example, "Port.GscComName" becomes "Port.ElleviaComName" with
                            // the same value. Replace is case-sensitive, so a key that matched
                            // only in another casing, such as "gsccom", keeps its name. The rule
                            // runs after the serial and subtype tests, so those keys are replaced,
                            // not renamed.
                            result.Add(item.Key.Replace("GscCom", "ElleviaCom"), item.Value);
                        }
                        else
                        {
                            result.Add(item);
                        }
                    }
                    return new ExtConversionResult(result);
                }
                catch (Exception) { if (Debugger.IsAttached) Debugger.Break(); throw; }
            }
        }
        #endregion

        #region ATM dummy plugin converter
        /// <summary>
        /// Only the subtype is rewritten; serial numbers and all other entries pass through
        /// unchanged.
        /// </summary>
        internal class ATMNETConverter : ISetupMigrationHardwareConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping result = new MigrationMapping();
                try
                {
                    foreach (var item in Mapping)
                    {
                        // For example, a key "Node.SubType" gets the value "ATM-Net-Dummy",
                        // whatever value it had before.
                        if (item.Key.Contains("subtype", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The note tells that the plugin's
                            // function is lost after migration.
                            result.Add(item.Key,
                                MigrationVariant.Create("ATM-Net-Dummy", ElleviaNodeType.ElleviaString),
                                new MigrationNote { NoteType = MigrationNote.Type.Info, Message = "ATM-Net plugin is not available in G-Core, changed to ATM-Net-dummy plugin." });
                        }
                        else
                        {
                            result.Add(item);
                        }
                    }
                    // Unlike the other converters, this result passes
                    // ExtConversionWalkthrough.Dummy with an empty string, so the migration can
                    // proceed with the placeholder.
                    return new ExtConversionResult(result, ExtConversionWalkthrough.Dummy, "");
                }
                catch (Exception) { if (Debugger.IsAttached) Debugger.Break(); throw; }
            }
        }
        #endregion
    }
}
