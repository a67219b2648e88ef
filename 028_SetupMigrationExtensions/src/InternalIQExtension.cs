/*
 * Converts the settings of one IQ camera node into one mapping per channel for a Universal HTTP
 * plugin, and is exported through MEF so the migration host can load it and call SetRegistration.
 * Convert first scans the keys for numbered module channels and creates an empty MigrationMapping
 * for each distinct number. A second pass then rewrites every key: shared settings go through
 * AddToResult into all mappings, while channel-specific keys go only into the mapping for their
 * own channel, renumbered to 0000. The mappings and the collected user messages are returned
 * together.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// The Export attribute lets MEF composition find this class as an ISetupMigrationExtension.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class InternalIQExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Registers the converter together with the two strings "ipcamera" and "iptiqi_*".
            registration.SetConverter(new InternalIQExtensionConverter(), "ipcamera", "iptiqi_*");
        }

        internal class InternalIQExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Looked up by parameter name, ignoring case under the current culture; a name found
            /// here is stored under its mapped name, and any other name gets the __gsc__ prefix.
            /// </summary>
            private static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            /// <summary>
            /// NodeID also serves as the key for decrypting the password, and Mapping holds the
            /// node's settings by key path. When no numbered channel is found, the result list
            /// stays empty, because every write then has no mapping to go to.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var convertResult = new List<MigrationMapping>();
                var Messages = string.Empty;
                try
                {
                    // Maps the channel number to its original text, so a key such as
                    // ./modulechannels/003/... keeps 003 for rebuilding its prefix later.
                    var channels = new Dictionary<int, string>();
                    foreach (var iter in Mapping)
                    {
                        if (iter.Key.ICaseStartsWith("./modulechannels"))
                        {
                            // Splitting ./modulechannels/2/id on '/' gives '.', 'modulechannels',
                            // '2', 'id', so the channel number is element 2.
                            var lKeys = iter.Key.Split('/');
                            int index;
                            if (lKeys.Length > 2 && int.TryParse(lKeys[2], out index) && !channels.ContainsKey(index))
                            {
                                channels.Add(index, lKeys[2]);
                            }
                        }
                    }
                    // One empty mapping is created per distinct channel before the second pass
                    // starts, so shared keys reach every channel wherever they appear in Mapping.
                    foreach (var channel in channels)
                    {
                        convertResult.Add(new MigrationMapping());
                    }

                    foreach (var iter in Mapping)
                    {
                        // Shared keys are copied into every mapping: the address becomes a
                        // snapshot URI and the name becomes the connection user.
                        if (iter.Key.ICaseStartsWith("./active")) { AddToResult(ref convertResult, iter.Key, iter.Value); }
                        else if (iter.Key.ICaseStartsWith("./address")) { AddToResult(ref convertResult, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + iter.Value.AsString() + "/now.jpg?snap=spush", iter.Value.ValueType)); }
                        else if (iter.Key.ICaseStartsWith("./name")) { AddToResult(ref convertResult, "./Params/connection.user", iter.Value); }
                        else if (iter.Key.ICaseStartsWith("./password"))
                        {
                            // A byte password is decrypted with the node's GUID bytes and then
                            // re-encoded for the plugin; a value of any other type yields a null
                            // byte value.
                            if (iter.Value.ValueType == ElleviaNodeType.ElleviaBytes)
                            {
                                var DecPass = GscEncryptionHelper.DecryptPassword(iter.Value.Value.BytesValue, NodeID.ToByteArray());
                                var EncPass = DBIHelperFunctions.EncodePluginPassword(DecPass);
                                AddToResult(ref convertResult, "./Params/connection.passEnc", MigrationVariant.Create(EncPass, ElleviaNodeType.ElleviaBytes));
                            }
                            else { AddToResult(ref convertResult, "./Params/connection.passEnc", MigrationVariant.Bytes(null)); }
                        }
                        else if (iter.Key.ICaseStartsWith("./type"))
                        {
                            // IQ camera => Universal HTTP plugin
                            AddToResult(ref convertResult, iter.Key, MigrationVariant.Create("plugin", ElleviaNodeType.ElleviaString));
                            // These three keys lack the ./ prefix used elsewhere and are added
                            // once for each ./type key.
                            AddToResult(ref convertResult, "category", MigrationVariant.Create(1, ElleviaNodeType.ElleviaInt32));
                            AddToResult(ref convertResult, "description", MigrationVariant.Create("#Universal HTTP IPC", ElleviaNodeType.ElleviaString));
                            AddToResult(ref convertResult, "subcategory", MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                        }
                        else if (iter.Key.ICaseStartsWith("./modulename"))
                        {
                            // More than one mapping means several channels, so each mapping gets a
                            // numbered copy of the name: a name Cam with two channels gives Cam-1
                            // and Cam-2, with channel numbers 1 and 2. A name of any type other
                            // than a wide string is dropped here.
                            if (convertResult.Count > 1)
                            {
                                if (iter.Value.ValueType == ElleviaNodeType.ElleviaWideString)
                                {
                                    var channelNumber = 1;
                                    foreach (var mapping in convertResult)
                                    {
                                        mapping.Add(iter.Key, MigrationVariant.Create(iter.Value.AsString() + "-" + channelNumber.ToString(), ElleviaNodeType.ElleviaWideString));
                                        mapping.Add("./Params/stream.storage.channelnumber", MigrationVariant.Create(channelNumber, ElleviaNodeType.ElleviaInt32));
                                        // Each per-channel message starts on a new line, so the
                                        // text begins with a line break.
                                        Messages += Environment.NewLine;
                                        Messages += string.Format("The IQEye-Camera {0} was converted to an UniversalHTTP-Plugin named: {0}-{1}! Check Settings!",
                                            iter.Value.AsString(), channelNumber.ToString());
                                        channelNumber++;
                                    }
                                }
                            }
                            else
                            {
                                // With a single mapping the name is kept as it is; with no
                                // mappings nothing is written, but the message is still added.
                                AddToResult(ref convertResult, iter.Key, iter.Value);
                                Messages += string.Format("The IQEye-Camera {0} was converted to an HTTPUniversalPlugin! Check Settings! No more DI/DO and MotionDetection Support. Streaming settings belongs to settings from camera.",
                                    iter.Value.AsString());
                            }
                        }
                        else if (iter.Key.ICaseStartsWith("./serialnumber")) { AddToResult(ref convertResult, iter.Key, MigrationVariant.Create("Universal HTTP IPC {inc:n}", iter.Value.ValueType)); }
                        else if (iter.Key.ICaseStartsWith("./subtype")) { AddToResult(ref convertResult, iter.Key, MigrationVariant.Create("Universal HTTP IPC", iter.Value.ValueType)); }
                        else if (iter.Key.ICaseStartsWith("./modulechannels"))
                        {
                            var lKeys = iter.Key.Split('/');
                            int index;
                            // The channel's place among the channels found above picks its
                            // mapping, so channels 1 and 2 go to the first and second.
                            if (lKeys.Length > 2 && int.TryParse(lKeys[2], out index) && (index = new List<int>(channels.Keys).IndexOf(index)) >= 0)
                            {
                                // index now holds the list position rather than the channel
                                // number, and the prefix is rebuilt from the original text so that
                                // zero-padded numbers still match the key.
                                var prefix = "./modulechannels/" + lKeys[2] + "/";
                                // The search ignores case, in line with the case-insensitive scan
                                // that admitted this key.
                                var preIndex = iter.Key.LastIndexOf(prefix, StringComparison.CurrentCultureIgnoreCase);
                                if (preIndex >= 0)
                                {
                                    var paramPre = prefix + "params/";
                                    if (iter.Key.ICaseStartsWith(paramPre))
                                    {
                                        if (iter.Key.LastIndexOf(paramPre, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                        {
                                            // Only the last path segment names the parameter, so
                                            // ./modulechannels/1/params/x/y yields y.
                                            var paramName = iter.Key.Substring(iter.Key.LastIndexOf('/') + 1);
                                            if (gscElleviaParamMap.ContainsKey(paramName)) { convertResult[index].Add("./Params/" + gscElleviaParamMap[paramName], iter.Value); }
                                            else { convertResult[index].Add("./Params/__gsc__" + paramName, iter.Value); }
                                        }
                                    }
                                    else
                                    {
                                        var keyEnd = iter.Key.Substring(iter.Key.LastIndexOf('/') + 1);
                                        preIndex += prefix.Length;
                                        // Renumbers the channel to 0000 because each mapping holds
                                        // a single channel: ./modulechannels/2/id becomes
                                        // ./modulechannels/0000/id with the Int32 value 0. The id
                                        // test is an exact, case-sensitive comparison.
                                        convertResult[index].Add("./modulechannels/0000/" + iter.Key.Substring(preIndex), keyEnd == "id" ? MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32) : iter.Value);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unrecognised keys keep their path but get __gsc__ before the last
                            // segment, so ./foo/bar becomes ./foo/__gsc__bar.
                            var tmpIndex = iter.Key.LastIndexOf('/');
                            var tmpPrefix = iter.Key.Substring(0, tmpIndex);
                            AddToResult(ref convertResult, tmpPrefix + "/__gsc__" + iter.Key.Substring(tmpIndex + 1), iter.Value);
                        }
                    }
                }
                catch (Exception) { if (Debugger.IsAttached) { Debugger.Break(); } throw; }

                // The walkthrough is always Conversion, and Messages stays empty unless a
                // ./modulename key added text.
                return new ExtConversionResult(convertResult, ExtConversionWalkthrough.Conversion, Messages);
            }
            #region Helper methods
            /// <summary>
            /// Adds the same key and value object to every mapping, and does nothing when the list
            /// is empty.
            /// </summary>
            private void AddToResult(ref List<MigrationMapping> resultList, string key, MigrationVariant value)
            {
                foreach (var iter in resultList)
                {
                    iter.Add(key, value);
                }
            }
            #endregion
        }
    }
}
