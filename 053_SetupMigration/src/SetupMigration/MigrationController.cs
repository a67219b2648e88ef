/*
 * Loads a setup registry file, converts each of its component parts into an intermediate set
 * through plugin converters, adds the default mappings that software and system converters
 * declare, and saves the result. LoadGscSetupFile fills _GscSetupData, which Convert reads.
 * Convert calls Initialize, which builds the shared static converter set on a worker thread, and
 * then waits for that thread before looking up converters. Save writes the data that Convert
 * produced. MigrationMapping, MigrationVariantHolder and MigrationVariant hold the converted key
 * and value pairs, each value with its node type and an optional note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using SetupMigration;
using System.Diagnostics;
using System.Globalization;
using ALVEZO.Ellevia.Wrapper.DBI;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;

namespace SetupMigration
{
    /// <summary>
    /// Keeps state between calls: the loaded setup from LoadGscSetupFile, and the intermediate
    /// list, ConversionResult and output data from Convert.
    /// </summary>
    public class MigrationController
    {
        /// <summary>
        /// Static, so it is shared by every controller in the process; it is built under
        /// _ExtensionsLock and never replaced once set.
        /// </summary>
        private static ExtensionHandler _Extensions;
        private GscSetupData _GscSetupData;
        private ElleviaSetupData _ElleviaSetupData;
        private Thread _InitializationThread;
        private static readonly object _ExtensionsLock = new object();
        /// <summary>
        /// Initialize replaces this with an empty list, so calling Convert again does not add to
        /// the previous run's components.
        /// </summary>
        public List<IntermediateSetupComponent> IntermediatedConversionDataList { get; private set; }
        public GscSetupConversionResult ConversionResult { get; private set; }

        private static void DoInitialization()
        {
            // _Extensions is static and built once per process, so later Initialize calls reuse
            // the converters already loaded; a second thread waits for the first to build them.
            lock (_ExtensionsLock)
            {
                if (_Extensions == null)
                {
                    _Extensions = new ExtensionHandler();
                }
            }
        }

        /// <summary>
        /// Resets the output state and starts building the extensions without waiting for it.
        /// Convert joins the thread before it uses _Extensions.
        /// </summary>
        public void Initialize()
        {
            IntermediatedConversionDataList = new List<IntermediateSetupComponent>();
            _ElleviaSetupData = null;
            ConversionResult = null;
            _InitializationThread = new Thread(DoInitialization);
            _InitializationThread.Start();
        }

        /// <summary>
        /// Returns FileNotFound, InvalidSetup, FileOpenFailed or Complete. Any exception while the
        /// registry loads or while the setup data is built is traced and reported as
        /// FileOpenFailed.
        /// </summary>
        public GscSetupImportResult LoadGscSetupFile(string gscSetupPath)
        {
            try
            {
                if (!File.Exists(gscSetupPath))
                {
                    return GscSetupImportResult.FileNotFound;
                }
                // LoadCustomFile fills these two ids, and the pair is then looked up in
                // KnownRoots.
                long nodeId, linkId;
                ElleviaRegistry reg = DBIHelperFunctions.CreateRegistry();
                reg.LoadCustomFile(gscSetupPath, out nodeId, out linkId, false);
                // Only files whose root node and link pair is listed in KnownRoots are accepted;
                // other files return InvalidSetup and leave any earlier setup data in place.
                if(!GscSetupData.KnownRoots.ContainsKey(Tuple.Create(nodeId, linkId)))
                {
                    return GscSetupImportResult.InvalidSetup;
                }
                // Reached only after the root check passes, so a failed load leaves the previously
                // loaded setup data in use.
                _GscSetupData = new GscSetupData(reg, nodeId, linkId);
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                return GscSetupImportResult.FileOpenFailed;
            }
            return GscSetupImportResult.Complete;
        }


        public void Convert() // Convert to intermediate set
        {
            Initialize();
            if (_InitializationThread != null)
            {
                // Waiting here guarantees that _Extensions is built before getConverterForNode
                // reads its converter dictionaries.
                _InitializationThread.Join();
                _InitializationThread = null;
            }
            // Func<string, string> = GetRootFromWorkingPath -> /<RootFolder>/<FurtherFolders>/<MaybeName?> || /<RootFolder> || /<RootFolder>/
            Func<string, string> getRootFromWorkingPath = (string workingPath) =>
            {
                // Example: "/Setup/Camera/Main/" is trimmed to "Setup/Camera/Main", end is 5, and
                // the result is "Setup". For "/Setup", IndexOf returns -1, so the whole trimmed
                // string is returned.
                string root = workingPath.Trim(new char[] { '/' });
                int end = root.IndexOf('/');
                root = end > 0 ? root.Substring(0, end) : root;
                return root;
            };
            // Get the correct variant provider for a certain node and a dictionary with its content  -> null on failure
            Func<ElleviaRegNode, Dictionary<string, MigrationVariant>, ISetupMigrationConverter> getConverterForNode = (node, content) =>
            {
                ISetupMigrationConverter ret = null;
                // A node outside every working path gets no converter; when a debugger is
                // attached, execution breaks here so the node can be inspected.
                if (_GscSetupData.WorkingPathList.Any(x => node.PathName.StartsWith(x.Key)))
                {
                    string root = getRootFromWorkingPath(node.PathName); // Gets /Setup from /Setup/<ComponentType>[/<ComponentSubType>[/<TheComponentsName>[/<MoreData>]]]
                    // The root is matched against the known roots ignoring case, and the interface
                    // type registered for that root picks the hardware, software or system
                    // converter family.
                    if (StringEx.IsInside(root, _GscSetupData.CurrentKnownRoots.Keys, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Type type = _GscSetupData.CurrentKnownRoots[root];
                        if (type == typeof(ISetupMigrationHardwareConverter))
                        {
                            string typeKey, subTypeKey;
                            // For hardware, typeKey must equal a group key exactly, while
                            // subTypeKey is matched with IsLike against the keys in that group,
                            // ignoring case. The first matching entry wins.
                            if (!GscSetupData.GetHardwareConverterKeys(content, out typeKey, out subTypeKey))
                            {
                                return null;
                            }
                            if (!_Extensions.HardwareConverters.Any(x => x.Key.Equals(typeKey)))
                            {
                                return null;
                            }
                            Dictionary<string, ISetupMigrationHardwareConverter> converters = _Extensions.HardwareConverters.First(x => x.Key.Equals(typeKey)).Value;
                            if (converters.Any(x => StringEx.IsLike(subTypeKey, x.Key, StringComparer.CurrentCultureIgnoreCase)))
                            {
                                ret = converters.First(x => StringEx.IsLike(subTypeKey, x.Key, StringComparer.CurrentCultureIgnoreCase)).Value;
                            }
                        }
                        else if (type == typeof(ISetupMigrationSoftwareConverter))
                        {
                            // The first software converter whose "/root/key" is a prefix of the
                            // node path wins. Because StartsWith compares prefixes, key "Web"
                            // under root "Software" also matches "/Software/WebServer/...".
                            if (_Extensions.SoftwareConverters.Any(x => node.PathName.StartsWith("/" + root + "/" + x.Key)))
                            {
                                ret = _Extensions.SoftwareConverters.First(x => node.PathName.StartsWith("/" + root + "/" + x.Key)).Value;
                            }
                        }
                        else if (type == typeof(ISetupMigrationSystemConverter))
                        {
                            // Chosen the same way as software converters, but from the system
                            // converter set.
                            if (_Extensions.SystemConverters.Any(x => node.PathName.StartsWith("/" + root + "/" + x.Key)))
                            {
                                ret = _Extensions.SystemConverters.First(x => node.PathName.StartsWith("/" + root + "/" + x.Key)).Value;
                            }
                        }
                    }
                    else if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
                else if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                return ret;
            };
            // Each component becomes one IntermediateSetupComponent, and each of its parts becomes
            // one intermediate part. The result stays null when no converter is found or when the
            // converter throws; the exception is swallowed, so the remaining parts are still
            // converted.
            foreach (GscSetupComponent component in _GscSetupData.Components)
            {
                List<IntermediateSetupComponentPart> intermediateParts = new List<IntermediateSetupComponentPart>();
                foreach (GscSetupComponentPart part in component.Parts)
                {
                    ExtConversionResult res = null;
                    ISetupMigrationConverter converter = getConverterForNode(part.Node, part.Content);
                    if (converter != null)
                    {
                        try
                        {
                            res = converter.Convert(part.Node.NodeID, part.Content);
                        }
                        catch { }
                    }
                    intermediateParts.Add(new IntermediateSetupComponentPart(part, res));
                }
                // The component mapping is built from component.Content; that MigrationMapping
                // constructor throws ArgumentException if the content is null.
                IntermediatedConversionDataList.Add(new IntermediateSetupComponent(component, intermediateParts, new MigrationMapping(component.Content)));
            }
            // Each software converter can declare default mappings through the callback. Each
            // declared mapping becomes a part with an empty source part, the DefaultDeclarations
            // walkthrough and an empty note.
            foreach (KeyValuePair<string, ISetupMigrationSoftwareConverter> conv in _Extensions.SoftwareConverters)
            {
                List<MigrationMapping> mappings = new List<MigrationMapping>();
                // With a debugger attached, each mapping is replaced by a key-sorted copy to make
                // it easier to read; otherwise it is kept as declared.
                conv.Value.DeclareDefaults((MigrationMapping m) => { mappings.Add(Debugger.IsAttached ? m.Sort() : m); });
                if (mappings.Count > 0)
                {
                    List<IntermediateSetupComponentPart> parts = mappings.Select(mapping => new IntermediateSetupComponentPart(new GscSetupComponentPart(null, null),
                        new ExtConversionResult(mapping, ExtConversionWalkthrough.DefaultDeclarations, "")
                    )).ToList();
                    // The defaults are appended to the first component whose working path is
                    // "/Software/<key>". If there is none, a new component is added with that path
                    // paired with -1 and no mapping.
                    IntermediateSetupComponent component = IntermediatedConversionDataList.FirstOrDefault(x => x.WorkingPath == "/Software/" + conv.Key);
                    if (component == null)
                    {
                        IntermediatedConversionDataList.Add(new IntermediateSetupComponent(new GscSetupComponent(new KeyValuePair<string, int>("/Software/" + conv.Key, -1), null, null), parts, null));
                    }
                    else
                    {
                        parts.ForEach(part => { component.Parts.Add(part); });
                    }
                }
            }
            // Same merge as for software converters, under "/System/<key>", with a fixed note text
            // on each default part.
            foreach (KeyValuePair<string, ISetupMigrationSystemConverter> conv in _Extensions.SystemConverters)
            {
                List<MigrationMapping> mappings = new List<MigrationMapping>();
                conv.Value.DeclareDefaults((MigrationMapping m) => { mappings.Add(Debugger.IsAttached ? m.Sort() : m); });
                if (mappings.Count > 0)
                {
                    List<IntermediateSetupComponentPart> parts = mappings.Select(mapping => new IntermediateSetupComponentPart(new GscSetupComponentPart(null, null),
                        new ExtConversionResult(mapping, ExtConversionWalkthrough.DefaultDeclarations, "In addition to G-Core")
                   )).ToList();
                    IntermediateSetupComponent component = IntermediatedConversionDataList.FirstOrDefault(x => x.WorkingPath == "/System/" + conv.Key);
                    if (component == null)
                    {
                        IntermediatedConversionDataList.Add(new IntermediateSetupComponent(new GscSetupComponent(new KeyValuePair<string, int>("/System/" + conv.Key, -1), null, null), parts, null));
                    }
                    else
                    {
                        parts.ForEach(part => { component.Parts.Add(part); });
                    }
                }
            }
            // The working paths are passed once each, in the order they first appear, together
            // with the full intermediate list, duplicates included.
            ConversionResult = new GscSetupConversionResult("ServerSetup", IntermediatedConversionDataList.DistinctBy(x => x.WorkingPath).Select(x => x.WorkingPath), IntermediatedConversionDataList);
            // This is the only place _ElleviaSetupData is set to data; Save writes it.
            _ElleviaSetupData = new ElleviaSetupData(ElleviaRegistrySetupType.ElleviaRegistryMagicNo, ElleviaRegistrySetupType.GscRegistrySetup, ConversionResult);
        }

        /// <summary>
        /// Convert must run first, since Initialize clears _ElleviaSetupData and only Convert fills it.
        /// </summary>
        public bool Save(string filePath)
        {
            return _ElleviaSetupData.Save(filePath, false);
        }
    }

    /// <summary>
    /// Pairs one variant with an optional note; the debugger display shows the value as text and
    /// whether a note is attached.
    /// </summary>
    [DebuggerDisplay("Value = {Variant != null ? Variant.AsString() : \"null\"} - Note = {Note != null ? \"YES\" : \"NO\"}")]
    public class MigrationVariantHolder
    {
        public MigrationVariant Variant;
        public MigrationNote Note;
        internal MigrationVariantHolder(MigrationVariant variant)
        {
            Variant = variant;
            Note = null;
        }
        internal MigrationVariantHolder(MigrationVariant variant, MigrationNote note)
        {
            Variant = variant;
            Note = note;
        }
    }

    /// <summary>
    /// A note attached to a converted value; NoteType classifies it and Message holds the text.
    /// </summary>
    [DebuggerDisplay("Type = {NoteType}, Msg = {Message}")]
    public class MigrationNote
    {
        public enum Type
        {
            Obsolete,
            Useless,
            Failed,
            Info
        }
        public Type NoteType;
        public String Message;
    }

    public static class MigrationMappingEx
    {
        /// <summary>
        /// Picks a display name from a mapping. The candidates are keys that pass
        /// ICaseContains("name"), shortest first, after skipping the leading entries whose value is
        /// null. A candidate whose key contains "modulename" (case-sensitive) is preferred;
        /// otherwise the shortest candidate is used. Example: with keys "name" and "hostname" both
        /// passing, "name" comes first. A null mapping or no candidates gives "&lt;Unnamed&gt;".
        /// </summary>
        public static String GetIdentifierValue(this Dictionary<String, MigrationVariant> mapping)
        {
            if (mapping == null)
            {
                return "<Unnamed>";
            }
            var nameKeys = mapping.Where(x => x.Key.ICaseContains("name")).OrderBy(x => x.Key.Length).SkipWhile(x => x.Value == null).Select(x => x);
            if (nameKeys.Any(x => x.Key.Contains("modulename")))
            {
                return nameKeys.First(x => x.Key.Contains("modulename")).Value.AsString();
            }
            else
            {
                return nameKeys.Select(x => x.Value.AsString()).DefaultIfEmpty("<Unnamed>").First();
            }
        }
    }

    /// <summary>
    /// A dictionary from key to holder. The Add overloads wrap bare variants in holders. Because
    /// they all call Dictionary.Add, a duplicate key throws ArgumentException.
    /// </summary>
    public class MigrationMapping : Dictionary<String, MigrationVariantHolder>, ISerializable
    {
        public MigrationMapping(Dictionary<string, MigrationVariantHolder> dictionary) : base(dictionary)
        {
        }

        public MigrationMapping() : base() { }

        /// <summary>
        /// Throws if the dictionary is null; otherwise each pair is added as a holder without a
        /// note.
        /// </summary>
        public MigrationMapping(Dictionary<string, MigrationVariant> dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentException("Dictionary is null");
            }
            // The method group resolves to Add(KeyValuePair<String, MigrationVariant>), which
            // wraps each value in a holder.
            dictionary.ToList().ForEach(Add);
        }

        public void Add(String key, MigrationVariant variant)
        {
            base.Add(key, new MigrationVariantHolder(variant));
        }

        public void Add(String Key, MigrationVariant variant, MigrationNote note)
        {
            base.Add(Key, new MigrationVariantHolder(variant, note));
        }

        public void Add(KeyValuePair<String, MigrationVariant> pair)
        {
            this.Add(pair.Key, pair.Value);
        }
        public void Add(KeyValuePair<String, MigrationVariant> pair, MigrationNote note)
        {
            this.Add(pair.Key, pair.Value, note);
        }

        public void Add(KeyValuePair<string, MigrationVariantHolder> pair)
        {
            base.Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// Returns a new mapping whose entries are inserted in key order using the default string
        /// comparison. The holder objects are shared with this mapping, not copied.
        /// </summary>
        internal MigrationMapping Sort()
        {
            return new MigrationMapping(this.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value));
        }

        /// <summary>
        /// The explicit interface implementation forwards to Dictionary's own serialization, so
        /// entries are serialized as a plain dictionary.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// A typed value together with its node type. Both properties are set only through the Create
    /// factories.
    /// </summary>
    [Export(typeof(ElleviaNodeType))]
    public class MigrationVariant
    {
        public MigrationVariantValue Value
        {
            get;
            private set;
        }
        public ElleviaNodeType ValueType
        {
            get;
            private set;
        }
        /// <summary>
        /// Takes the node type and value from a registry variant and converts the raw value for
        /// that type.
        /// </summary>
        internal static MigrationVariant Create(ElleviaRegVariant elleviaRegVariant)
        {
            return new MigrationVariant() { ValueType = elleviaRegVariant.ValueType, Value = MigrationVariantValue.Create(elleviaRegVariant.Value, elleviaRegVariant.ValueType) };
        }
        public static MigrationVariant Create(object obj, ElleviaNodeType nodeType)
        {
            return new MigrationVariant() { ValueType = nodeType, Value = MigrationVariantValue.Create(obj, nodeType) };
        }

        public static MigrationVariant Create(MigrationVariantValue value, ElleviaNodeType type)
        {
            return new MigrationVariant() { ValueType = type, Value = value };
        }
        /// <summary>
        /// The named factories fix the node type; their arguments default to null or 0, which gives
        /// an empty value of that type.
        /// </summary>
        public static MigrationVariant String(string obj = null)
        {
            return Create(obj, ElleviaNodeType.ElleviaString);
        }

        public static MigrationVariant WideString(string obj = null)
        {
            return Create(obj, ElleviaNodeType.ElleviaWideString);
        }

        public static MigrationVariant Words(ushort[] obj = null)
        {
            return Create(obj, ElleviaNodeType.ElleviaWords);
        }

        public static MigrationVariant LinkGliStrictIntegrity(Object obj)
        {
            return Create(obj, ElleviaNodeType.ElleviaLinkGliStrictIntegrity);
        }

        public static MigrationVariant LinkGliSetLinkNull(Object obj)
        {
            return Create(obj, ElleviaNodeType.ElleviaLinkGliSetLinkNull);
        }

        public static MigrationVariant LinkGliDeleteNode(Object obj)
        {
            return Create(obj, ElleviaNodeType.ElleviaLinkGliDeleteNode);
        }

        public static MigrationVariant LinkGliDeleteLink(Object obj)
        {
            return Create(obj, ElleviaNodeType.ElleviaLinkGliDeleteLink);
        }

        /// <summary>
        /// ElleviaInt8 takes a short parameter, the same type as Int16.
        /// </summary>
        public static MigrationVariant Int8(short obj = 0)
        {
            return Create(obj, ElleviaNodeType.ElleviaInt8);
        }

        public static MigrationVariant Int16(short obj = 0)
        {
            return Create(obj, ElleviaNodeType.ElleviaInt16);
        }

        public static MigrationVariant Int32(int obj = 0)
        {
            return Create(obj, ElleviaNodeType.ElleviaInt32);
        }

        public static MigrationVariant Int64(long obj = 0)
        {
            return Create(obj, ElleviaNodeType.ElleviaInt64);
        }
        public static MigrationVariant Bytes(byte[] obj = null)
        {
            return Create(obj, ElleviaNodeType.ElleviaBytes);
        }

        /// <summary>
        /// Turns the value into text according to ValueType. Real and Double use the current
        /// culture, so 1.5 may come out as "1,5". Bytes become dashed hex pairs, for example {0x0A,
        /// 0xFF} gives "0A-FF". Words are joined with spaces, for example {1, 2} gives "1 2". A
        /// null string, byte array or word array gives "". The four link types return LinkValue as
        /// is, and any unlisted type gives an empty string.
        /// </summary>
        public String AsString()
        {
            switch (ValueType)
            {
                case ElleviaNodeType.ElleviaBool: { return Convert.ToString(Value.BoolValue); }
                case ElleviaNodeType.ElleviaInt8: { return Convert.ToString(Value.Int8Value); }
                case ElleviaNodeType.ElleviaInt16: { return Convert.ToString(Value.Int16Value); }
                case ElleviaNodeType.ElleviaInt32: { return Convert.ToString(Value.Int32Value); }
                case ElleviaNodeType.ElleviaInt64: { return Convert.ToString(Value.Int64Value); }
                case ElleviaNodeType.ElleviaReal: { return Convert.ToString(Value.FloatValue, CultureInfo.CurrentCulture); }
                case ElleviaNodeType.ElleviaDouble: { return Convert.ToString(Value.DoubleValue, CultureInfo.CurrentCulture); }
                case ElleviaNodeType.ElleviaWideString: { return this.Value.WideStringValue != null ? this.Value.WideStringValue : ""; }
                case ElleviaNodeType.ElleviaString: { return this.Value.StringValue != null ? this.Value.StringValue : ""; }
                case ElleviaNodeType.ElleviaFileTime: {
                        return Convert.ToString(Value.FileTimeValue, CultureInfo.CurrentCulture);
                    }
                case ElleviaNodeType.ElleviaDateTime: {
                        return Convert.ToString(Value.GLibDateTimeValue);
                    }
                case ElleviaNodeType.ElleviaBytes: { return Value.BytesValue != null ? BitConverter.ToString(Value.BytesValue) : ""; }
                case ElleviaNodeType.ElleviaGenerator: { return Convert.ToString(Value.GeneratorValue); }
                case ElleviaNodeType.ElleviaWords: { return Value.WordsValue != null ? string.Join(" ", Value.WordsValue) : ""; }
                case ElleviaNodeType.ElleviaLinkGliStrictIntegrity:
                case ElleviaNodeType.ElleviaLinkGliSetLinkNull:
                case ElleviaNodeType.ElleviaLinkGliDeleteLink:
                case ElleviaNodeType.ElleviaLinkGliDeleteNode:
                    { return this.Value.LinkValue; }
                default: { return string.Empty; }
            }
        }
    }
}
