/*
 * Converts the flat key/value settings of one camera node into one or more migration mappings, one
 * per distinct channel number found under "./modulechannels". Convert first scans every key to
 * collect those channel numbers and create one empty MigrationMapping per channel. It then walks
 * the keys again, either copying, rewriting or dropping each value, or appending it to every
 * mapping through AddToResult. Channel-specific keys go only to the mapping at that channel's
 * position. Warnings collected along the way are returned with the mappings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using SetupMigration.Interfaces;
using ALVEZO.Ellevia.Wrapper.DBI;
using System.Diagnostics;
namespace SetupMigration.Extensions
{
    /// <summary>
    /// Every key test in Convert goes through this prefix match, so key dispatch ignores case under
    /// the current culture, and in the else-if chain the first matching prefix wins.
    /// </summary>
    static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>
    /// MEF discovers this class through the export as an ISetupMigrationExtension and then calls
    /// SetRegistration on it.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class InternalAxisExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Registers the converter under the "ipcamera" and "iptaxis_*" arguments.
            registration.SetConverter(new InternalAxisExtensionConverter(), "ipcamera", "iptaxis_*");    
        }

        internal class InternalAxisExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Maps per-channel param names to new param names; lookups ignore case, and names not
            /// found are kept with a "__gsc__" prefix instead.
            /// </summary>
            private static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            /// <summary>
            /// Appends the same entry to every mapping, so settings without a channel end up on
            /// each output node; with an empty list nothing is added.
            /// </summary>
            private void AddToResult(ref List<MigrationMapping> resultList, KeyValuePair<string, MigrationVariant> entry)
            {
                foreach (var m in resultList)
                {
                    m.Add(entry);
                }
            }

            /// <summary>
            /// Same as the overload above, but takes the key and the value separately so callers
            /// can rename the key or replace the value.
            /// </summary>
            private void AddToResult(ref List<MigrationMapping> resultList, string key, MigrationVariant value)
            {
                foreach (var m in resultList)
                {
                    m.Add(key, value);
                }
            }

            
            /// <summary>
            /// The result holds one mapping per distinct channel; a node without any numbered
            /// channel key yields an empty list, so every AddToResult call adds nothing.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                List<MigrationMapping> result = new List<MigrationMapping>();
                string warnings = string.Empty;
                try
                {
                    // Holds each parsed channel number with the text of the first key segment that
                    // produced it, so "2" and "0002" count as one channel.
                    Dictionary<int, string> usedChannels = new Dictionary<int, string>();
                    foreach (var m in Mapping)
                    {
                        if (m.Key.ICaseStartsWith("./modulechannels"))
                        {
                            // For "./modulechannels/0002/x" the split gives ".", "modulechannels",
                            // "0002", ...; the third part is the channel number.
                            var lst = m.Key.Split(new char[] { '/' });
                            int index;
                            if (lst.Length > 2 && int.TryParse(lst[2], out index))
                            {
                                if (!usedChannels.ContainsKey(index))
                                {
                                    usedChannels.Add(index, lst[2]);
                                }
                            }
                        }
                    }
                    // The mapping list must reach its final length before the second pass, because
                    // later branches index into it and number its entries.
                    foreach (var u in usedChannels)
                    {
                        result.Add(new MigrationMapping());
                    }
                    foreach (var m in Mapping)
                    {
                        if (m.Key.ICaseStartsWith("./active"))
                        {
                            AddToResult(ref result, m);
                        }
                        else if (m.Key.ICaseStartsWith("./address"))
                        {
                            // With several channels each mapping gets its own snapshot address
                            // ending in "?camera=" plus its 1-based place in the list; a value
                            // that is not a wide string adds nothing in that case.
                            if (result.Count > 1)
                            {
                                if (m.Value.ValueType == ElleviaNodeType.ElleviaWideString)
                                {
                                    int i = 1;
                                    foreach (var r in result)
                                    {
                                        r.Add("./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + m.Value.AsString() + "/mjpg/video.mjpg?camera=" + i.ToString(), m.Value.ValueType));
                                        i++;
                                    }
                                }
                            }
                            else
                            {
                                // With one channel or none, the address is used without a camera
                                // query.
                                AddToResult(ref result, "./Params/stream.storage.SnapshotUri", MigrationVariant.Create("http://" + m.Value.AsString() + "/mjpg/video.mjpg", m.Value.ValueType));
                            }
                        }
                        else if (m.Key.ICaseStartsWith("./name"))
                        {
                            AddToResult(ref result, "./Params/connection.user", m.Value);
                        }
                        else if (m.Key.ICaseStartsWith("./password"))
                        {
                            // A byte value is decrypted using the node's Guid bytes and then
                            // re-encoded with EncodePluginPassword; any other value type produces
                            // a null byte value under the same key.
                            if (m.Value.ValueType == ElleviaNodeType.ElleviaBytes)
                            {
                                byte[] pwdBytes = DBIHelperFunctions.EncodePluginPassword(GscEncryptionHelper.DecryptPassword(m.Value.Value.BytesValue, NodeID.ToByteArray()));
                                AddToResult(ref result, "./Params/connection.passEnc", MigrationVariant.Create(pwdBytes, ElleviaNodeType.ElleviaBytes));
                            }
                            else
                            {
                                AddToResult(ref result, "./Params/connection.passEnc", MigrationVariant.Bytes(null));
                            }
                        }
                        else if (m.Key.ICaseStartsWith("./type"))
                        {
                            // The type is replaced outright, and the fixed category, description
                            // and subcategory values are added alongside it on every mapping.
                            AddToResult(ref result, m.Key, MigrationVariant.Create("plugin", ElleviaNodeType.ElleviaString));
                            AddToResult(ref result, "category", MigrationVariant.Create(1, ElleviaNodeType.ElleviaInt32));
                            AddToResult(ref result, "description", MigrationVariant.Create("#Universal HTTP IPC", ElleviaNodeType.ElleviaString));
                            AddToResult(ref result, "subcategory", MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                        }
                        else if (m.Key.ICaseStartsWith("./modulename"))
                        {
                            // With several channels each name gets a suffix from 1 upwards, so
                            // "Cam" becomes "Cam-1" and "Cam-2", and one warning line, beginning
                            // with a newline, is added per channel.
                            if (result.Count > 1)
                            {
                                if (m.Value.ValueType == ElleviaNodeType.ElleviaWideString)
                                {
                                    int i = 1;
                                    foreach (var r in result)
                                    {
                                        r.Add(m.Key, MigrationVariant.Create(m.Value.Value.WideStringValue + "-" + i.ToString(), ElleviaNodeType.ElleviaWideString));
                                        warnings += "\nThe Axis-Encoder ";
                                        warnings += m.Value.Value.WideStringValue;
                                        warnings += " was converted to an HTTPUniversalPlugin named: " + m.Value.Value.WideStringValue + "-" + i.ToString() + "! Check Settings! No more DI/DO and MotionDetection Support. Streaming settings belongs to settings from encoder.";
                                        i++;
                                    }
                                }
                            }
                            else
                            {
                                // With a single channel the name is kept unchanged and one warning
                                // is added without a leading newline.
                                AddToResult(ref result, m);
                                warnings += string.Format("The Axis-Camera {0} was converted to an HTTPUniversalPlugin! Check Settings! No more DI/DO and MotionDetection Support. Streaming settings belongs to settings from camera.", m.Value.AsString());
                            }
                        }
                        else if (m.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The serial number value is replaced by fixed text containing the
                            // "{inc:n}" placeholder; only the original value type is kept.
                            AddToResult(ref result, m.Key, MigrationVariant.Create("Universal HTTP IPC {inc:n}", m.Value.ValueType));
                        }
                        else if (m.Key.ICaseStartsWith("./subtype"))
                        {
                            AddToResult(ref result, m.Key, MigrationVariant.Create("Universal HTTP IPC", m.Value.ValueType));
                        }
                        else if (m.Key.ICaseStartsWith("./modulechannels"))
                        {
                            var lst = m.Key.Split(new char[] { '/' });
                            int index;
                            // The channel's place among the channels counted above picks its
                            // mapping. With channels 1 and 2, a key under "0002" goes to result[1].
                            if (lst.Length > 2 && int.TryParse(lst[2], out index) && (index = new List<int>(usedChannels.Keys).IndexOf(index)) >= 0)
                            {
                                // The search uses the key's own channel text, so "0002" and "2"
                                // each match their own spelling.
                                string find = "./modulechannels/" + lst[2] + "/";
                                int findIndex = m.Key.LastIndexOf(find, StringComparison.CurrentCultureIgnoreCase);
                                if (findIndex >= 0)
                                {
                                    string subFind = find + "params/";
                                    if (m.Key.ICaseStartsWith(subFind))
                                    {
                                        if (m.Key.LastIndexOf(subFind, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                        {
                                            // Only the last segment names the param, so
                                            // "./modulechannels/0002/params/fps" yields "fps".
                                            string param = m.Key.Substring(m.Key.LastIndexOf('/') + 1);
                                            if (gscElleviaParamMap.ContainsKey(param))
                                            {
                                                result[index].Add("./Params/" + gscElleviaParamMap[param], m.Value);
                                            }
                                            else
                                            {
                                                result[index].Add("./Params/__gsc__" + param, m.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string keyEnd = m.Key.Substring(m.Key.LastIndexOf('/') + 1);
                                        // Moves findIndex past the channel prefix, so
                                        // "./modulechannels/0002/name" leaves "name" and becomes
                                        // "./modulechannels/0000/name" in that channel's mapping.
                                        findIndex += find.Length;
                                        if (keyEnd == "id")
                                        {
                                            // A key whose last segment is exactly "id"
                                            // (case-sensitive here) gets the value 0 instead of
                                            // its old value.
                                            result[index].Add("./modulechannels/0000/" + m.Key.Substring(findIndex), MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                                        }
                                        else
                                        {
                                            result[index].Add("./modulechannels/0000/" + m.Key.Substring(findIndex), m.Value);
                                        }
                                    }
                                }
                            }
                        }
                        // unmapped entries will be saved as .../__gsc__<Org-Name>
                        else              
                        {
                            // Inserts "__gsc__" before the last segment, so "./foo/bar" becomes
                            // "./foo/__gsc__bar". A key without '/' makes indx -1 and Substring
                            // throws.
                            var indx = m.Key.LastIndexOf('/');
                            var parentPath = m.Key.Substring(0, indx) + "/__gsc__" + m.Key.Substring(indx + 1);
                            AddToResult(ref result, parentPath, m.Value);
                        }
                    }
                }
                catch (Exception)
                {
                        // Stops in the debugger when one is attached, then rethrows with the
                        // original stack, so callers still see every conversion failure.
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        throw;
                }
                
                // Reports the whole node as handled by conversion, along with the accumulated
                // warning text, which stays empty when no name key was seen.
                return new ExtConversionResult(result, ExtConversionWalkthrough.Conversion, warnings);
            }
        }
    }
}
