/*
 * Turns intermediate setup components into three XML documents: one for converted parts, one for
 * failed parts, and a log. The constructor first builds a tree of Node elements from every working
 * path under a root named after the setup type. It copies that tree into both result documents.
 * BuildXmlDocuments then writes each part's mappings under its component's path and adds a
 * LogEntry for each part. Last, serial numbers under Hardware/HardwareModules that contain
 * "{inc:n}" get a running number for each type and subtype pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SetupMigration
{
    public class GscSetupConversionResult
    {
        static readonly string _XmlNodeFormat;
        static readonly string _XmlValueFormat;

        readonly XDocument _SucceedXml;
        readonly XDocument _FailedXml;
        readonly XDocument _LogXml;

        static GscSetupConversionResult()
        {
            // Yields an empty Node element whose Name attribute holds the placeholder {0}. Callers
            // escape the name before formatting, so quotes and angle brackets in a segment stay
            // valid XML.
            _XmlNodeFormat = new XElement(
                                name: "Node",
                                content: new XAttribute(name: "Name", value: "{0}")).ToString();
            // Yields a Value element with a Type attribute, a Name child for {0}, and {2} as its
            // text. The value text is inserted unescaped, so markup in it can make parsing fail.
            _XmlValueFormat = new XElement(
                                name: "Value",
                                content: new object[]
                                {
                                    new XElement(name: "Name", content: "{0}"),
                                    new XAttribute(name: "Type", value: "{1}"),
                                    "{2}"
                                }).ToString();
        }

        internal GscSetupConversionResult(
            string setupTypeName,
            IEnumerable<string> workingPathList,
            List<IntermediateSetupComponent> iConvDataList)
        {
            // The type name becomes the raw element name, so it must be a valid XML name or Parse
            // throws.
            XDocument baseDocument = XDocument.Parse(string.Format("<{0}/>", setupTypeName));
            foreach (string workingPath in workingPathList)
            {
                // For example, "/Hardware/HardwareModules/" becomes the segments "Hardware" and
                // "HardwareModules". An empty path yields one segment with an empty name.
                string[] splitArrWp = workingPath.Trim('/').Split('/');
                XElement lastXmlElement = baseDocument.Element(setupTypeName);

                foreach (string pathElement in splitArrWp)
                {
                    // Segments are reused when they already exist, so shared prefixes form a
                    // single branch.
                    if (SubNode(lastXmlElement, pathElement) == null)
                        lastXmlElement.Add(XElement.Parse(string.Format(_XmlNodeFormat, SecurityElement.Escape(pathElement))));

                    lastXmlElement = SubNode(lastXmlElement, pathElement);
                }
            }

            // The copy constructor copies the tree deeply, so both documents start with the same
            // path skeleton and then grow independently.
            _SucceedXml = new XDocument(baseDocument);
            _FailedXml = new XDocument(baseDocument);
            _LogXml = XDocument.Parse(string.Format("<{0}/>", "Log"));

            BuildXmlDocuments(iConvDataList);

            // The leading * selects the root element, so only root/Hardware/HardwareModules in the
            // success document is numbered. A missing path gives null, which is ignored.
            IncHwSerialNumberValueNodes(
                element: _SucceedXml.XPathSelectElement("*/Node[@Name='Hardware']/Node[@Name='HardwareModules']"));
        }

        public XDocument SucceedXml
        {
            get { return _SucceedXml; }
        }

        public XDocument FailedXml
        {
            get { return _FailedXml; }
        }

        public XDocument LogXml
        {
            get { return _LogXml; }
        }

        /// <summary>
        /// The first Node child of element with this name, or null. The name is compared as text,
        /// so quotes and ampersands in it need no escaping.
        /// </summary>
        static XElement SubNode(XElement element, string name)
        {
            return element.Elements("Node").FirstOrDefault(x => (string)x.Attribute("Name") == name);
        }

        /// <summary>
        /// Writes each mapping's keys as nested Node elements ending in a Value leaf. With
        /// createNewNode, every mapping gets its own unnamed Node under wElement. Otherwise keys
        /// are merged straight into wElement. Node segments are looked up and reused, but Value
        /// leaves are always added. Returns false when any exception occurs, and elements added
        /// before the failure stay in the tree.
        /// </summary>
        private bool AppendXML(XElement wElement, IEnumerable<MigrationMapping> mappings, bool createNewNode = true)
        {
            // identifies if the name is a value name of a list element (0000 ... 9999)
            Func<string, bool> isListIndex = str => System.Text.RegularExpressions.Regex.IsMatch(str, "[0-9]{4}") && (str.Length == 4);

            try
            {
                // Collects the Name attributes of list-index segments so they can be stripped at
                // the end. Stripping them inside the loop would break the SubNode lookups that
                // later keys rely on, and a second Node would be created for the same index.
                List<XAttribute> danglingHeadAttributeCache = new List<XAttribute>();
                foreach(MigrationMapping mapping in mappings)
                {
                    XElement subElement = createNewNode ? new XElement(name: "Node") : wElement;
                    if (createNewNode) wElement.Add(content: subElement);
                    XElement subSubElement = subElement;

                    // cycle through mapping in order of inserting
                    for (int ci = 0; ci < mapping.Count; ++ci)
                    {
                        // Entries are taken by position, in the order the mapping enumerates them.
                        KeyValuePair<string, MigrationVariantHolder> element = mapping.ElementAt(index: ci);

                        // For example, "./Settings/Port" becomes the segments "Settings" and
                        // "Port".
                        List<string> pathElements = new List<string>(
                            element.Key.Trim('.', '/').Split('/'));

                        // Each key starts again from the mapping's own node.
                        subSubElement = subElement;
                        int depth = 0;
                        foreach (string pe in pathElements)
                        {
                            XElement subPathElement;
                            // Only the last segment is the leaf, so in "a/x/a" the first "a" is
                            // a Node and the last one the Value.
                            if (++depth == pathElements.Count && element.Value.Variant != null)
                            {
                                // First tries the value as plain text. A value such as "a<b" fails
                                // to parse and falls through to the CDATA form.
                                try { subPathElement = XElement.Parse(
                                    string.Format(_XmlValueFormat, SecurityElement.Escape(pe), element.Value.Variant.ValueType, element.Value.Variant.AsString())); }
                                catch (Exception)
                                {
                                    // If the value itself contains "]]>", this parse throws too,
                                    // and the outer catch makes the whole call return false.
                                    subPathElement = XElement.Parse(
                                        string.Format(_XmlValueFormat, SecurityElement.Escape(pe), element.Value.Variant.ValueType,
                                                      string.Format("<![CDATA[{0}]]>",
                                                                    element.Value.Variant.AsString()))); // insert as cdata node
                                }
                                subSubElement.Add(subPathElement);
                            }
                            else
                            {
                                subPathElement = SubNode(subSubElement, pe);
                                if (subPathElement == null)
                                {
                                    subPathElement = XElement.Parse(string.Format(_XmlNodeFormat, SecurityElement.Escape(pe)));
                                    subSubElement.Add(subPathElement);
                                }
                            }

                            // check if the current name is a value name of a list element (0000 ... 9999)
                            if (isListIndex(pe))
                            {
                                // A Value leaf keeps its name in a child element, so this can be
                                // null. Remove then throws on it, and the empty catch below
                                // absorbs that.
                                XAttribute nameAttribute = subPathElement.Attribute("Name");
                                if (!danglingHeadAttributeCache.Contains(nameAttribute))
                                    danglingHeadAttributeCache.Add(nameAttribute);
                            }

                            subSubElement = subPathElement;
                        }
                    }
                }

                // empty name attributes, because the attributes are no longer needed and overspec the xml structure
                danglingHeadAttributeCache.ForEach(x =>
                {
                    try { x.Remove(); }
                    catch (Exception)
                    {
                    }
                });

                return true;
            }
            catch (Exception ex)
            {
                // The exception is traced and swallowed, so the caller only sees the false result.
                System.Diagnostics.Trace.Write(ex.Message);
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
            }

            return false;
        }

        private void BuildXmlDocuments(List<IntermediateSetupComponent> iSetupComponentList)
        {
            // Declared first as null so that the lambda can call itself. It walks one segment per
            // call and throws if an intermediate segment is missing.
            Func<XElement, Queue<string>, XElement> findSingleSubNode = null;
            findSingleSubNode = (xmlElement, xmlNodePath) =>
            {
                XElement xpathResult = SubNode(xmlElement, xmlNodePath.Dequeue());
                return (xmlNodePath.Count > 0) ? findSingleSubNode(xpathResult, xmlNodePath) : xpathResult;
            };

            // iterate trough all setup components
            foreach (IntermediateSetupComponent component in iSetupComponentList)
            {
                // iterate trough all component parts
                foreach (IntermediateSetupComponentPart part in component.Parts)
                {
                    try
                    {
                        // indicates if the current component part was converted successfully
                        bool conversionSucceeded = (part.OutputMappings != null);

                        List<MigrationMapping> mappings = 
                            conversionSucceeded ? part.OutputMappings : new List<MigrationMapping>() { new MigrationMapping(part.InputMappings) };
                        // The target is found by the component's working path, which exists in
                        // both documents because the constructor built every path first. A part
                        // whose values could not all be written is logged as failed.
                        if (!AppendXML(findSingleSubNode(conversionSucceeded ? SucceedXml.Root : FailedXml.Root, new Queue<string>(component.WorkingPath.Trim('/').Split('/'))), mappings, createNewNode: true))
                        {
                            // Only the log text changes here. Whatever AppendXML wrote before it
                            // failed stays in the document it chose.
                            conversionSucceeded = false;
                            if (System.Diagnostics.Debugger.IsAttached)
                                System.Diagnostics.Debugger.Break();
                        }

                        // Used only to break into an attached debugger when a successful part has
                        // several output mappings and at least one note.
                        bool noteAvailable = conversionSucceeded &&
                                             part.OutputMappings.Any(
                                                 m =>
                                                 m.Any(x => x.Value.Note != null));
                        if (part.OutputMappings != null && part.OutputMappings.Count > 1 &&
                            noteAvailable &&
                            System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();

                        string conversionDescription = part.ConversionDescription ?? string.Empty;
                        conversionDescription =
                            conversionDescription.Insert(
                                0,
                                conversionSucceeded
                                    ? "Conversion succeeded."
                                    : ("Conversion failed!" + System.Environment.NewLine));

                        // create a log entry
                        XElement logEntry =
                            new XElement("LogEntry",
                                             // add child node 'Identifier'
                                             new XElement(name: "Identifier", content: part.InputMappings.GetIdentifierValue()),
                                         // add child node 'Description'
                                         new XElement(name: "Description", content: conversionDescription),
                                         // add child node 'Path'
                                         new XElement(name: "Path", content: component.WorkingPath));

                        // but before check if notes are available
                        if (conversionSucceeded)
                        {
                            // notes available (critical situation): add the notes to the log
                            part.OutputMappings.ForEach(
                                tempMapping => tempMapping.ToList()
                                                          .ForEach(
                                                              x =>
                                                              {
                                                                  // Entries without a note add nothing, and neither do
                                                                  // entries that have a note but no variant.
                                                                  if (x.Value.Note == null) return;

                                                                  // variant not null (critical situation)
                                                                  if (x.Value.Variant != null)
                                                                      logEntry.Add(
                                                                          new XElement("Note",
                                                                                           new XElement(name: "What",
                                                                                                        content:
                                                                                                            string.Format("Value {0} with {1}",
                                                                                                                          x.Key, x.Value.Variant.AsString())),
                                                                                           new XElement(name: "Why",
                                                                                                        content:
                                                                                                            x.Value.Note
                                                                                                             .NoteType),
                                                                                           new XElement(name: "Message",
                                                                                                        content:
                                                                                                            x.Value.Note
                                                                                                             .Message)));
                                                              }));
                        }

                        // Added after the notes, so each log entry is complete when it reaches the
                        // log.
                        LogXml.Root.Add(logEntry);
                    }
                    catch (Exception ex)
                    {
                        // A failure in a part is logged with its message, and the remaining parts
                        // and components are still processed.
                        LogXml.Root.Add(new XElement("LogEntry",
                                            new XElement(name: "Description", content: "Conversion failed!" + System.Environment.NewLine + ex.Message),
                                            new XElement(name: "Path", content: component.WorkingPath)));
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }

                }

                // converted successfully if there is information left to be stored
                if (component.ComponentContent.Count > 0)
                {
                    // Leftover component content is merged directly into the component's node in
                    // the success document, after all parts (createNewNode false), so its keys
                    // share that node's existing branches.
                    Queue<string> queue = new Queue<string>(
                                                            component.WorkingPath.Trim('/').Split('/'));
                    if (!AppendXML(findSingleSubNode(SucceedXml.Root, queue), new List<MigrationMapping>() { component.ComponentContent }, createNewNode: false) &&
                             System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Within one container, a type value is inserted before the ':' and a subtype value after
        /// it. For example, "CPU" and "X1" give "CPU:X1". Child elements that are not Value
        /// elements are searched recursively first, in document order. The counter is shared across
        /// the whole subtree, so modules with the same identifier are numbered 1, 2, 3 and so on.
        /// </summary>
        private static void IncHwSerialNumberValueNodesRecursive(XContainer element, ref Dictionary<string, int> counter)
        {
            string identifier = ":";
            XText serialNumberNode = null;

            // recursive check all value nodes if type|subtype|serialnumber and replace '{inc:n}' with index n in serialnumber nodes
            foreach (XElement node in element.Nodes())
            {
                if ("Value".Equals(node.Name.ToString(), System.StringComparison.CurrentCultureIgnoreCase))
                {
                    XElement nameNode = node.Element(name: "Name");
                    if (nameNode != null)
                    {
                        // The first text node is the value content. A CDATA value also counts,
                        // because it is a text node.
                        XText value = node.Nodes().OfType<XText>().FirstOrDefault();
                        if (value != null)
                        {
                            if (nameNode.Value.Equals("type", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                identifier = identifier.Insert(startIndex: 0, value: value.Value);
                            }
                            else if (nameNode.Value.Equals("subtype", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                identifier =
                                    identifier.Insert(startIndex: identifier.Count(), value: value.Value);
                            }
                            else if (nameNode.Value.Equals("serialnumber", System.StringComparison.CurrentCultureIgnoreCase) &&
                                     value.Value.Contains("{inc:n}", System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                serialNumberNode = value;
                            }
                        }
                    }
                }
                else
                    IncHwSerialNumberValueNodesRecursive(element: node, counter: ref counter);
            }

            // check if all values available
            if (identifier.IndexOf(':') == identifier.Count() - 1 || identifier.IndexOf(':') == 0 ||
                serialNumberNode == null) return;

            // The first container for an identifier gets 1, and each later one gets one more.
            if (!counter.ContainsKey(key: identifier))
                counter.Add(key: identifier, value: 1);
            else counter[identifier] += 1;

            // replace the value if needed
            serialNumberNode.Value = serialNumberNode.Value.Replace("{inc:n}",
                                                                    counter[key: identifier].ToString());
        }

        private static void IncHwSerialNumberValueNodes(XContainer element)
        {
            if (element == null) return;

            // One counter for the whole HardwareModules subtree, so numbering runs across all
            // modules below it.
            Dictionary<string, int> counter = new Dictionary<string, int>();
            IncHwSerialNumberValueNodesRecursive(element: element, counter: ref counter);
        }
    }
}
