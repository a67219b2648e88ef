/*
 * Rebuilds an Ellevia registry from the successful XML of a setup conversion and saves it to a
 * file. The constructor creates an empty registry and fills it at once. WriteToElleviaRegistry
 * mirrors Node and Value elements as subnodes and typed values. BuildElleviaRegistry then pairs
 * the temporary Temp.Assigned.* marker values that share a GUID, turns each pair into a real link,
 * and deletes every marker value. Because all building happens during construction, Save only
 * writes the finished registry, creating the target folder first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration
{
    public class ElleviaSetupData
    {
        /// <summary>
        /// Created in the constructor and filled before the constructor returns; Save writes this
        /// instance.
        /// </summary>
        readonly ElleviaRegistry _ElleviaRegistry;
        long _ElleviaRegistryKind;
        long _ElleviaRegistryType;
         
        /// <summary>
        /// Only convResult.SucceedXml is read; the failed part of the conversion is not written.
        /// </summary>
        internal ElleviaSetupData(long registryKind, long registryType, GscSetupConversionResult convResult)
        {
            _ElleviaRegistryKind = registryKind;
            _ElleviaRegistryType = registryType;
            _ElleviaRegistry = DBIHelperFunctions.CreateRegistry();
            BuildElleviaRegistry(convResult);
        }
        /// <summary>
        /// Walks the XML depth first and mirrors each child element into regNode, the registry node
        /// that matches element; regNode is null while the walk is inside a Value element.
        /// </summary>
        void WriteToElleviaRegistry(XNode element, ElleviaRegNode regNode)
        {
            foreach (var childElement in element.XPathSelectElements("*"))
            {
                ElleviaRegNode subNode = null;
                if (childElement.Name.ToString().Equals("Node", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The node keeps the GUID stored in its Temp.ConstNodeID value when that text
                    // parses. When the value is missing, empty or malformed, the node gets a fresh
                    // GUID, so IDs stay stable only for nodes that carried one.
                    var nodeId = Guid.Empty;
                    var tempConstNodeID = childElement.XPathSelectElement("Value[Name='Temp.ConstNodeID']");
                    if (tempConstNodeID != null)
                    {
                        var constNodeTxt = tempConstNodeID.Nodes().OfType<XText>().FirstOrDefault();
                        if (constNodeTxt != null)
                        {
                            Guid.TryParse(constNodeTxt
                                .Value, out nodeId);
                        }
                    }
                    if (nodeId == Guid.Empty)
                        nodeId = Guid.NewGuid();
                    var tempConstNodeName = childElement.XPathSelectElement("Value[Name='Temp.ConstNodeName']");
                    // An explicit Name attribute wins. Next comes the Temp.ConstNodeName text as
                    // the base of an automatic name, and last an automatic name built from the
                    // GUID. The Temp.ConstNodeName path does not pass nodeId on.
                    if (childElement.Attribute("Name") != null)
                        subNode = regNode.CreateSubNode(childElement.Attribute("Name").Value, nodeId);
                    else if (tempConstNodeName != null && tempConstNodeName.Nodes().OfType<XText>().Any())
                        subNode = regNode.CreateSubNodeAutoName(tempConstNodeName.Nodes().OfType<XText>().First().Value);
                    else
                        subNode = regNode.CreateSubNodeAutoName(nodeId);

                }
                else if (childElement.Name.ToString().Equals("Value", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The value name comes from a child Name element, not from an attribute;
                    // without one, valName is null.
                    var valName = childElement.Element("Name") != null ? childElement.Element("Name").Value : null;

                    // These two values were already used above when the parent node was created;
                    // continue also skips recursing into them.
                    if (valName == "Temp.ConstNodeID" || valName == "Temp.ConstNodeName")
                        continue;//special node do not write

                    ElleviaNodeType eType;
                    // Enum.TryParse is case-sensitive here, so the Type attribute must spell a
                    // member exactly; a missing or unknown type writes nothing.
                    if (Enum.TryParse(childElement.Attribute("Type") != null ? childElement.Attribute("Type").Value : null, out eType))
                    {
                        var txt = childElement.Nodes().OfType<XText>().FirstOrDefault();
                        // An element without text yields "", which the string and raw-byte cases
                        // accept and the numeric, bool and date cases reject.
                        var valContent = txt == null ? "" : txt.Value;

                        // Each parse-and-write is wrapped so that one malformed value is skipped
                        // without stopping the walk; the exception is dropped after an optional
                        // debugger break.
                        Action<Action> execSave = exec =>
                        {
                            try
                            {
                                exec();
                            }
                            catch (Exception)
                            {
                                if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                            }
                        };

                        // Numbers and dates are parsed with the current culture.
                        switch (eType)
                        {
                            case ElleviaNodeType.BoolVt:
                                execSave(() => regNode.WriteBool(valName, bool.Parse(valContent)));
                                break;
                            case ElleviaNodeType.DateTimeVt:
                                execSave(() => regNode.WriteDateTime(valName, DateTime.Parse(valContent)));
                                break;
                            case ElleviaNodeType.DoubleVt:
                                execSave(() => regNode.WriteDouble(valName, double.Parse(valContent)));
                                break;
                            case ElleviaNodeType.FileTimeVt:
                                execSave(() => regNode.WriteFileTime(valName, DateTime.Parse(valContent)));
                                break;
                            case ElleviaNodeType.FloatVt:
                                execSave(() => regNode.WriteFloat(valName, float.Parse(valContent)));
                                break;
                            case ElleviaNodeType.Int16Vt:
                                execSave(() => regNode.WriteInt16(valName, short.Parse(valContent)));
                                break;
                            case ElleviaNodeType.Int32Vt:
                                execSave(() => regNode.WriteInt32(valName, int.Parse(valContent)));
                                break;
                            case ElleviaNodeType.Int64Vt:
                                execSave(() => regNode.WriteInt64(valName, long.Parse(valContent)));
                                break;
                            case ElleviaNodeType.Int8Vt:
                                execSave(() => regNode.WriteInt8(valName, short.Parse(valContent)));
                                break;
                            case ElleviaNodeType.StringVt:
                                execSave(() => regNode.WriteString(valName, valContent));
                                break;
                            case ElleviaNodeType.WideStringVt:
                                execSave(() => regNode.WriteWideString(valName, valContent));
                                break;
                            case ElleviaNodeType.RawBytesVt:
                                execSave(() =>
                                {
                                    //use split and Convert since there is currently no raw bytes support...
                                    var strings = (string.IsNullOrEmpty(valContent) ? new string[0] : valContent.Split('-'));
                                    var bytes = new byte[strings.Length];
                                    for (var i = 0; i < strings.Length; i++)
                                        bytes[i] = Convert.ToByte(strings[i], 16);
                                    regNode.WriteBytes(valName, bytes, ElleviaNodeType.RawBytesVt);
                                });
                                break;
                            case ElleviaNodeType.GeneratorVt:
                                execSave(() => regNode.CreateGenerator(valName, long.Parse(valContent)));
                                break;
                            // Link values are created with no target node and outside execSave, so
                            // an exception from these calls leaves this method.
                            case ElleviaNodeType.SoftLinkVt:
                                regNode.CreateLink(valName, null, ElleviaLinkIntegrity.SoftIntegrity);
                                break;
                            case ElleviaNodeType.HardLinkVt:
                                regNode.CreateLink(valName, null, ElleviaLinkIntegrity.HardIntegrity);
                                break;
                            case ElleviaNodeType.GroupLinkVt:
                                regNode.CreateLink(valName, null, ElleviaLinkIntegrity.GroupIntegrity);
                                break;
                            case ElleviaNodeType.DynLinkVt:
                                regNode.CreateLink(valName, null, ElleviaLinkIntegrity.DynamIntegrity);
                                break;
                        }
                    }
                }
                else if (!(childElement.Name.ToString().Equals("Name", StringComparison.CurrentCultureIgnoreCase)
                    && childElement.Parent.Name.ToString().Equals("Value", StringComparison.CurrentCultureIgnoreCase)))
                {
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }

                // For Value elements subNode is null, so a Value may contain only its Name
                // element: this call then visits just that Name, which writes nothing.
                WriteToElleviaRegistry(childElement, subNode);
            }
        }
        /// <summary>
        /// Pairs one Temp.Assigned.* value with a single GUID from its text; a value holding
        /// several GUIDs yields one marker per GUID, all sharing Node and ValueName.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("Node = {Node.PathName} - MarkerValue = {ValueGuid.ToString()}")]
        class RegLinkMarker
        {
            public RegLinkMarker(ElleviaRegNode node, string valueName, string valueGuid)
            {
                Node = node; ValueName = valueName; ValueGuid = valueGuid;
            }
            internal readonly ElleviaRegNode Node;
            internal readonly string ValueName;
            internal readonly string ValueGuid;
        }
        /// <summary>
        /// Collects markers depth first, subnodes before the node's own values; the list is only
        /// appended to, never reset.
        /// </summary>
        static void FindLinkMarkersRecursive(ElleviaRegNode curNode, ref List<RegLinkMarker> foundNodes)
        {
            for (var i = 0; i < curNode.SubNodeCount; i++)
            {
                FindLinkMarkersRecursive(curNode.SubNodeByIndex(i), ref foundNodes);
            }
            for (var i = 0; i < curNode.ValueCount; i++)
            {
                var type = new ElleviaRegVariant();
                var name = curNode.GetValueInfoByIndex(i, ref type);
                if (name.StartsWith("Temp.Assigned."))
                {
                    // Text "g1;g2" gives two markers with the same name; text without ';' gives
                    // one.
                    if (!ElleviaRegVariantEx.AsString(type).Contains(';'))
                        foundNodes.Add(new RegLinkMarker(curNode, name, ElleviaRegVariantEx.AsString(type)));
                    else
                    {
                        var guids = ElleviaRegVariantEx.AsString(type).Split(';');
                        for (int z = 0; z < guids.Count(); z++)
                        {
                            foundNodes.Add(new RegLinkMarker(curNode, name, guids[z]));
                        }
                    }
                }
            }
        }
        void BuildElleviaRegistry(GscSetupConversionResult convResult)
        {
            // The registry is filled first, because markers exist only as values written from the
            // XML.
            WriteToElleviaRegistry(convResult.SucceedXml.Root, _ElleviaRegistry.FindNode(@"/"));
            List<RegLinkMarker> linkMarkers = new List<RegLinkMarker>();
            FindLinkMarkersRecursive(_ElleviaRegistry.FindNode("/"), ref linkMarkers);

            // A GUID seen on two or more markers ties a group-link marker to its target. A GUID
            // seen only once has no partner and is handled alone below.
            var validLinkMarkers = linkMarkers
                .GroupBy(x => x.ValueGuid)
                .Where(g => g.Count() > 1)
                .ToList();
            var unhandledMarkers = linkMarkers
                .Where(x => validLinkMarkers.Count(a => a.Key == x.ValueGuid) == 0)
                .ToList();

            //build valid links
            foreach (var g in validLinkMarkers)
            {
                try
                {
                    // Within a group, the first marker whose name matches the ElleviaLinkGli
                    // pattern owns the link, and the first other marker is its target. A group
                    // with no marker of one of these kinds ends in the catch.
                    var groupLink = g.FirstOrDefault(x => x.ValueName.IsLike("Temp.Assigned.*.ElleviaLinkGli*", false));
                    var targetMarker = g.FirstOrDefault(x => !x.ValueName.IsLike("Temp.Assigned.*.ElleviaLinkGli*", false));
                    //link must contian the destination node!
                    if (targetMarker == null || groupLink == null)
                        throw new Exception("Invalid link markers!");

                    var linkPathName = groupLink.ValueName.Replace("Temp.Assigned.", string.Empty);
                    // Trace for "Temp.Assigned.A.B.ElleviaLinkGliX": the path becomes
                    // "A.B.ElleviaLinkGliX", the type text becomes "GliX" once the dot and
                    // "ElleviaLink" are dropped, and the link name is "A.B". The type text must
                    // name an ElleviaLinkIntegrity member, case ignored.
                    var linkTypeStr = linkPathName.Remove(0, linkPathName.LastIndexOf(".ElleviaLinkGli")).Remove(0, 1).Replace("ElleviaLink", string.Empty);
                    ElleviaLinkIntegrity linkType = (ElleviaLinkIntegrity)Enum.Parse(typeof(ElleviaLinkIntegrity), linkTypeStr, true);
                    linkPathName = linkPathName.Remove(linkPathName.LastIndexOf(".ElleviaLinkGli"));

                    //create ellevia link with correct type
                    groupLink.Node.CreateLink(linkPathName, targetMarker.Node, linkType);

                    //delete old markers values
                    groupLink.Node.DeleteValue(groupLink.ValueName);
                    // The target value may already be gone when one value carried several GUIDs,
                    // since every marker from that value shares this name.
                    if (targetMarker.Node.ValueExists(targetMarker.ValueName))
                        targetMarker.Node.DeleteValue(targetMarker.ValueName);
                }
                catch (Exception)
                {
                    // On any failure the first two markers of the group fall back to the
                    // single-marker handling below.
                    unhandledMarkers.Add(g.ElementAt(0));
                    unhandledMarkers.Add(g.ElementAt(1));
                }
            }
            foreach (var m in unhandledMarkers)
            {
                // Only link-style markers get a link, but every unhandled marker value is deleted
                // either way.
                if (m.ValueName.IsLike("Temp.Assigned.*.ElleviaLink*", false))
                {
                    string linkPathName = string.Empty;
                    // These defaults remain when parsing fails; any exception the CreateLink call
                    // below then raises is ignored.
                    ElleviaLinkIntegrity linkType = (ElleviaLinkIntegrity)Int32.MaxValue;
                    try
                    {
                        linkPathName = m.ValueName.Replace("Temp.Assigned.", string.Empty);
                        // Skipping past ".ElleviaLink" leaves the same "Gli…" type text as in the
                        // group case.
                        var linkTypeStr = linkPathName.Remove(0, linkPathName.LastIndexOf(".ElleviaLinkGli") + ".ElleviaLink".Length);
                        linkType = (ElleviaLinkIntegrity)Enum.Parse(typeof(ElleviaLinkIntegrity), linkTypeStr, true);
                        linkPathName = linkPathName.Remove(linkPathName.LastIndexOf(".ElleviaLinkGli"));
                    }
                    catch (Exception)
                    {
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    }

                    try
                    {
                        // The marker had no partner, so the link is created without a target node.
                        m.Node.CreateLink(linkPathName, null, linkType);
                    }
                    catch (Exception) { }
                }
                m.Node.DeleteValue(m.ValueName);
            }
        }

        /// <summary>
        /// Returns true whenever SaveFile returns, and exceptions from SaveFile propagate. A bare
        /// file name has no directory part, so no folder is created for it.
        /// </summary>
        internal bool Save(string filePath, bool asXSet = false)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            _ElleviaRegistry.SaveFile(filePath, asXSet ? ElleviaRegistrySetupType.GscRegistryXSetup : ElleviaRegistrySetupType.GscRegistrySetup);
            return true;
        }
    }
}
