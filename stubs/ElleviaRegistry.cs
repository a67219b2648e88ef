// Stand-in for the maker's setup registry library (ALVEZO.Ellevia.Wrapper.DBI), which can't be had.
// It keeps a real tree of nodes with typed values in memory, and LoadCustomFile/SaveFile read and
// write a plain XML file of this stand-in's own design (see README), not the maker's file format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ALVEZO.Ellevia.Wrapper.DBI
{
    public enum ElleviaNodeType
    {
        ElleviaString, ElleviaWideString, ElleviaBool, ElleviaInt8, ElleviaInt16, ElleviaInt32, ElleviaInt64,
        ElleviaReal, ElleviaDouble, ElleviaFileTime, ElleviaDateTime, ElleviaBytes, ElleviaGenerator, ElleviaWords,
        ElleviaLinkGliStrictIntegrity, ElleviaLinkGliSetLinkNull, ElleviaLinkGliDeleteNode, ElleviaLinkGliDeleteLink,
        SoftLinkVt, HardLinkVt, GroupLinkVt, DynLinkVt,
        StringVt = ElleviaString, WideStringVt = ElleviaWideString, BoolVt = ElleviaBool, Int8Vt = ElleviaInt8,
        Int16Vt = ElleviaInt16, Int32Vt = ElleviaInt32, Int64Vt = ElleviaInt64, FloatVt = ElleviaReal,
        DoubleVt = ElleviaDouble, FileTimeVt = ElleviaFileTime, DateTimeVt = ElleviaDateTime, RawBytesVt = ElleviaBytes,
        GeneratorVt = ElleviaGenerator, WordsVt = ElleviaWords
    }

    // Same order as the link kinds of ElleviaNodeType: SoftLinkVt.. then ElleviaLinkGli...
    public enum ElleviaLinkIntegrity
    {
        SoftIntegrity, HardIntegrity, GroupIntegrity, DynamIntegrity,
        GliStrictIntegrity, GliSetLinkNull, GliDeleteNode, GliDeleteLink
    }

    public static class ElleviaRegistrySetupType
    {
        public const long GscRegistryMagicNo = 0x47534352;
        public const long ElleviaRegistryMagicNo = 0x454C5652;
        public const long GscRegistrySetup = 1;
        public const long GscRegistryXSetup = 2;
    }

    public class ElleviaRegVariantValue
    {
        public string StringValue;
        public string WideStringValue;
        public bool BoolValue;
        public short Int8Value;
        public short Int16Value;
        public int Int32Value;
        public long Int64Value;
        public float FloatValue;
        public double DoubleValue;
        public DateTime FileTimeValue;
        public DateTime GLibDateTimeValue;
        public byte[] BytesValue;
        public long GeneratorValue;
        public ushort[] WordsValue;
        public ElleviaRegNode LinkValue;
    }

    public class ElleviaRegVariant
    {
        public ElleviaNodeType ValueType;
        public ElleviaRegVariantValue Value = new ElleviaRegVariantValue();
    }

    public class ElleviaRegNode
    {
        readonly List<ElleviaRegNode> _SubNodes = new List<ElleviaRegNode>();
        readonly List<KeyValuePair<string, ElleviaRegVariant>> _Values = new List<KeyValuePair<string, ElleviaRegVariant>>();
        readonly ElleviaRegNode _Parent;

        internal ElleviaRegNode(ElleviaRegNode parent, string name, Guid id)
        {
            _Parent = parent;
            Name = name;
            NodeID = id;
        }

        public string Name { get; private set; }
        public Guid NodeID { get; private set; }
        public string PathName
        {
            get { return _Parent == null ? "/" : (_Parent._Parent == null ? "" : _Parent.PathName) + "/" + Name; }
        }
        public int SubNodeCount { get { return _SubNodes.Count; } }
        public int ValueCount { get { return _Values.Count; } }

        public ElleviaRegNode SubNodeByIndex(int index) { return _SubNodes[index]; }

        public string GetValueInfoByIndex(int index, ref ElleviaRegVariant variant)
        {
            variant = _Values[index].Value;
            return _Values[index].Key;
        }

        /// <summary>Finds a node below this one by a relative path such as "IO/Inputs"; null if there is none.</summary>
        public ElleviaRegNode FindSubNode(string path)
        {
            ElleviaRegNode node = this;
            foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                node = node._SubNodes.FirstOrDefault(x => x.Name == name);
                if (node == null) return null;
            }
            return node;
        }

        internal IEnumerable<ElleviaRegNode> SelfAndDescendants()
        {
            return new[] { this }.Concat(_SubNodes.SelectMany(x => x.SelfAndDescendants()));
        }

        public ElleviaRegNode CreateSubNode(string name, Guid id)
        {
            var node = _SubNodes.FirstOrDefault(x => x.Name == name);
            if (node == null)
            {
                node = new ElleviaRegNode(this, name, id);
                _SubNodes.Add(node);
            }
            return node;
        }

        /// <summary>Takes the given name while it is free, else the lowest free four-digit name.</summary>
        public ElleviaRegNode CreateSubNodeAutoName(string name)
        {
            return _SubNodes.Any(x => x.Name == name) ? CreateSubNodeAutoName(Guid.NewGuid()) : CreateSubNode(name, Guid.NewGuid());
        }

        public ElleviaRegNode CreateSubNodeAutoName(Guid id)
        {
            var number = 0;
            while (_SubNodes.Any(x => x.Name == number.ToString("D4"))) number++;
            return CreateSubNode(number.ToString("D4"), id);
        }

        public bool ValueExists(string name) { return _Values.Any(x => x.Key == name); }

        public void DeleteValue(string name) { _Values.RemoveAll(x => x.Key == name); }

        public string ReadString(string name)
        {
            if (!ValueExists(name)) throw new KeyNotFoundException("No value " + name + " at " + PathName);
            var value = _Values.First(x => x.Key == name).Value.Value;
            return value.StringValue ?? value.WideStringValue;
        }

        void Write(string name, ElleviaNodeType type, Action<ElleviaRegVariantValue> set)
        {
            var variant = new ElleviaRegVariant { ValueType = type };
            set(variant.Value);
            var index = _Values.FindIndex(x => x.Key == name);
            if (index < 0) _Values.Add(new KeyValuePair<string, ElleviaRegVariant>(name, variant));
            else _Values[index] = new KeyValuePair<string, ElleviaRegVariant>(name, variant);
        }

        public void WriteString(string name, string value) { Write(name, ElleviaNodeType.ElleviaString, v => v.StringValue = value); }
        public void WriteWideString(string name, string value) { Write(name, ElleviaNodeType.ElleviaWideString, v => v.WideStringValue = value); }
        public void WriteBool(string name, bool value) { Write(name, ElleviaNodeType.ElleviaBool, v => v.BoolValue = value); }
        public void WriteInt8(string name, short value) { Write(name, ElleviaNodeType.ElleviaInt8, v => v.Int8Value = value); }
        public void WriteInt16(string name, short value) { Write(name, ElleviaNodeType.ElleviaInt16, v => v.Int16Value = value); }
        public void WriteInt32(string name, int value) { Write(name, ElleviaNodeType.ElleviaInt32, v => v.Int32Value = value); }
        public void WriteInt64(string name, long value) { Write(name, ElleviaNodeType.ElleviaInt64, v => v.Int64Value = value); }
        public void WriteFloat(string name, float value) { Write(name, ElleviaNodeType.ElleviaReal, v => v.FloatValue = value); }
        public void WriteDouble(string name, double value) { Write(name, ElleviaNodeType.ElleviaDouble, v => v.DoubleValue = value); }
        public void WriteFileTime(string name, DateTime value) { Write(name, ElleviaNodeType.ElleviaFileTime, v => v.FileTimeValue = value); }
        public void WriteDateTime(string name, DateTime value) { Write(name, ElleviaNodeType.ElleviaDateTime, v => v.GLibDateTimeValue = value); }
        public void WriteBytes(string name, byte[] value, ElleviaNodeType type) { Write(name, type, v => v.BytesValue = value); }
        public void CreateGenerator(string name, long value) { Write(name, ElleviaNodeType.ElleviaGenerator, v => v.GeneratorValue = value); }

        public void CreateLink(string name, ElleviaRegNode target, ElleviaLinkIntegrity integrity)
        {
            if (!Enum.IsDefined(typeof(ElleviaLinkIntegrity), integrity)) throw new ArgumentOutOfRangeException("integrity");
            var type = integrity < ElleviaLinkIntegrity.GliStrictIntegrity
                ? ElleviaNodeType.SoftLinkVt + (int)integrity
                : ElleviaNodeType.ElleviaLinkGliStrictIntegrity + (integrity - ElleviaLinkIntegrity.GliStrictIntegrity);
            Write(name, type, v => v.LinkValue = target);
        }

        internal XElement ToXml(string elementName)
        {
            var element = new XElement(elementName, new XAttribute("Id", NodeID));
            if (_Parent != null) element.Add(new XAttribute("Name", Name));
            foreach (var value in _Values)
                element.Add(new XElement("Value", new XAttribute("Name", value.Key), new XAttribute("Type", value.Value.ValueType), ValueText(value.Value)));
            foreach (var node in _SubNodes)
                element.Add(node.ToXml("Node"));
            return element;
        }

        internal void ReadXml(XElement element, List<Action> resolveLinks, ElleviaRegNode root)
        {
            foreach (var child in element.Elements())
            {
                var name = (string)child.Attribute("Name");
                if (child.Name == "Node")
                {
                    var id = child.Attribute("Id") == null ? Guid.NewGuid() : Guid.Parse(child.Attribute("Id").Value);
                    CreateSubNode(name, id).ReadXml(child, resolveLinks, root);
                }
                else if (child.Name == "Value")
                {
                    var type = (ElleviaNodeType)Enum.Parse(typeof(ElleviaNodeType), child.Attribute("Type").Value);
                    var text = child.Value;
                    if (type >= ElleviaNodeType.ElleviaLinkGliStrictIntegrity)
                    {
                        Write(name, type, v => { });
                        resolveLinks.Add(() => Write(name, type, v => v.LinkValue = text.Length == 0 ? null : root.FindSubNode(text)));
                    }
                    else Write(name, type, v => SetValue(v, type, text));
                }
                else throw new FormatException("Unknown element " + child.Name);
            }
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static void SetValue(ElleviaRegVariantValue v, ElleviaNodeType type, string text)
        {
            switch (type)
            {
                case ElleviaNodeType.ElleviaString: v.StringValue = text; break;
                case ElleviaNodeType.ElleviaWideString: v.WideStringValue = text; break;
                case ElleviaNodeType.ElleviaBool: v.BoolValue = bool.Parse(text); break;
                case ElleviaNodeType.ElleviaInt8: v.Int8Value = short.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaInt16: v.Int16Value = short.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaInt32: v.Int32Value = int.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaInt64: v.Int64Value = long.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaReal: v.FloatValue = float.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaDouble: v.DoubleValue = double.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaFileTime: v.FileTimeValue = DateTime.Parse(text, Inv, DateTimeStyles.RoundtripKind); break;
                case ElleviaNodeType.ElleviaDateTime: v.GLibDateTimeValue = DateTime.Parse(text, Inv, DateTimeStyles.RoundtripKind); break;
                case ElleviaNodeType.ElleviaBytes: v.BytesValue = text.Length == 0 ? new byte[0] : text.Split('-').Select(x => Convert.ToByte(x, 16)).ToArray(); break;
                case ElleviaNodeType.ElleviaGenerator: v.GeneratorValue = long.Parse(text, Inv); break;
                case ElleviaNodeType.ElleviaWords: v.WordsValue = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => ushort.Parse(x, Inv)).ToArray(); break;
            }
        }

        static string ValueText(ElleviaRegVariant variant)
        {
            var v = variant.Value;
            switch (variant.ValueType)
            {
                case ElleviaNodeType.ElleviaString: return v.StringValue;
                case ElleviaNodeType.ElleviaWideString: return v.WideStringValue;
                case ElleviaNodeType.ElleviaBool: return v.BoolValue ? "true" : "false";
                case ElleviaNodeType.ElleviaInt8: return v.Int8Value.ToString(Inv);
                case ElleviaNodeType.ElleviaInt16: return v.Int16Value.ToString(Inv);
                case ElleviaNodeType.ElleviaInt32: return v.Int32Value.ToString(Inv);
                case ElleviaNodeType.ElleviaInt64: return v.Int64Value.ToString(Inv);
                case ElleviaNodeType.ElleviaReal: return v.FloatValue.ToString("R", Inv);
                case ElleviaNodeType.ElleviaDouble: return v.DoubleValue.ToString("R", Inv);
                case ElleviaNodeType.ElleviaFileTime: return v.FileTimeValue.ToString("o", Inv);
                case ElleviaNodeType.ElleviaDateTime: return v.GLibDateTimeValue.ToString("o", Inv);
                case ElleviaNodeType.ElleviaBytes: return v.BytesValue == null ? "" : BitConverter.ToString(v.BytesValue);
                case ElleviaNodeType.ElleviaGenerator: return v.GeneratorValue.ToString(Inv);
                case ElleviaNodeType.ElleviaWords: return v.WordsValue == null ? "" : string.Join(" ", v.WordsValue);
                default: return v.LinkValue == null ? "" : v.LinkValue.PathName;
            }
        }
    }

    public class ElleviaRegistry
    {
        /// <summary>The fixed id of the system administrator's node.</summary>
        public static readonly Guid SysadminGUID = new Guid("5ad31a00-0000-4000-8000-000000000001");

        ElleviaRegNode _Root = new ElleviaRegNode(null, "", Guid.NewGuid());
        long _Kind = ElleviaRegistrySetupType.ElleviaRegistryMagicNo;

        internal ElleviaRegistry() { }

        public ElleviaRegNode FindNode(string path)
        {
            return _Root.FindSubNode(path);
        }

        public ElleviaRegNode FindNode(Guid id)
        {
            return _Root.SelfAndDescendants().FirstOrDefault(x => x.NodeID == id);
        }

        /// <summary>Reads a registry file of this stand-in (see README); throws on a file it can't read.</summary>
        public void LoadCustomFile(string path, out long kind, out long type, bool readOnly)
        {
            var root = XDocument.Load(path).Root;
            if (root.Name != "Registry") throw new FormatException("Not a registry file: " + path);
            kind = long.Parse(root.Attribute("Kind").Value, CultureInfo.InvariantCulture);
            type = long.Parse(root.Attribute("Type").Value, CultureInfo.InvariantCulture);
            var newRoot = new ElleviaRegNode(null, "", Guid.NewGuid());
            var resolveLinks = new List<Action>();
            newRoot.ReadXml(root, resolveLinks, newRoot);
            resolveLinks.ForEach(x => x());
            _Root = newRoot;
            _Kind = kind;
        }

        public void SaveFile(string path, long type)
        {
            var root = _Root.ToXml("Registry");
            root.Add(new XAttribute("Kind", _Kind), new XAttribute("Type", type));
            new XDocument(root).Save(path);
        }
    }

    public static class DBIHelperFunctions
    {
        public static ElleviaRegistry CreateRegistry()
        {
            return new ElleviaRegistry();
        }

        // The maker's password encodings can't be had: these are plain reversible stand-ins
        // (UTF-8 bytes, each XORed with 0x5A; Base64 of the UTF-8 bytes), not the real ones.
        public static byte[] EncodePluginPassword(string password)
        {
            return System.Text.Encoding.UTF8.GetBytes(password ?? "").Select(b => (byte)(b ^ 0x5A)).ToArray();
        }

        public static string InternalEncodeString(string text, string key)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text ?? ""));
        }
    }
}
