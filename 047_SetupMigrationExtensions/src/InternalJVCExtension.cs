/*
 * Converts the settings of one camera node into one plugin-style mapping per numbered channel.
 * Convert makes two passes over the node's flat key/value map. The first pass collects the
 * distinct numeric channel indices under ./modulechannels and creates an empty MigrationMapping
 * for each. The second pass rewrites every key, writing node-wide keys into all mappings through
 * AddToResult and channel keys only into their own mapping. The first pass must finish first,
 * because AddToResult reaches only the mappings already in the list. The mappings are returned
 * together with a text hint for the user.
 */
using System.Collections.Generic;
using System.Linq;
using ALVEZO.Ellevia.Wrapper.DBI;
using System.ComponentModel.Composition;
using System;
using System.Diagnostics;
using SetupMigration.Interfaces;
using SetupMigration.Extensions;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// Exported through MEF under ISetupMigrationExtension, so a composition container can find and
    /// create it without a direct reference.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class InternalJVCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // A new converter is handed to the registration together with a node kind string and a
            // wildcard subtype pattern.
            registration.SetConverter(new InternalJVCExtensionConverter(), "ipcamera", "iptjvc_*");
        }

        internal class InternalJVCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Static, so every converter instance shares it; lookups ignore case under the current
            /// culture.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            /// <summary>
            /// Adds the same key and value to every mapping currently in the list, so node-wide
            /// settings repeat in each channel's output; with an empty list it adds nothing.
            /// </summary>
            private void AddToResult(ref List<MigrationMapping> resultList, string key, MigrationVariant value)
            {
                foreach (MigrationMapping mapping in resultList)
                {
                    mapping.Add(key, value);
                }
            }

            /// <summary>
            /// NodeID is used only as input to the password decryption. If the node has no numbered
            /// channel keys, the result list stays empty and every write below reaches nothing,
            /// though the hint text is still built.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                List<MigrationMapping> resultList = new List<MigrationMapping>();
                // Collects user-facing messages from the ./modulename branch and is returned as it
                // is, so it stays empty if that key is absent.
                string user_hint = string.Empty;
                try
                {
                    // Maps each parsed channel number to the segment text it was read from, e.g.
                    // "./modulechannels/0002/name" splits into ".", "modulechannels", "0002",
                    // "name" and gives 2 -> "0002".
                    Dictionary<int, string> modulechannels = new Dictionary<int, string>();
                    foreach (KeyValuePair<string, MigrationVariant> mapping in Mapping)
                    {
                        if (mapping.Key.ICaseStartsWith("./modulechannels"))
                        {
                            string[] key = mapping.Key.Split('/');
                            int idx = -1;
                            // Keys with fewer than three segments or a non-numeric third segment
                            // are skipped; "0002" and "2" both parse to 2, so only the first text
                            // seen is kept for that channel.
                            if (key.Length > 2 && Int32.TryParse(key[2], out idx))
                            {
                                if (!modulechannels.ContainsKey(idx))
                                {
                                    modulechannels.Add(idx, key[2]);
                                }
                            }
                        }
                    }
                    // One empty output per distinct channel, in the dictionary's enumeration
                    // order, which the channel branch below uses again when it looks up a
                    // channel's position.
                    foreach (KeyValuePair<int, string> kvp in modulechannels)
                    {
                        resultList.Add(new MigrationMapping());
                    }
                    // Branches are tried in order and each uses a case-insensitive prefix test, so
                    // a key such as "./addressX" is handled like "./address"; the first matching
                    // branch wins.
                    foreach (KeyValuePair<string, MigrationVariant> kvp in Mapping)
                    {
                        if (kvp.Key.ICaseStartsWith("./active"))
                            AddToResult(ref resultList, kvp.Key, kvp.Value);
                        else if (kvp.Key.ICaseStartsWith("./address"))
                        {
                            string ipaddress = kvp.Value.Value.WideStringValue;
                            // The subtype is read from the input map rather than from the
                            // rewritten output, so it does not matter whether ./subtype is visited
                            // before or after ./address.
                            if (Mapping.ContainsKey("./subtype"))
                            {
                                if (Mapping["./subtype"].AsString() == "iptjvc_vn_c625"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_c655")
                                {
                                    AddToResult(ref resultList, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + ipaddress + "/push.jpg?", kvp.Value.ValueType));
                                }
                                else if (Mapping["./subtype"].AsString() == "iptjvc_vn_c20"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_c215")
                                {
                                    AddToResult(ref resultList, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + ipaddress + "/api/video?framerate=30", kvp.Value.ValueType));
                                }
                                else if (Mapping["./subtype"].AsString() == "iptjvc_vn_v685"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_v686"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_v25"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_v26"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_x35"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_v225"
                                    || Mapping["./subtype"].AsString() == "iptjvc_vn_x235")
                                {
                                    AddToResult(ref resultList, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + ipaddress + "/api/video?encode=jpeg&framerate=30&boundary=on", kvp.Value.ValueType));
                                }
                                else
                                {
                                    AddToResult(ref resultList, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + ipaddress + "/push.jpg?", kvp.Value.ValueType));
                                }
                            }
                            else
                            {
                                AddToResult(ref resultList, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + ipaddress + "/push.jpg?", kvp.Value.ValueType));
                            }
                        }
                        else if (kvp.Key.ICaseStartsWith("./name"))
                        {
                            string username = kvp.Value.Value.WideStringValue;
                            // Only the value is carried over, under the plugin's connection.user
                            // key.
                            AddToResult(ref resultList, "./Params/connection.user", kvp.Value);
                        }
                        else if (kvp.Key.ICaseStartsWith("./password"))
                        {
                            // A byte password is decrypted with the node's Guid bytes and
                            // re-encoded for the plugin; any other type yields a null byte entry,
                            // so connection.passEnc is written in both cases.
                            if (kvp.Value.ValueType == ElleviaNodeType.ElleviaBytes)
                            {
                                byte[] password = DBIHelperFunctions.EncodePluginPassword(GscEncryptionHelper.DecryptPassword(kvp.Value.Value.BytesValue, NodeID.ToByteArray()));
                                AddToResult(ref resultList, "./Params/connection.passEnc", MigrationVariant.Create(password, ElleviaNodeType.ElleviaBytes));
                            }
                            else
                            {
                                AddToResult(ref resultList, "./Params/connection.passEnc", MigrationVariant.Bytes(null));
                            }
                        }
                        else if (kvp.Key.ICaseStartsWith("./type"))
                        {
                            // The ./type value becomes the fixed text "plugin", and every output
                            // also gets fixed category 1, subcategory 0 and a description, but
                            // only when the input has a key starting with ./type.
                            AddToResult(ref resultList, kvp.Key, MigrationVariant.Create("plugin", ElleviaNodeType.ElleviaString));
                            AddToResult(ref resultList, "category", MigrationVariant.Create(1, ElleviaNodeType.ElleviaInt32));
                            AddToResult(ref resultList, "description", MigrationVariant.Create("#Universal HTTP IPC", ElleviaNodeType.ElleviaString));
                            AddToResult(ref resultList, "subcategory", MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                        }
                        else if (kvp.Key.ICaseStartsWith("./modulename"))
                        {
                            // With two or more channels each output gets the name with a 1-based
                            // suffix and a matching channel number, e.g. name "Gate" with two
                            // channels gives "Gate-1"/1 and "Gate-2"/2 plus one hint line each; a
                            // name that is not a wide string is then dropped.
                            if (resultList.Count > 1)
                            {
                                if (kvp.Value.ValueType == ElleviaNodeType.ElleviaWideString)
                                {
                                    int cnt = 1;
                                    foreach (var result in resultList)
                                    {
                                        result.Add(kvp.Key, MigrationVariant.Create(kvp.Value.Value.WideStringValue + "-" + cnt, ElleviaNodeType.ElleviaWideString));
                                        result.Add("./Params/stream.storage.channelnumber", MigrationVariant.Create(cnt, ElleviaNodeType.ElleviaInt32));
                                        user_hint += "\nThe JVC-Camera ";
                                        user_hint += kvp.Value.Value.WideStringValue;
                                        user_hint += " was converted to an UniversalHTTP-Plugin named: " + kvp.Value.Value.WideStringValue + "-" + cnt + "! Check Settings!";
                                        ++cnt;
                                    }
                                }
                            }
                            else
                            {
                                // With one channel, or none, the name is copied unchanged and a
                                // single hint is added.
                                AddToResult(ref resultList, kvp.Key, kvp.Value);
                                user_hint += "The JVC-Camera ";
                                user_hint += kvp.Value.Value.WideStringValue;
                                user_hint += " was converted to an HTTPUniversalPlugin! Check Settings! No more DI/DO and MotionDetection Support. Streaming settings belongs to settings from camera.";
                            }
                        }
                        else if (kvp.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The serial number is replaced by fixed text containing an {inc:n}
                            // placeholder, keeping the original value's type.
                            AddToResult(ref resultList, kvp.Key, MigrationVariant.Create("Universal HTTP IPC {inc:n}", kvp.Value.ValueType));
                        }
                        else if (kvp.Key.ICaseStartsWith("./subtype"))
                        {
                            // The text is replaced by a fixed subtype while the value type of the
                            // source is kept.
                            AddToResult(ref resultList, kvp.Key, MigrationVariant.Create("Universal HTTP IPC", kvp.Value.ValueType));
                        }
                        else if (kvp.Key.ICaseStartsWith("./modulechannels"))
                        {
                            string[] key = kvp.Key.Split('/');
                            int idx = -1;
                            // The channel's place among the channels collected above picks its
                            // entry, so channels 1 and 2 go to entries 0 and 1.
                            if (key.Length > 2 && Int32.TryParse(key[2], out idx) && (idx = new List<int>(modulechannels.Keys).IndexOf(idx)) >= 0)
                            {
                                // Built from the original segment text, e.g.
                                // "./modulechannels/0002/", so it matches the key's own spelling;
                                // LastIndexOf then gives where the channel-relative path starts.
                                string prefix = "./modulechannels/" + key[2] + "/";
                                int prefixidx = kvp.Key.LastIndexOf(prefix, StringComparison.CurrentCultureIgnoreCase);
                                if (prefixidx >= 0)
                                {
                                    string paramPrefix = prefix + "params/";
                                    // Parameters under .../params/ become top-level ./Params
                                    // entries of this channel's output only; this prefix test also
                                    // ignores case.
                                    if (kvp.Key.ICaseStartsWith(paramPrefix))
                                    {
                                        if (kvp.Key.LastIndexOf(paramPrefix, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                        {
                                            // The last path segment is the parameter id; known ids
                                            // are renamed via gscElleviaParamMap, unknown ones are
                                            // kept with a __gsc__ prefix.
                                            string metaId = kvp.Key.Substring(kvp.Key.LastIndexOf('/') + 1);
                                            // gscElleviaParamMap is never filled, so every parameter
                                            // currently takes the __gsc__ branch.
                                            if (gscElleviaParamMap.ContainsKey(metaId))
                                            {
                                                resultList[idx].Add("./Params/" + gscElleviaParamMap[metaId], kvp.Value);
                                            }
                                            else
                                            {
                                                resultList[idx].Add("./Params/__gsc__" + metaId, kvp.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other channel keys are moved to slot 0000 in their own
                                        // output, e.g. "./modulechannels/0002/x/name" becomes
                                        // "./modulechannels/0000/x/name" in channel 2's mapping.
                                        string metaId = kvp.Key.Substring(kvp.Key.LastIndexOf('/') + 1);
                                        prefixidx += prefix.Length;
                                        // A last segment named exactly "id" (case-sensitive) is
                                        // written as Int32 0, whatever its input value.
                                        if (metaId == "id")
                                        {
                                            resultList[idx].Add("./modulechannels/0000/" + kvp.Key.Substring(prefixidx), MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                                        }
                                        else
                                        {
                                            resultList[idx].Add("./modulechannels/0000/" + kvp.Key.Substring(prefixidx), kvp.Value);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other key keeps its path but gets __gsc__ before its last
                            // segment and goes to every output, e.g. "./foo/bar" becomes
                            // "./foo/__gsc__bar"; a key without '/' makes Substring(0, -1) throw,
                            // which reaches the catch below.
                            int lidx = kvp.Key.LastIndexOf('/');
                            string prefix = kvp.Key.Substring(0, lidx);
                            AddToResult(ref resultList, prefix + "/__gsc__" + kvp.Key.Substring(lidx + 1), kvp.Value);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception stops an attached debugger here and is then rethrown with its
                    // original stack, so no partial result is returned.
                    if(Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    throw;
                }
                // The Conversion walkthrough value is passed with every result, along with the
                // accumulated hint.
                return new ExtConversionResult(resultList, SetupMigration.Interfaces.ExtConversionWalkthrough.Conversion, user_hint);
            }
        }
    }
}
