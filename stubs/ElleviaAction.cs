// Stand-in for the maker's action library (ALVEZO.Ellevia.Actions), which can't be had. It reads
// and writes a plain action text of its own design, Name(Param: 1, Text: "abc"), and keeps the
// parameters in order; it holds no catalogue of the real actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ALVEZO.Ellevia.Actions
{
    public class ElleviaAction
    {
        readonly string _Name;

        ElleviaAction(string name)
        {
            _Name = name;
            Parameters = new TParameters();
        }

        public TParameters Parameters { get; private set; }

        public string ActionText
        {
            get { return _Name + "(" + string.Join(", ", Parameters.Items.Select(x => x.Key + ": " + x.Value)) + ")"; }
        }

        /// <summary>Reads an action text; throws FormatException for text that is not one.</summary>
        public static ElleviaAction Create(string text)
        {
            text = text.Trim();
            var open = text.IndexOf('(');
            if (open <= 0 || !text.EndsWith(")")) throw new FormatException("Not an action: " + text);
            var action = new ElleviaAction(text.Substring(0, open).Trim());
            var body = text.Substring(open + 1, text.Length - open - 2);
            var part = new StringBuilder();
            var quoted = false;
            for (var i = 0; i <= body.Length; i++)
            {
                var c = i < body.Length ? body[i] : ',';
                if (c == ',' && !quoted)
                {
                    if (part.ToString().Trim().Length > 0) action.Parameters.Add(part.ToString());
                    part.Clear();
                    continue;
                }
                if (c == '"') quoted = !quoted;
                else if (c == '\\' && quoted && i + 1 < body.Length) { part.Append(c); c = body[++i]; }
                part.Append(c);
            }
            if (quoted) throw new FormatException("Unclosed text in action: " + text);
            return action;
        }

        public delegate void TEnumerateEvent(string name, string type, bool flag);

        /// <summary>Hands out each parameter's name, its type ("string" or "number") and whether it is set.</summary>
        public class TParameterEnumerator
        {
            public event TEnumerateEvent OnEnumerate;

            internal void Enumerate(string name, string value)
            {
                if (OnEnumerate != null) OnEnumerate(name, value.StartsWith("\"") ? "string" : "number", value.Length > 0);
            }
        }

        public class TParameters
        {
            internal readonly List<KeyValuePair<string, string>> Items = new List<KeyValuePair<string, string>>();

            internal void Add(string text)
            {
                var colon = text.IndexOf(':');
                if (colon <= 0) throw new FormatException("Parameter without a name: " + text);
                Items.Add(new KeyValuePair<string, string>(text.Substring(0, colon).Trim(), text.Substring(colon + 1).Trim()));
            }

            public TParameter this[string name]
            {
                get { return new TParameter(this, name); }
            }

            public void enumerate(TParameterEnumerator enumerator)
            {
                foreach (var item in Items.ToList()) enumerator.Enumerate(item.Key, item.Value);
            }
        }

        public class TParameter
        {
            readonly TParameters _Owner;
            readonly string _Name;

            internal TParameter(TParameters owner, string name)
            {
                _Owner = owner;
                _Name = name;
            }

            public bool Exists()
            {
                return _Owner.Items.Any(x => x.Key == _Name);
            }

            public void Erase()
            {
                _Owner.Items.RemoveAll(x => x.Key == _Name);
            }

            /// <summary>The value as text, a quoted text without its quotes and escapes.</summary>
            public string AsString()
            {
                var value = _Owner.Items.FirstOrDefault(x => x.Key == _Name).Value ?? "";
                if (!value.StartsWith("\"")) return value;
                return value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            }
        }
    }
}
