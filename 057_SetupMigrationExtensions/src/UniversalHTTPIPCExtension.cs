/*
 * Converts the stored configuration of a "Universal HTTP IP-camera Plugin" hardware node into a
 * new key/value mapping. The exported extension registers a converter, and the converter walks
 * each input entry once, choosing its output by key prefix. Identity and channel entries are
 * copied as they are, while serial number, description and subtype get fixed text. Parameters are
 * renamed through a static table, and keys matching no prefix are dropped. Any exception breaks
 * into an attached debugger and is then rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

using SetupMigration.Interfaces;

using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions
    {
        /// <summary>
        /// Matching uses the current culture and ignores case, so "./Params/..." satisfies a check
        /// for "./params".
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class UniversalHTTPIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Registers the converter with the "plugin" and name-pattern arguments shown, so nodes
            // matching them are handed to Convert.
            registration.SetConverter(new UniversalHTTPIPCExtensionConverter(), "plugin", "Universal HTTP IP-camera Plugin *");
        }

        internal class UniversalHTTPIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            static Dictionary<string, string> gscElleviaParamMap;

            static UniversalHTTPIPCExtensionConverter()
            {
                // Keys are whole last path segments, spaces and parentheses included, and lookup
                // ignores case, so only an exact segment such as "connection.Username" maps.
                gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase)
                {
                    { "connection.Username",                               "connection.user" },
                    { "connection.Password",                               "connection.passEnc" },
                    { "connection.Storage.URI (Also for live if SingleStream)",  "stream.storage.SnapshotUri" },
                    { "connection.Live.URI (Only used if Dualstream enabled)", "stream.live.SnapshotURI" },
                };
            }

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping loResultMap = new MigrationMapping();

                try
                {
                    foreach (var loElem in Mapping)
                    {
                        // These are prefix tests, so any key that begins with one of these strings
                        // takes this branch, and the first matching branch wins.
                        if (loElem.Key.ICaseStartsWith("./active")         ||
                            loElem.Key.ICaseStartsWith("./category")       ||
                            loElem.Key.ICaseStartsWith("./modulename")     ||
                            loElem.Key.ICaseStartsWith("./subcategory")    ||
                            loElem.Key.ICaseStartsWith("./type"))
                        {
                            loResultMap.Add(loElem);
                        }
                        else if (loElem.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The placeholder text is stored literally, keeping the original
                            // entry's value type.
                            loResultMap.Add(loElem.Key, MigrationVariant.Create("Universal HTTP IPC {inc:n}", loElem.Value.ValueType));
                        }
                        else if (loElem.Key.ICaseStartsWith("./description"))
                        {
                            loResultMap.Add(loElem.Key, MigrationVariant.Create("#Universal HTTP IPC", loElem.Value.ValueType));
                        }
                        else if (loElem.Key.ICaseStartsWith("./subtype"))
                        {
                            loResultMap.Add(loElem.Key, MigrationVariant.Create("Universal HTTP IPC", loElem.Value.ValueType));
                        }
                        else if (loElem.Key.ICaseStartsWith("./inputs") ||
                                 loElem.Key.ICaseStartsWith("./outputs") ||
                                 loElem.Key.ICaseStartsWith("./modulechannels"))
                        {
                            loResultMap.Add(loElem);
                        }
                        else if (loElem.Key.ICaseStartsWith("./params"))
                        {
                            // Takes the text after the last '/', e.g.
                            // "./Params/connection.Username" gives "connection.Username", which is
                            // written back as "./Params/connection.user".
                            string lcParamName = loElem.Key.Substring(loElem.Key.LastIndexOf('/') + 1);

                            // A name missing from the table is kept under "./Params/__gsc__" plus
                            // its name, with an Info note attached, rather than being dropped.
                            if (gscElleviaParamMap.ContainsKey(lcParamName))
                            {
                                // The password is the only parameter whose value changes type: the
                                // string is encoded and stored as bytes instead of being copied.
                                if (gscElleviaParamMap[lcParamName] == "connection.passEnc")
                                {
                                    // The stored value is read as a string and encoded, and the
                                    // resulting bytes are stored as an ElleviaBytes value.
                                    byte[] gcReturnPassword = ALVEZO.Ellevia.Wrapper.DBI.DBIHelperFunctions.EncodePluginPassword(loElem.Value.AsString());
                                    loResultMap.Add("./Params/" + gscElleviaParamMap[lcParamName], MigrationVariant.Create(gcReturnPassword, ElleviaNodeType.ElleviaBytes));

                                }
                                else
                                    loResultMap.Add("./Params/" + gscElleviaParamMap[lcParamName], loElem.Value);
                            }
                            else
                                loResultMap.Add("./Params/__gsc__" + lcParamName, loElem.Value, new MigrationNote { NoteType = MigrationNote.Type.Info });
                        }
                    }
                }
                catch (Exception)
                {
                    // The break happens only while a debugger is attached; the bare throw then
                    // passes the original exception and its stack trace on to the caller.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                    throw;
                }

                // Every successful run returns the Conversion walkthrough value together with the
                // built mapping.
                return new ExtConversionResult(loResultMap, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
