/*
 * Converts one camera node's flat key/value settings into one plugin mapping per channel and
 * exports that converter as a migration extension. SetRegistration hands a new converter to the
 * registration with the object name and a wildcard pattern. Convert works in two passes over the
 * same input. The first pass counts distinct numeric channel ids and creates an empty mapping for
 * each one. The second pass rewrites every key, either copying it into all mappings or routing
 * channel keys into the mapping at that channel's position. It returns the mappings with text that
 * describes each converted channel.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace SetupMigration.Extensions
{
    [System.ComponentModel.Composition.Export(typeof(ISetupMigrationExtension))]
    public class InternalSonyExtension : ISetupMigrationExtension
    {
        // Our actual converter which will be used on write operation
        // for the objectname specified via the call to SetConverter below
        // within our SetRegistration function
        internal class InternalSonyExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Static, so it is shared by every converter instance; lookups ignore case under the
            /// current culture, so "FPS" and "fps" find the same entry.
            /// </summary>
            static readonly Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            /// <summary>
            /// Writes the same key and value into every channel mapping. When no channel ids were
            /// found the list is empty, so the entry is dropped.
            /// </summary>
            private void AddToResult(ref List<MigrationMapping> resultList, string key, MigrationVariant value)
            {
                foreach (var item in resultList)
                {
                    item.Add(key, value);
                }
            }

            // The tranlation function for the hardware hirarky path
            public override ExtConversionResult Convert(
                Guid NodeID,
                Dictionary<string, MigrationVariant> Mapping
            )
            {
                // Filled with one mapping per distinct channel id before the second pass, which
                // indexes into it by channel position.
                List<MigrationMapping>	result = new List<MigrationMapping>();
                // Collects the lines returned to the caller as walkthrough text.
                string walkthroughText = string.Empty;
                try
                {
                    // get available channel count of conversion
                    Dictionary<int, string> lDiffDeviceIds = new Dictionary<int, string>();
                    {
                        // First pass: only channel keys count here; every other key waits for the
                        // second loop below.
                        foreach (var lItem in Mapping)
                        {
                            if (lItem.Key.ICaseStartsWith("./modulechannels"))
                            {
                                // "./modulechannels/3/name" splits into ".", "modulechannels",
                                // "3", "name", so keys[2] is the channel id text.
                                string[] keys = lItem.Key.Split('/');
                                int outIntID;
                                if (keys.Length > 2 && int.TryParse(keys[2], out outIntID))
                                {
                                    // Many keys share one channel id, and only its first
                                    // occurrence is recorded. The raw text of that first key is
                                    // kept as the value.
                                    if (!lDiffDeviceIds.ContainsKey(outIntID)) {
                                        lDiffDeviceIds.Add(outIntID, keys[2]);
                                    }
                                }
                            }
                        }
                        // add ever new Device as Plugin
                        foreach (var lItem in lDiffDeviceIds)
                        {
                            // One empty mapping per distinct id; it must exist before the second
                            // loop runs, because channel keys are added by list index.
                            result.Add(new MigrationMapping());
                        }
                    }
                    // Second pass. Every branch matches by case-insensitive prefix, so the order
                    // of the else-if chain decides which rule a key takes.
                    foreach (var item in Mapping)
                    {
                        if (item.Key.ICaseStartsWith("./active"))
                        {
                            AddToResult(ref result, item.Key, item.Value);
                        }
                        else if (item.Key.ICaseStartsWith("./address"))
                        {
                            // Address and name values are moved under connection parameter names
                            // and copied into every channel mapping.
                            AddToResult(ref result, "./Params/connection.host", item.Value);
                        }
                        else if (item.Key.ICaseStartsWith("./name"))
                        {
                            AddToResult(ref result, "./Params/connection.user", item.Value);
                        }
                        else if (item.Key.ICaseStartsWith("./password"))
                        {
                            // Only byte-typed passwords are converted: they are decrypted with the
                            // node's GUID bytes, re-encoded and stored as bytes.
                            if (item.Value.ValueType == ElleviaNodeType.ElleviaBytes)
                            {
                                var dec = GscEncryptionHelper.DecryptPassword(
                                    item.Value.Value.BytesValue,
                                    NodeID.ToByteArray()
                                );
                                var enc = DBIHelperFunctions.EncodePluginPassword(dec);
                                AddToResult(ref result, "./Params/connection.passEnc", MigrationVariant.Create(enc, ElleviaNodeType.ElleviaBytes));
                            }
                            else
                            {
                                // A password of any other type still produces the
                                // connection.passEnc key, with a null bytes value.
                                AddToResult(ref result, "./Params/connection.passEnc", MigrationVariant.Bytes(null));
                            }
                        }
                        else if (item.Key.ICaseStartsWith("./type"))
                        {
                            // The original type value is discarded; each mapping gets fixed plugin
                            // type, category, description and subcategory values instead.
                            AddToResult(ref result, item.Key, MigrationVariant.Create("plugin", ElleviaNodeType.ElleviaString));
                            AddToResult(ref result, "category", MigrationVariant.Create(1, ElleviaNodeType.ElleviaInt32));
                            AddToResult(ref result, "description", MigrationVariant.Create("#Sony IPC", ElleviaNodeType.ElleviaString));
                            AddToResult(ref result, "subcategory", MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                        }
                        // It is IMPORTANT to follow the original GscHirarchy   
                        // and NOT the new Hirarchy because our Mapping key iterates over
                        // system types... ( newnames dont exist!!!! )
                        // => so we need to use the Strings from $Gsc/hardware hirarchy
                        else if (item.Key.ICaseStartsWith("./modulename"))
                        {
                            // With two or more channels each mapping gets its own suffixed name.
                            // With one channel, or none, the else branch copies the name
                            // unchanged.
                            if (result.Count > 1)
                            {
                                // A module name that is not a wide string is not added to any
                                // mapping when there are several channels.
                                if (item.Value.ValueType == ElleviaNodeType.ElleviaWideString)
                                {
                                    // The suffix and channel number are the 1-based list position,
                                    // not the parsed id. Channels 0 and 2 with name "Cam" give
                                    // "Cam-1" with number 1 and "Cam-2" with number 2.
                                    int count = 1;
                                    foreach (var m in result)
                                    {
                                        m.Add(item.Key, MigrationVariant.Create(item.Value.AsString() + "-" + count.ToString(), ElleviaNodeType.ElleviaWideString));
                                        m.Add("./Params/stream.storage.channelnumber", MigrationVariant.Create(count, ElleviaNodeType.ElleviaInt32));
                                        // A newline is added before each line, so with several
                                        // channels the text starts with a line break.
                                        walkthroughText += System.Environment.NewLine;
                                        walkthroughText += string.Format(
                                            "The Sony-Camera {0} was converted to an Sony-Plugin named: {0}-{1}! Check Settings!", 
                                            item.Value.AsString(),
                                            count.ToString()
                                        );
                                        count++;
                                    }
                                }
                            }
                            else
                            {
                                // The single-channel message is added even when the list is empty.
                                AddToResult(ref result, item.Key, item.Value);
                                walkthroughText += string.Format(
                                    "The Sony-Camera {0} was converted to an Sony-Plugin! Check Settings!", 
                                    item.Value.AsString()
                                );
                            }
                        }
                        else if (item.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The serial number value is replaced by fixed text holding a literal
                            // placeholder, while the input's value type is kept.
                            AddToResult(ref result, item.Key, MigrationVariant.Create("Sony IPC {inc:n}", item.Value.ValueType));
                        }
                        else if (item.Key.ICaseStartsWith("./subtype"))
                        {
                            AddToResult(ref result, item.Key, MigrationVariant.Create("Sony IPC", item.Value.ValueType));
                        }
                        else if (item.Key.ICaseStartsWith("./modulechannels"))
                        {
                            // store only available channels
                            string[] keys = item.Key.Split('/');
                            int outIntID;
                            // Keys whose third segment is not an integer were not counted in the
                            // first pass, so they are skipped here.
                            if (keys.Length > 2 && int.TryParse(keys[2], out outIntID)) {
                                // The channel's place among the channels counted above is its
                                // list index, so with channels 0 and 2 channel 2 goes to index 1.
                                if ((outIntID = new List<int>(lDiffDeviceIds.Keys).IndexOf(outIntID)) >= 0) {
                                    // Built from the key's own id text, so "./modulechannels/03/"
                                    // matches a key written with "03".
                                    string partString = "./modulechannels/" + keys[2] +"/";
                                    int partStringPos = item.Key.LastIndexOf(partString, StringComparison.CurrentCultureIgnoreCase);
                                    // A key that is just "./modulechannels/3", with no trailing
                                    // slash, does not contain partString and is dropped.
                                    if (partStringPos >= 0) {
                                        // create for channel listing
                                        string inString = partString + "params/";
                                        // Channel params go to the module's flat "./Params/"
                                        // section, renamed through gscElleviaParamMap when a name is
                                        // known; unknown names keep the "__gsc__" prefix so they
                                        // are still carried over.
                                        if (item.Key.ICaseStartsWith(inString)) {
                                            // Text after the last '/', e.g. "fps" in
                                            // "./modulechannels/2/params/fps", which becomes
                                            // "./Params/__gsc__fps" unless the map names it.
                                            var partStringLastPart = item.Key.Substring(item.Key.LastIndexOf('/')+1);
                                            // check if param name extists in mapping
                                            if (gscElleviaParamMap.ContainsKey(partStringLastPart)) {
                                                result[outIntID].Add(
                                                    "./Params/" + gscElleviaParamMap[partStringLastPart],
                                                    item.Value
                                                );
                                            } else {
                                                result[outIntID].Add(
                                                    "./Params/__gsc__" + partStringLastPart,
                                                    item.Value
                                                );
                                            }
                                        } else {
                                            // Other channel keys keep their sub-path, but the
                                            // channel segment is set to "0000". So
                                            // "./modulechannels/2/id" becomes
                                            // "./modulechannels/0000/id" with value 0 in that
                                            // channel's mapping.
                                            var partStringLastPart = item.Key.Substring(item.Key.LastIndexOf('/')+1);
                                            // Moves the position past the prefix so that only the
                                            // sub-path after the channel id is appended.
                                            partStringPos += partString.Length;
                                            result[outIntID].Add(
                                                "./modulechannels/0000/" + item.Key.Substring(partStringPos),
                                                partStringLastPart == "id" ? 
                                                    MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32) : // Channel ID must be 0
                                                    item.Value
                                            );
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No special path!
                            // => resolve it as plugin special module param!

                            // change key path and save it:
                            //  - change to /Params/__gsc__NAME
                            var partFind = item.Key.LastIndexOf('/');
                            // "./foo/bar" becomes "./foo/__gsc__bar" in every mapping. A key with
                            // no '/' gives -1 here, Substring throws, and the catch below
                            // rethrows.
                            var partPath = item.Key.Substring(0, partFind);
                            AddToResult(
                                ref result, 
                                partPath + "/__gsc__" + item.Key.Substring(partFind+1), 
                                item.Value
                            );
                        }
                    }
                }
                catch (Exception)
                {
                    // An attached debugger stops here first. The bare throw then rethrows the
                    // exception with its original stack trace to Convert's caller.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    throw; // for analysis
                }
                // Marks the result as a conversion and passes on all mappings, which may be empty,
                // together with the collected text.
                return new ExtConversionResult(
                    result, 
                    ExtConversionWalkthrough.Conversion, 
                    walkthroughText
                );
            }
        }

        /// <summary>
        /// Registers a fresh converter instance with "ipcamera" and the "iptsony_*" pattern; the
        /// registration decides which nodes reach Convert.
        /// </summary>
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(
                new InternalSonyExtensionConverter(),
                    "ipcamera"
                ,   "iptsony_*"
            );
        }
    }
}
