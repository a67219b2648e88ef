/*
 * Extension helpers over Ellevia registry nodes and values. CountAllValues and
 * GetRegistryMappingRecursive walk the node tree recursively. The first counts real values and
 * skips temporary marker values. The second flattens every value into a dictionary keyed by its
 * slash-separated path. AsString renders a typed value as text; FindLinkMarkersRecursive uses it
 * to read marker GUIDs, and its raw-byte form is the hyphenated hex that WriteToElleviaRegistry
 * parses.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration
{
    static class ElleviaRegNodeEx
    {
        /// <summary>
        /// count is added to, not reset, so callers start it at zero. A node with values X and
        /// Temp.Assigned.Y adds 1.
        /// </summary>
        internal static void CountAllValues(this ElleviaRegNode node, ref int count)
        {
            for (int i = 0; i < node.ValueCount; i++)
            {
                var type = new ElleviaRegVariant();
                var name = node.GetValueInfoByIndex(i, ref type);
                if (name.Contains("Temp.Assigned")) continue;
                if (name.Contains("Temp.ConstNodeID")) continue;
                if (name.Contains("Temp.ConstNodeName")) continue;
                count++;
            }
            for (int i = 0; i < node.SubNodeCount; i++)
            {
                CountAllValues(node.SubNodeByIndex(i), ref count);
            }
        }
        internal static void GetRegistryMappingRecursive(this ElleviaRegNode node, 
                                                         ref System.Collections.Generic.Dictionary<string, MigrationVariant> regMap, 
                                                         bool ignoreEntryKeys = false, 
                                                         bool ignoreDirKeys = false,
                                                         string nodePath = @"./")
        {
            for (int i = 0; i < node.SubNodeCount; i++)
            {
                var subNode = node.SubNodeByIndex(i);
                int tmp;
                // With ignoreEntryKeys set, a subnode whose name is an integer such as "3" is
                // skipped together with its whole subtree.
                if (!(ignoreEntryKeys && int.TryParse(subNode.Name, out tmp)))
                {
                    GetRegistryMappingRecursive(subNode, ref regMap, ignoreEntryKeys, ignoreDirKeys, nodePath + subNode.Name + @"/");
                }
            }
            // A node with no values is recorded under its own path with a null variant, e.g.
            // "./A/"; a node with values gets no such entry.
            if (!ignoreDirKeys && node.ValueCount == 0)
                regMap.Add(nodePath, null);
            for (int i = 0; i < node.ValueCount; i++)
            {
                var type = new ElleviaRegVariant();
                var name = node.GetValueInfoByIndex(i, ref type);
                // Keys are nodePath plus the value name, e.g. "./A/X"; Dictionary.Add throws on a
                // repeated key, so regMap must not already hold these paths.
                regMap.Add(nodePath + name, MigrationVariant.Create(type));
            }
        }
    }

    static class ElleviaRegVariantEx
    {
        /// <summary>
        /// Types not listed give an empty string; link types give null when no link is set.
        /// </summary>
        internal static string AsString(this ElleviaRegVariant v)
        {
            switch (v.ValueType)
            {
                case ElleviaNodeType.BoolVt:
                    return Convert.ToString(v.Value.BoolValue);
                case ElleviaNodeType.DateTimeVt:
                    return Convert.ToString(v.Value.GLibDateTimeValue);
                case ElleviaNodeType.DoubleVt:
                    // Doubles and floats use the current culture, so the decimal separator depends
                    // on the machine's settings.
                    return Convert.ToString(v.Value.DoubleValue, CultureInfo.CurrentCulture);
                case ElleviaNodeType.DynLinkVt:
                case ElleviaNodeType.GroupLinkVt:
                case ElleviaNodeType.HardLinkVt:
                case ElleviaNodeType.SoftLinkVt:
                    return v.Value.LinkValue == null ? null : v.Value.LinkValue.PathName;
                case ElleviaNodeType.FileTimeVt:
                    return Convert.ToString(v.Value.FileTimeValue);
                case ElleviaNodeType.FloatVt:
                    return Convert.ToString(v.Value.FloatValue, CultureInfo.CurrentCulture);
                case ElleviaNodeType.GeneratorVt:
                    return Convert.ToString(v.Value.GeneratorValue);
                case ElleviaNodeType.Int16Vt:
                    return Convert.ToString(v.Value.Int16Value);
                case ElleviaNodeType.Int8Vt:
                    return Convert.ToString(v.Value.Int8Value);
                case ElleviaNodeType.Int32Vt:
                    return Convert.ToString(v.Value.Int32Value);
                case ElleviaNodeType.Int64Vt:
                    return Convert.ToString(v.Value.Int64Value);
                case ElleviaNodeType.RawBytesVt:
                    // Bytes 0x0A and 0xFF give "0A-FF", the form that WriteToElleviaRegistry
                    // splits on '-'.
                    return v.Value.BytesValue == null ? string.Empty : BitConverter.ToString(v.Value.BytesValue);
                case ElleviaNodeType.StringVt:
                    return v.Value.StringValue;
                case ElleviaNodeType.WideStringVt:
                    return v.Value.WideStringValue;
                case ElleviaNodeType.WordsVt:
                    // Words are joined with single spaces.
                    return v.Value.WordsValue == null ? string.Empty : string.Join(" ", v.Value.WordsValue);
            }
            return string.Empty;
        }
    }
}
