/*
 * Turns a list of intermediate setup components into a three-level tree of components, their parts
 * and the noted values of each part. A tree list control reads the tree through GetChildren and
 * HasChildren, and AsLogTxt renders it as a boxed plain-text log. Parse builds every node up
 * front: each part computes its conversion percentage from its input count and converted output
 * values, and each component then averages the percentages of its parts. All nodes share the Base
 * shape, so the control and the log can walk any level the same way. WrapText and BreakLine split
 * long text at word boundaries to fit the log's fixed columns.
 */
using SetupMigration.UI.Controls.TreeList;
using SetupMigration.UI.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SetupMigration.UI.Model {
    public class ResultTree : ITreeModel {
        /// <summary>
        /// Common node shape for every level. Each member returns null unless a subclass overrides
        /// it, so a value node has no Children and no Percent, and a component has no Description
        /// or Solution.
        /// </summary>
        public class Base {
            public virtual String Identifier {
                get {
                    return null;
                }
            }

            public virtual String Description {
                get {
                    return null;
                }
            }

            public virtual String Solution {
                get {
                    return null;
                }
            }

            public virtual String Percent {
                get {
                    return null;
                }
            }

            public virtual List<Base> Children {
                get {
                    return null;
                }
            }
        }

        public class Component : Base {
            private String _WorkingPath;
            private List<ComponentPart> _Parts;
            private String _Percent;

            public override String Identifier {
                get {
                    return this._WorkingPath;
                }
            }
            /// <summary>
            /// Builds a new list on every read. When _Parts is null the null-conditional chain
            /// falls through to an empty list, so callers never get null here.
            /// </summary>
            public override List<Base> Children {
                get {
                    return (this._Parts as IEnumerable)?.Cast<Base>()?.ToList() ?? new List<Base>();
                }
            }
            public override String Percent {
                get {
                    return this._Percent;
                }
            }
            /// <summary>
            /// Drops the last character, the percent sign of a p2-formatted string, and scales to a
            /// fraction, so "80.00 %" becomes 0.8. Parsing uses the current culture, as does the p2
            /// formatting that produced the text.
            /// </summary>
            private static Double FromPercentageString(String value) {
                return Double.Parse(value.Substring(0, value.Length - 1)) / 100;
            }
            internal static Component Parse(IntermediateSetupComponent iSComponent) {
                // Parts are parsed before the percentage because the lambda reads result._Parts.
                // The lambda is invoked at once, so _Percent is fixed at parse time.
                Component result = new Component() {
                    _WorkingPath = iSComponent.WorkingPath,
                    _Parts = iSComponent.Parts.Select(iSComponentPart => ComponentPart.Parse(iSComponentPart)).ToList(),
                }; result._Percent = new Func<String>(() => {
                    if(iSComponent.Parts == null && Debugger.IsAttached) {
                        Debugger.Break();
                    }
                    // Parts with an empty percentage, such as already converted modules, are left
                    // out of the average rather than counted as zero.
                    var percentages = result._Parts.Where(x => String.IsNullOrEmpty(x.Percent) == false).ToList();
                    // Like its parts, a component with no part to count shows no percentage.
                    if(percentages.Count == 0) {
                        return String.Empty;
                    }
                    // Plain mean of the parts' fractions: parts at 80% and 60% give (0.8 + 0.6) /
                    // 2 = 0.7, formatted back as 70%.
                    return (percentages.Sum(x => FromPercentageString(x.Percent)) / percentages.Count).ToString(@"p2");
                })();
                return result;
            }
        }

        public class ComponentPart : Base {
            private String _Name;
            private String _Description;
            private List<ComponentPartValue> _Values;
            private String _Percent;

            public override String Identifier {
                get {
                    return this._Name;
                }
            }

            public override String Description {
                get {
                    return this._Description;
                }
            }

            /// <summary>
            /// As with Component.Children, a null _Values yields an empty list. Parse sets _Values
            /// to null when there are no output mappings.
            /// </summary>
            public override List<Base> Children {
                get {
                    return (this._Values as IEnumerable)?.Cast<Base>()?.ToList() ?? new List<Base>();
                }
            }

            public override String Percent {
                get {
                    return this._Percent;
                }
            }

            /// <summary>
            /// Picks a display name from keys that contain "name" in any case, shortest key first.
            /// SkipWhile only drops null values at the front of that order, so a later null is
            /// still a candidate. A key containing the exact-case "modulename" wins over shorter
            /// keys. Otherwise the shortest surviving key is used, or "&lt;Unnamed&gt;" when none
            /// remain. For example, keys "Name" and "DisplayName" give the value of "Name", but
            /// adding "Source.modulename" makes that key win.
            /// </summary>
            private static String GetIdentifierValue(Dictionary<String, MigrationVariant> mapping) {
                if(mapping == null) {
                    return "<Unnamed>";
                }
                var candidates = mapping.Where(x => x.Key.Contains("name", StringComparison.CurrentCultureIgnoreCase)).OrderBy(x => x.Key.Length).SkipWhile(x => x.Value == null).ToList();
                if(candidates.Any(x => x.Key.Contains("modulename")) == false) {
                    return candidates.Select(x => x.Value.AsString()).DefaultIfEmpty("<Unnamed>").First();
                } else {
                    return candidates.First(x => x.Key.Contains("modulename")).Value.AsString();
                }
            }
            /// <summary>
            /// Same selection as the dictionary overload, for a mapping whose values are holders.
            /// The null check applies to the holder, and the name is read from its Variant.
            /// </summary>
            private static String GetIdentifierValue(MigrationMapping mapping) {
                if(mapping == null) {
                    return "<Unnamed>";
                }
                var candidates = mapping.Where(x => x.Key.Contains("name", StringComparison.CurrentCultureIgnoreCase)).OrderBy(x => x.Key.Length).SkipWhile(x => x.Value == null).ToList();
                if(candidates.Any(x => x.Key.Contains("modulename")) == false) {
                    return candidates.Select(x => x.Value.Variant.AsString()).DefaultIfEmpty("<Unnamed>").First();
                } else {
                    return candidates.First(x => x.Key.Contains("modulename")).Value.Variant.AsString();
                }
            }
            /// <summary>
            /// Counts entries that have a variant, leaving out keys containing the Temp.Assigned,
            /// Temp.ConstNodeID or Temp.ConstNodeName markers. This count is the numerator of a
            /// part's percentage, and a null mapping counts as zero.
            /// </summary>
            private static Int32 CountAllValues(MigrationMapping mapping) {
                if(mapping == null) {
                    return 0;
                }
                var result = 0; foreach(var value in mapping) {
                    if(value.Key.Contains("Temp.Assigned") == false && value.Key.Contains("Temp.ConstNodeID") == false && value.Key.Contains("Temp.ConstNodeName") == false && value.Value.Variant != null) {
                        result++;
                    }
                } return result;
            }
            /// <summary>
            /// Merges all output mappings into one. The first mapping that holds a key wins, so
            /// duplicates that come later are dropped. onlyNoteable keeps only values that carry a
            /// note, and ignoreUselessFailed drops values noted as Useless or Failed.
            /// </summary>
            private static MigrationMapping GetIsComponentPartValues(IntermediateSetupComponentPart iSComponentPart, Boolean onlyNoteable, Boolean ignoreUselessFailed) {
                var result = new MigrationMapping();
                if(iSComponentPart.OutputMappings == null || iSComponentPart.OutputMappings.Count == 0) {
                    return result;
                }
                // Mappings are scanned in list order, and entries without a variant are always
                // skipped, whatever the flags.
                iSComponentPart.OutputMappings.ForEach(outputMapping => {
                    foreach(var variant in outputMapping) {
                        if(variant.Value.Variant != null && (onlyNoteable == false || variant.Value.Note != null) && (ignoreUselessFailed == false || variant.Value.Note == null || variant.Value.Note.NoteType != MigrationNote.Type.Useless && variant.Value.Note.NoteType != MigrationNote.Type.Failed) && result.ContainsKey(variant.Key) == false) {
                            result.Add(variant);
                        }
                    }
                });
                return result;
            }
            internal static ComponentPart Parse(IntermediateSetupComponentPart iSComponentPart) {
                // Already converted modules are named from their first output mapping, all others
                // from their input mappings. The value list keeps only noted output entries,
                // including Useless and Failed ones, and stays null without output mappings.
                return new ComponentPart() {
                    _Name = iSComponentPart.ConversionSolution == Interfaces.ExtConversionWalkthrough.ModuleAlreadyConverted ? GetIdentifierValue(iSComponentPart.OutputMappings.First()) : GetIdentifierValue(iSComponentPart.InputMappings),
                    _Description = iSComponentPart.ConversionDescription,
                    _Values = iSComponentPart.OutputMappings == null ? null : GetIsComponentPartValues(iSComponentPart, true, false).Select(iSComponentPartValue => ComponentPartValue.Parse(iSComponentPartValue)).ToList(),
                    _Percent = new Func<String>(() => {
                        // A missing module counts as 0%, and an already converted one gets an
                        // empty percentage, which Component.Parse leaves out of its average.
                        // Otherwise the numerator is built without onlyNoteable but with
                        // ignoreUselessFailed. So unnoted converted values count toward the share,
                        // unlike the value list shown as children.
                        if(iSComponentPart.ConversionSolution == Interfaces.ExtConversionWalkthrough.ModuleDoesNotExist) {
                            return 0.ToString(@"p2");
                        } else if(iSComponentPart.ConversionSolution == Interfaces.ExtConversionWalkthrough.ModuleAlreadyConverted) {
                            return String.Empty;
                        } else {
                            // The percentage is the share of the input values that were converted
                            // without a Useless or Failed note, capped at 100%. For example, 8
                            // of 10 gives "80.00 %". Zero inputs produce NaN when nothing was
                            // converted, which shows as 0%, or infinity otherwise, which the cap
                            // turns into 100%.
                            var percentage = (Double)CountAllValues(GetIsComponentPartValues(iSComponentPart, false, true)) / iSComponentPart.InputCountOfAllValues;
                            return !Double.IsNaN(percentage) ? (percentage > 1 ? 1 : percentage).ToString(@"p2") : (0.0).ToString(@"p2");
                        }
                    })(),
                };
            }
        }

        /// <summary>
        /// Leaf node for one noted output value: the key is its identifier, the note message its
        /// description and the note type name its solution.
        /// </summary>
        public class ComponentPartValue : Base {
            private String _ValueName;
            private String _ConversionNote;
            private String _ConversionNoteType;

            public override String Identifier {
                get {
                    return this._ValueName;
                }
            }

            public override String Description {
                get {
                    return this._ConversionNote;
                }
            }

            public override String Solution {
                get {
                    return this._ConversionNoteType;
                }
            }
            /// <summary>
            /// A missing note leaves Description and Solution null. Values reaching here from
            /// ComponentPart.Parse have already been filtered to those with a note.
            /// </summary>
            internal static ComponentPartValue Parse(KeyValuePair<String, MigrationVariantHolder> iSComponentPartValue) {
                if(iSComponentPartValue.Value.Note == null && Debugger.IsAttached) {
                    Debugger.Break();
                }
                return new ComponentPartValue() {
                    _ValueName = iSComponentPartValue.Key,
                    _ConversionNote = iSComponentPartValue.Value.Note?.Message,
                    _ConversionNoteType = iSComponentPartValue.Value.Note?.NoteType.ToString(),
                };
            }
        }

        /// <summary>
        /// Root level of the tree; GetChildren returns it for a null parent. The public constructor
        /// leaves it null, while Empty and Parse always set it.
        /// </summary>
        public List<Component> Data { get; private set; }
        public ResultTree() {
        }
        internal static ResultTree Empty() {
            return new ResultTree {
                Data = new List<Component>()
            };
        }
        internal static ResultTree Parse(List<IntermediateSetupComponent> intermediateSetupComponentList) {
            return new ResultTree {
                Data = intermediateSetupComponentList.Select(iSComponent => Component.Parse(iSComponent)).ToList()
            };
        }
        internal String AsLogTxt() {
            // Only components with at least one part are logged. Tabs and line breaks are stripped
            // from descriptions so that only WrapText decides where they break.
            var dataList = this.Data.Where(c => c.Children.Any()).Select(c => new {
                Text = c.Identifier,
                Lines = c.Children.Select(cp => new {
                    Text1 = cp.Identifier,
                    Text2 = Regex.Replace((cp.Description ?? String.Empty), @"\t|\n|\r", String.Empty),
                    Lines = cp.Children.Select(cpv => new {
                        Text1 = cpv.Identifier,
                        Text2 = Regex.Replace((cpv.Description ?? String.Empty), @"\t|\n|\r", String.Empty),
                    }).ToList()
                }).ToList()
            }).ToList();
            var resultLines = "";
            foreach(var componentData in dataList) {
                // Every row is 131 characters wide to match the header: a left identifier area, a
                // dotted gap and a 62-column description area closed by " │". For a component row,
                // the 8-character prefix, two spaces, the name and the dots add up to 64 before
                // the gap.
                var resultFirstLinePrefix = String.Format(@"{0}  {1}──{2}─", '│', componentData == dataList.Last() ? '└' : '├', componentData.Lines.Count > 0 ? '┬' : '─');
                // Component names are not wrapped. Math.Max stops the dot run at zero, so a name
                // longer than 54 characters widens its row.
                resultLines += resultFirstLinePrefix + " " + componentData.Text + " " + new string('·', Math.Max(0, 62 - componentData.Text.Length - resultFirstLinePrefix.Length)) + new string('·', 2) + "·" + new string('·', 62) + " │";
                resultLines += Environment.NewLine;
                foreach(var data in componentData.Lines) {
                    // The └ or ├ glyph marks whether this part is the last of its component, and ┬
                    // marks whether it has values below it. The second column keeps the
                    // component's vertical bar unless the component is last. With the trailing
                    // space, the prefix is 12 characters.
                    var resultSecondLinePrefix = String.Format(@"{0}  {1}  {2}──{3}─", '│', componentData == dataList.Last() ? ' ' : '│', data == componentData.Lines.Last() ? '└' : '├', data.Lines.Count > 0 ? '┬' : '─');
                    resultSecondLinePrefix += " ";
                    // The identifier wraps to the width left after the prefix, the description to
                    // 62. Splitting on \r and \n separately and dropping empty pieces gives one
                    // entry per wrapped line, so blank lines vanish.
                    var text1Lines = WrapText(data.Text1, 62 - resultSecondLinePrefix.Length).Split(Environment.NewLine.ToCharArray()).Where(s => !String.IsNullOrEmpty(s)).ToList();
                    var text2Lines = WrapText(data.Text2, 62).Split(Environment.NewLine.ToCharArray()).Where(s => !String.IsNullOrEmpty(s)).ToList();
                    // Rows run until the longer of the two texts ends. When the identifier has no
                    // text on a row, the padding becomes a dot so the whole left cell is dotted.
                    for(int i = 0; i < Math.Max(text1Lines.Count, text2Lines.Count); i++) {
                        var tmpText1 = text1Lines.ElementAtOrDefault(i);
                        var tmpText2 = text2Lines.ElementAtOrDefault(i);
                        var padding = String.IsNullOrEmpty(tmpText1) ? '·' : ' ';
                        // From the second row on, branch glyphs are replaced by straight bars or
                        // spaces so the tree lines continue. The rebuilt prefix is again 12
                        // characters (6 + 1 + 2 + 1 + 2), which keeps the columns aligned.
                        if(i == 1) {
                            resultSecondLinePrefix = resultSecondLinePrefix.Substring(0, 6);
                            resultSecondLinePrefix += (data == componentData.Lines.Last() ? ' ' : '│').ToString();
                            resultSecondLinePrefix += new string(' ', 2);
                            resultSecondLinePrefix += (data.Lines.Count > 0 ? '│' : ' ').ToString();
                            resultSecondLinePrefix += new string(' ', 2);
                        }
                        // The left cell is prefix + text + padding + (62 − text − prefix) dots =
                        // 63 characters. The right cell is 63 too, so with the gap and the closing
                        // bar the row totals 131.
                        tmpText1 = resultSecondLinePrefix + tmpText1 + padding + String.Empty.PadRight(62 - (tmpText1?.Length ?? 0) - resultSecondLinePrefix.Length, '·');
                        tmpText2 = tmpText2 + " " + String.Empty.PadRight(62 - (tmpText2?.Length ?? 0), '·');
                        resultLines += tmpText1 + new string('·', 2) + " " + tmpText2 + " │";
                        resultLines += Environment.NewLine;
                    }
                    foreach(var line in data.Lines) {
                        // Value rows use a 14-character prefix. From their second row, it is cut
                        // to 9 characters and rebuilt to 14 with a bar or space plus four spaces.
                        var resultThirdLinePrefix = String.Format(@"{0}  {1}  {2}  {3}───", '│', componentData == dataList.Last() ? ' ' : '│', data == componentData.Lines.Last() ? ' ' : '│', line == data.Lines.Last() ? '└' : '├');
                        resultThirdLinePrefix += " ";
                        var lineText1Lines = WrapText(line.Text1, 62 - resultThirdLinePrefix.Length).Split(Environment.NewLine.ToCharArray()).Where(s => !String.IsNullOrEmpty(s)).ToList();
                        var lineText2Lines = WrapText(line.Text2, 62).Split(Environment.NewLine.ToCharArray()).Where(s => !String.IsNullOrEmpty(s)).ToList();
                        for(int i = 0; i < Math.Max(lineText1Lines.Count, lineText2Lines.Count); i++) {
                            var tmpText1 = lineText1Lines.ElementAtOrDefault(i);
                            var tmpText2 = lineText2Lines.ElementAtOrDefault(i);
                            // Here the padding follows the description: a row with no description
                            // text fills both its gap and its right cell with dots.
                            var padding = String.IsNullOrEmpty(tmpText2) ? '·' : ' ';
                            if(i == 1) {
                                resultThirdLinePrefix = resultThirdLinePrefix.Substring(0, 9);
                                resultThirdLinePrefix += (line == data.Lines.Last() ? ' ' : '│').ToString();
                                resultThirdLinePrefix += new string(' ', 4);
                            }
                            tmpText1 = resultThirdLinePrefix + tmpText1 + " " + String.Empty.PadRight(62 - (tmpText1?.Length ?? 0) - resultThirdLinePrefix.Length, '·');
                            tmpText2 = tmpText2 + padding + String.Empty.PadRight(62 - (tmpText2?.Length ?? 0), '·');
                            resultLines += tmpText1 + new string('·', 2) + padding + tmpText2 + " │";
                            resultLines += Environment.NewLine;
                        }
                    }
                }
            }
            // The header frames the title in a 131-character box: 5 leading characters, the title,
            // a space, 123 minus the title length in dots, a space and the closing bar. The
            // separator and footer rows match this width.
            var resultHeader = String.Format(@"{0}{1}{2}", '┌', new string('─', 129), '┐') + Environment.NewLine +
                String.Format(@"{0}  {1} {2} {3} {4}", '│', '┌', Resources.LogTitle, new string('·', 123 - Resources.LogTitle.Length), '│') + Environment.NewLine +
                String.Format(@"{0}  {1}{2}{3}", '│', '├', new string('─', 126), '┤') + Environment.NewLine;
            var resultFooter = String.Format(@"{0}{1}{2}", '└', new string('─', 129), '┘');
            resultLines = resultLines.Insert(0, resultHeader);
            resultLines += resultFooter;
            return resultLines;
        }
        /// <summary>
        /// Returns how many characters of text from pos fit in max columns without splitting a
        /// word. It scans back from pos + max − 1 to the last whitespace, then back over that
        /// whitespace run to the end of the previous word. For "hello world foo" at pos 0 and max
        /// 8, it finds the space at 5 and returns 5, giving "hello". With no whitespace in the
        /// window it returns max, cutting mid-word. The caller must keep pos + max within the text.
        /// </summary>
        public static int BreakLine(string text, int pos, int max) {
            var b = max - 1;
            while(b >= 0 && char.IsWhiteSpace(text[pos + b]) == false) {
                b--;
            }
            if(b < 0) {
                return max;
            }
            while(b >= 0 && char.IsWhiteSpace(text[pos + b])) {
                b--;
            }
            return b + 1;
        }
        /// <summary>
        /// Splits at each Environment.NewLine, then cuts every longer line with BreakLine and skips
        /// the whitespace that starts the next piece. Each piece and each empty line ends with a
        /// newline. "hello world foo" at width 8 gives "hello", "world" and "foo" on three lines. A
        /// width below 1 returns the text unchanged, and an empty string gives an empty result.
        /// </summary>
        private static String WrapText(String theString, Int32 width) {
            if(width < 1) {
                return theString;
            }
            var t = new StringBuilder();
            for(int i = 0, lineLength; i < theString.Length; i = lineLength) {
                var eolPos = theString.IndexOf(Environment.NewLine, i, StringComparison.Ordinal);
                if(eolPos == -1) {
                    eolPos = lineLength = theString.Length;
                } else {
                    lineLength = eolPos + Environment.NewLine.Length;
                }
                if(eolPos > i) {
                    do {
                        var l = eolPos - i;
                        if(l > width) {
                            // Only called when the rest of the line exceeds width, which keeps
                            // BreakLine's window inside the string.
                            l = BreakLine(theString, i, width);
                        }
                        t.Append(theString, i, l);
                        t.Append(Environment.NewLine);
                        i += l;
                        while(i < eolPos && char.IsWhiteSpace(theString[i])) {
                            i++;
                        }
                    } while(eolPos > i);
                } else {
                    t.Append(Environment.NewLine);
                }
            }
            return t.ToString();
        }
        /// <summary>
        /// A null parent asks for the root components. A Base node gives its children, which are
        /// null for value nodes and for any object that is not a Base.
        /// </summary>
        public System.Collections.IEnumerable GetChildren(object parent) {
            return parent == null ? this.Data : (parent as Base)?.Children;
        }
        public Boolean HasChildren(object parent) {
            // A null child list counts as no children, so value nodes report false.
            var result = GetChildren(parent); return result != null && result.Cast<object>().Any();
        }
    }
}
