using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// Extension class for Procash 8000 IPC
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]

    public class ProCasch8000Extension : ISetupMigrationExtension
    {
        /// <summary>
        /// Registration method as defined in interface ISetupMigrationExtension
        /// </summary>
        /// <param name="registration">
        /// Handle for SetupMigration extension registration
        /// </param>
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // The last argument is a wildcard pattern, so any plugin type starting with "Procash
            // 8000 IPC" is routed to this converter.
            registration.SetConverter(
                            new ProCasch8000ExtensionConverter(),
                            "plugin",
                            "Procash 8000 IPC*");
        }

        /// <summary>
        /// Converter class Procash 8000 IPC extension
        /// </summary>
        internal class ProCasch8000ExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Keys are matched ignoring case under the current culture. Only "connection.pass" is
            /// renamed, to "connection.passEnc", which selects the encoding branch below. All other
            /// entries keep their name.
            /// </summary>
            private static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
                {
                  { "connection.host", "connection.host" },
                  { "connection.httpsport", "connection.httpsport" },
                  { "connection.pass", "connection.passEnc" },
                  { "connection.port", "connection.port" },
                  { "connection.rtspport", "connection.rtspport" },
                  { "connection.user", "connection.user" },
                  { "camera.portrait", "camera.portrait" },
                  { "camera.fascia", "camera.fascia" },
                  { "camera.blackfilter", "camera.blackfilter" }
                };

            /// <summary>
            /// Convert implementation as defined in interface ISetupMigrationHardwareConverter
            /// </summary>
            /// <param name="NodeID">
            /// Guid of an element that has been imported by the GEMOS Database Browser
            /// </param>
            /// <param name="Mapping">
            /// Mapping with all values of that element.
            /// The node must	ONLY be changed if an extension does some additional efficient conversion.
            /// Technically, the SetupMigration engine will omit all unused and unchanged elements before
            /// writing the map into the target XML configuration file.
            /// </param>
            /// <returns>
            /// Instance of ExtConversionResult containing the converted mapping. 
            /// This instance also contains a report that contains additional user instructions.
            /// </returns>
            public override ExtConversionResult Convert(
                Guid NodeID,
                Dictionary<string, MigrationVariant> Mapping
                )
            {
                var mappedElements = new MigrationMapping();

                try
                {
                    // Each key is checked against the prefixes in order, and the first match wins.
                    // Keys that match no prefix are dropped from the result.
                    foreach (var element in Mapping)
                    {
                        //
                        // Copy elements that do not require any further handling
                        //
                        if (element.Key.ICaseStartsWith("./Active")      ||
                            element.Key.ICaseStartsWith("./Category")    ||
                            element.Key.ICaseStartsWith("./SubCategory") ||
                            element.Key.ICaseStartsWith("./Type")        ||
                            element.Key.ICaseStartsWith("./ModuleName")
                            )
                        {
                            // The tests are prefix matches, so "./Type" also catches "./TypeX".
                            // This is why "./SubType" and "./SubCategory" have their own earlier
                            // or separate checks.
                            mappedElements.Add(element.Key, element.Value);
                            continue;
                        }

                        //
                        // Use a generic text for the serial number.
                        //
                        if (element.Key.ICaseStartsWith("./SerialNumber"))
                        {
                            // Only the text is replaced. The original value type is kept, so the
                            // target node type does not change.
                            mappedElements.Add(
                                    element.Key,
                                    MigrationVariant.Create(
                                        "Procash 8000 IPC {inc:n}",
                                        element.Value.ValueType));
                            continue;
                        }

                        // The '#' prefix marks the name as a term that must not be translated.
                        if (element.Key.ICaseStartsWith("./Description"))
                        {
                            //
                            // Used as default nodename. This "term" must not be translated.
                            //
                            mappedElements.Add(
                                    element.Key,
                                    MigrationVariant.Create(
                                        "#Procash 8000 IPC",
                                        element.Value.ValueType));
                            continue;
                        }

                        //
                        // The subtype is always set to a fixed value.
                        //
                        if (element.Key.ICaseStartsWith("./SubType"))
                        {
                            mappedElements.Add(
                                    element.Key,
                                    MigrationVariant.Create("Procash 8000 IPC", element.Value.ValueType));
                            continue;
                        }

                        //
                        // Inputs and Outputs can be mapped with the default mechanism
                        //
                        if (element.Key.ICaseStartsWith("./Inputs") ||
                            element.Key.ICaseStartsWith("./Outputs")||
                            element.Key.ICaseStartsWith("./ModuleChannels"))
                        {
                            // Every entry under these three subtrees is copied with its full key
                            // and value, unchanged.
                            mappedElements.Add(element.Key, element.Value);
                            continue;
                        }
                        else if (element.Key.ICaseStartsWith("./Params"))
                        {
                            //
                            // Copy content of element using additional user presets from gscElleviaParamMap
                            //
                            string scElementKey = element.Key.Substring(element.Key.LastIndexOf('/') + 1);

                            // Only the last path segment is looked up. For example,
                            // "./Params/connection/x/connection.port" yields "connection.port", so
                            // any intermediate path is flattened away.
                            if (gscElleviaParamMap.ContainsKey(scElementKey))
                            {
                                // The test is on the mapped target name, not the source key. Any
                                // map entry that targets "connection.passEnc" gets encoded.
                                if (gscElleviaParamMap[scElementKey] == "connection.passEnc")
                                {
                                    //
                                    // Password in connection/passEnc must be encoded
                                    //
                                    byte[]  pEncPassword = DBIHelperFunctions.EncodePluginPassword(element.Value.Value.WideStringValue);

                                    // The encoded bytes are stored as bytes whatever the source
                                    // value type was. Continue then skips the plain copy below.
                                    mappedElements.Add(
                                        "./Params/" + gscElleviaParamMap[scElementKey],
                                        MigrationVariant.Create(
                                            pEncPassword,
                                            ElleviaNodeType.ElleviaBytes
                                            ));
                                    continue;
                                }

                                // The value is copied under the mapped name, directly below
                                // "./Params/".
                                mappedElements.Add(
                                    "./Params/" + gscElleviaParamMap[scElementKey], 
                                    element.Value);
                            }
                            else
                            {
                                //
                                // Parameters not in the map are kept as "internal" Parameters.
                                //
                                mappedElements.Add(
                                    "./Params/__gsc__" + scElementKey, 
                                    MigrationVariant.Create(
                                        element.Value.Value,
                                        element.Value.ValueType));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A debugger stop helps inspect the failing element. The exception is rethrown
                    // so the engine still sees the failure.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    // A bare throw keeps the original stack trace. No partial mapping is returned.
                    throw;
                }
                //
                // We have nothing to report back to the SetupMigration engine,
                // so an empty string is returned.
                //
                return new ExtConversionResult(mappedElements, ExtConversionWalkthrough.Conversion, String.Empty);
            }
        }
    }
}
