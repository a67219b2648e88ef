/*
 * Gathers helpers used by the migration core: a result code for loading a setup file, a value
 * record with one field per registry node type, string matching extensions, and a zeroed native
 * buffer. MigrationVariantValue is filled in one of two ways. From a plain object, only the field
 * matching the node type is set, after an invariant-culture conversion. From a registry variant
 * value, all fields are copied and a link is turned into its target's path text.
 */
using System;
using System.Globalization;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration
{
    /// <summary>
    /// Program treats any result other than Complete as a failed load and stops before converting.
    /// </summary>
    public enum GscSetupImportResult
    {
        None,
        FileOpenFailed,
        FileNotFound,
        InvalidSetup,
        Complete
    }

    /// <summary>
    /// The value of a MigrationVariant; only the field of its node type is set. A link holds the
    /// path of its target.
    /// </summary>
    public class MigrationVariantValue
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
        public string LinkValue;

        /// <summary>
        /// All fields other than the one for nodeType keep their defaults, and any node type not
        /// listed below is stored as link text.
        /// </summary>
        public static MigrationVariantValue Create(object obj, ElleviaNodeType nodeType)
        {
            var inv = CultureInfo.InvariantCulture;
            var v = new MigrationVariantValue();
            switch (nodeType)
            {
                case ElleviaNodeType.ElleviaString: v.StringValue = obj == null ? null : Convert.ToString(obj, inv); break;
                case ElleviaNodeType.ElleviaWideString: v.WideStringValue = obj == null ? null : Convert.ToString(obj, inv); break;
                // For these value types, Convert turns a null obj into false, 0 or
                // DateTime.MinValue, and throws FormatException on text it can't parse, e.g. "4.2"
                // for an Int32.
                case ElleviaNodeType.ElleviaBool: v.BoolValue = Convert.ToBoolean(obj, inv); break;
                case ElleviaNodeType.ElleviaInt8: v.Int8Value = Convert.ToInt16(obj, inv); break;
                case ElleviaNodeType.ElleviaInt16: v.Int16Value = Convert.ToInt16(obj, inv); break;
                // A floating-point obj is rounded to even: 2.5 gives 2 and 3.5 gives 4.
                case ElleviaNodeType.ElleviaInt32: v.Int32Value = Convert.ToInt32(obj, inv); break;
                case ElleviaNodeType.ElleviaInt64: v.Int64Value = Convert.ToInt64(obj, inv); break;
                case ElleviaNodeType.ElleviaReal: v.FloatValue = Convert.ToSingle(obj, inv); break;
                case ElleviaNodeType.ElleviaDouble: v.DoubleValue = Convert.ToDouble(obj, inv); break;
                case ElleviaNodeType.ElleviaFileTime: v.FileTimeValue = Convert.ToDateTime(obj, inv); break;
                case ElleviaNodeType.ElleviaDateTime: v.GLibDateTimeValue = Convert.ToDateTime(obj, inv); break;
                // Arrays are cast, not converted, so the caller's array is kept by reference and
                // an object of any other type throws InvalidCastException.
                case ElleviaNodeType.ElleviaBytes: v.BytesValue = (byte[])obj; break;
                case ElleviaNodeType.ElleviaGenerator: v.GeneratorValue = Convert.ToInt64(obj, inv); break;
                case ElleviaNodeType.ElleviaWords: v.WordsValue = (ushort[])obj; break;
                default: v.LinkValue = obj == null ? null : Convert.ToString(obj, inv); break;
            }
            return v;
        }

        /// <summary>
        /// Arrays are shared with the source value, and a link keeps only its target's PathName, or
        /// null when there is no target.
        /// </summary>
        public static MigrationVariantValue Create(ElleviaRegVariantValue value, ElleviaNodeType nodeType)
        {
            return new MigrationVariantValue
            {
                StringValue = value.StringValue, WideStringValue = value.WideStringValue, BoolValue = value.BoolValue,
                Int8Value = value.Int8Value, Int16Value = value.Int16Value, Int32Value = value.Int32Value,
                Int64Value = value.Int64Value, FloatValue = value.FloatValue, DoubleValue = value.DoubleValue,
                FileTimeValue = value.FileTimeValue, GLibDateTimeValue = value.GLibDateTimeValue,
                BytesValue = value.BytesValue, GeneratorValue = value.GeneratorValue, WordsValue = value.WordsValue,
                LinkValue = value.LinkValue == null ? null : value.LinkValue.PathName
            };
        }
    }

    public static class StringEx
    {
        /// <summary>Matches the whole text against a pattern in which '*' stands for any run of characters.</summary>
        public static bool IsLike(this string text, string pattern, StringComparer comparer)
        {
            // The comparer only decides case: if it counts "A" and "a" as equal the match ignores
            // case, otherwise it is case-sensitive.
            return IsLike(text, pattern, comparer.Equals("A", "a"));
        }

        public static bool IsLike(this string text, string pattern, bool ignoreCase)
        {
            // Each piece between stars is regex-escaped, then the pieces are joined by ".*" and
            // anchored. So "IO*Input" becomes "^IO.*Input$", and "a.b" matches only a literal dot.
            // Singleline lets a star also cover line breaks.
            var regex = "^" + string.Join(".*", Array.ConvertAll(pattern.Split('*'), System.Text.RegularExpressions.Regex.Escape)) + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, regex,
                System.Text.RegularExpressions.RegexOptions.Singleline | (ignoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : 0));
        }

        public static bool IsInside(this string text, System.Collections.Generic.IEnumerable<string> list, StringComparison comparison)
        {
            // An empty list gives false, and a null text equals only a null item.
            foreach (var item in list)
                if (string.Equals(text, item, comparison)) return true;
            return false;
        }

        public static bool Contains(this string text, string value, StringComparison comparison)
        {
            // An empty value is found at index 0, so it counts as contained.
            return text.IndexOf(value, comparison) >= 0;
        }

        public static bool ICaseContains(this string text, string value)
        {
            return Contains(text, value, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public static unsafe class Unmanaged
    {
        /// <summary>A zeroed native buffer of count elements of T; give it back with Free.</summary>
        public static void* NewAndInit<T>(uint count) where T : unmanaged
        {
            // The byte size is count times the element size, e.g. 10 ints give 40 bytes.
            var size = (int)(count * (uint)sizeof(T));
            var buffer = (void*)System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            // AllocHGlobal does not clear memory, so the bytes are zeroed here.
            new Span<byte>(buffer, size).Clear();
            return buffer;
        }

        public static void Free(void* buffer)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)buffer);
        }
    }
}
