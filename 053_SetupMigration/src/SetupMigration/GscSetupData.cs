/*
 * Prepares an Ellevia registry for migration during construction, in four ordered steps. Link
 * values are replaced by temporary string markers, constant nodes get marker values, the known
 * root subtrees are scanned for component paths with their value counts, and each path becomes a
 * GscSetupComponent whose parts are its numerically named subnodes. Each step's exception is
 * rethrown with a message naming the step. The registry is changed in place, because values are
 * written and deleted. The (kind, type) pair picks the root names from the static table. A static
 * helper also reads type and subtype strings from a value map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ALVEZO.Ellevia.Wrapper.DBI;

using SetupMigration.Interfaces;

namespace SetupMigration {
    public class GscSetupData {
        private readonly ElleviaRegistry _GscRegistry;

        /// <summary>
        /// Together with _GscRegistryType this forms the key into _KnownRoots; a pair not listed
        /// there makes AnalyzeRegistryStructure throw KeyNotFoundException.
        /// </summary>
        private readonly Int64 _GscRegistryKind;
        private readonly Int64 _GscRegistryType;

        private ElleviaRegNode _GscRegistryRoot;

        // Kind, Type, Name, Type
        private static readonly Dictionary<Tuple<Int64, Int64>, Dictionary<String, Type>> _KnownRoots
            = new Dictionary<Tuple<Int64, Int64>, Dictionary<String, Type>>{
                { 
                    Tuple.Create(ElleviaRegistrySetupType.GscRegistryMagicNo, ElleviaRegistrySetupType.GscRegistrySetup), 
                    new Dictionary<String, Type> {
                        { "Hardware", typeof(ISetupMigrationHardwareConverter) },
                        { "Software", typeof(ISetupMigrationSoftwareConverter) },
                        { "System", typeof(ISetupMigrationSystemConverter) },
                    }
                },
                { 
                    Tuple.Create(ElleviaRegistrySetupType.GscRegistryMagicNo, ElleviaRegistrySetupType.GscRegistryXSetup), 
                    new Dictionary<String, Type> {
                        { "Hardware", typeof(ISetupMigrationHardwareConverter) },
                        { "Software", typeof(ISetupMigrationSoftwareConverter) },
                        { "System", typeof(ISetupMigrationSystemConverter) },
                    }
                }
            };

        // Path, Count
        private readonly Dictionary<String, Int32> _WorkingPathList;

        /// <summary>
        /// Stays null until PrepareConversionData runs as the last step of Init.
        /// </summary>
        private List<GscSetupComponent> _Components;

        public GscSetupData(ElleviaRegistry gscRegistry, Int64 gscRegistryKind, Int64 gscRegistryType) {
            _GscRegistry = gscRegistry;
            _GscRegistryKind = gscRegistryKind;
            _GscRegistryType = gscRegistryType;

            _WorkingPathList = new Dictionary<string, Int32>();

            Init();
        }

        internal Int64 GscRegistryKind { get { return _GscRegistryKind; } }
        internal Int64 GscRegistryType { get { return _GscRegistryType; } }
        internal static Dictionary<Tuple<Int64, Int64>, Dictionary<String, Type>> KnownRoots { get { return _KnownRoots; } }
        /// <summary>
        /// Throws KeyNotFoundException when the instance's kind and type pair is not one of the two
        /// entries in _KnownRoots.
        /// </summary>
        internal Dictionary<String, Type> CurrentKnownRoots { get { return KnownRoots[Tuple.Create(GscRegistryKind, GscRegistryType)]; } }
        internal Dictionary<String, Int32> WorkingPathList { get { return _WorkingPathList; } }
        internal IEnumerable<GscSetupComponent> Components { get { return _Components; } }

        private void Init() {
            _GscRegistryRoot = _GscRegistry.FindNode("/");
            if (_GscRegistryRoot == null) {
                throw new Exception("Gsc registry file has no root.");
            }

            // Runs one step and replaces any exception with a new one whose text is the step
            // description followed by the original message in parentheses. Only the original
            // message is carried over.
            var runStep = new Action<Action, String>((act, str) => {
                try { act(); } catch (Exception ex) { throw new Exception(str + Environment.NewLine + "(" + ex.Message + ")"); }
            });

            // The link and const markers are written before the analysis and conversion steps read
            // the nodes, and components can only be built from paths the analysis has collected.
            runStep(() => { PrepareRegistryLinkNodes(_GscRegistry, _GscRegistryRoot); }, "Failed while preparing registry link nodes.");
            runStep(() => { PrepareRegistryConstNodes(_GscRegistry, _GscRegistryRoot); }, "Failed while preparing registry const nodes.");
            runStep(AnalyzeRegistryStructure, "Failed while analysing registry structure.");
            runStep(PrepareConversionData, "Failed while preparing conversion data.");
        }

        /// <summary>
        /// Depth-first: all child subtrees are converted before this node's own values.
        /// </summary>
        private static void PrepareRegistryLinkNodes(ElleviaRegistry reg, ElleviaRegNode node) {
            for (var i = 0; i < node.SubNodeCount; ++i) {
                var cur_node = node.SubNodeByIndex(i);
                PrepareRegistryLinkNodes(reg, cur_node);
            }

            // ValueCount is read on every pass; a deleted value lets the next one move into index i,
            // so i steps back to visit it.
            for (var i = 0; i < node.ValueCount; ++i) {
                var value = new ElleviaRegVariant();
                var valueName = node.GetValueInfoByIndex(i, ref value);

                // Only the four link kinds are converted; every other value type is skipped
                // unchanged.
                switch (value.ValueType) {
                    case ElleviaNodeType.ElleviaLinkGliStrictIntegrity:
                    case ElleviaNodeType.ElleviaLinkGliSetLinkNull:
                    case ElleviaNodeType.ElleviaLinkGliDeleteNode:
                    case ElleviaNodeType.ElleviaLinkGliDeleteLink:
                        break;

                    default:
                        continue;
                }

                // The link is replaced by a fresh GUID string written on this node under
                // "Temp.Assigned.<valueName>.<valueType>", and the same GUID is added to the
                // target node's "Temp.Assigned.LinkTarget". The two nodes can then be matched by
                // that shared GUID once the link value is deleted.
                if (value.Value.LinkValue != null) {
                    var destNode = reg.FindNode(value.Value.LinkValue.NodeID);

                    var assignedId = Guid.NewGuid().ToString();
                    var assignedName = String.Format("Temp.Assigned.{0}.{1}", valueName, value.ValueType);

                    node.WriteString(assignedName, assignedId);

                    if (destNode.ValueExists("Temp.Assigned.LinkTarget")) {
                        var currentAssignment = destNode.ReadString("Temp.Assigned.LinkTarget");
                        // Prepends the existing list, so a target already holding "a" that gets
                        // new id "b" ends with "a;b"; one entry is added per incoming link.
                        assignedId = assignedId.Insert(0, currentAssignment + ";");
                    }

                    destNode.WriteString("Temp.Assigned.LinkTarget", assignedId);

                    node.DeleteValue(valueName);
                    --i;
                }
            }
        }

        /// <summary>
        /// Marks constant nodes in every subtree below the given node, but not the given node
        /// itself. The sysadmin node gets its GUID string as a value. Any node whose name has at
        /// most three characters and parses as an integer, such as "7", "042" or "-5", gets its own
        /// name stored; "1000" is too long to be marked.
        /// </summary>
        private static void PrepareRegistryConstNodes(ElleviaRegistry reg, ElleviaRegNode node) {
            for (var i = 0; i < node.SubNodeCount; ++i) {
                var cur_node = node.SubNodeByIndex(i);

                if (cur_node.NodeID == ElleviaRegistry.SysadminGUID) {
                    cur_node.WriteString("Temp.ConstNodeID", ElleviaRegistry.SysadminGUID.ToString());
                }

                Int32 num;
                if (cur_node.Name.Length < 4 && int.TryParse(cur_node.Name, out num)) {
                    cur_node.WriteString("Temp.ConstNodeName", cur_node.Name);
                }

                PrepareRegistryConstNodes(reg, cur_node);
            }
        }

        /// <summary>
        /// Collects component paths under each known root that exists in the registry, together
        /// with a value count for each path.
        /// </summary>
        private void AnalyzeRegistryStructure() {
            Action<ElleviaRegNode, Action<String>> getUnknownRootNodePathList = null;
            getUnknownRootNodePathList = (node, reportUnknownRootNodePath) => {
                for (var i = 0; i < node.SubNodeCount; ++i) {
                    var subNode = node.SubNodeByIndex(i);

                    // A four-character numeric child such as "0001" marks its parent as a
                    // component path, for example "/Hardware/Cameras", and that child is not
                    // descended into. The loop continues, so the parent is reported once for each
                    // such child.
                    if (subNode.Name.Length == 4) {
                        Int32 num;
                        if (int.TryParse(subNode.Name, out num)) {
                            reportUnknownRootNodePath(node.PathName);
                            continue;
                        }
                    }
                    else if (subNode.PathName.Equals("/System/RingBuffers")) {
                        // These two fixed paths are reported as components themselves, and their
                        // subtrees are not searched.
                        reportUnknownRootNodePath(subNode.PathName);
                        continue;
                    }
                    else if (subNode.PathName.Equals("/System/TimeRanges/Location")) {
                        reportUnknownRootNodePath(subNode.PathName);
                        continue;
                    }

                    getUnknownRootNodePathList(subNode, reportUnknownRootNodePath);
                }
            };

            // Roots absent from this registry are skipped.
            foreach (var path_name in _KnownRoots[Tuple.Create(_GscRegistryKind, _GscRegistryType)]) {
                var node = _GscRegistryRoot.FindSubNode(path_name.Key);
                if (node != null) {
                    getUnknownRootNodePathList(node, (path) => {
                        // Repeated reports of the same parent stop here, so each path is counted
                        // once.
                        if (_WorkingPathList.ContainsKey(path)) {
                            return;
                        }

                        Int32 count = 0;
                        // The count starts at zero and is filled by CountAllValues over the node
                        // at that path.
                        ElleviaRegNodeEx.CountAllValues(_GscRegistry.FindNode(path), ref count);

                        _WorkingPathList.Add(path, count);
                    });
                }
            }
        }

        /// <summary>
        /// Builds one component per collected path, in the order the dictionary enumerates its
        /// keys.
        /// </summary>
        private void PrepareConversionData() {
            _Components = new List<GscSetupComponent>();

            foreach (var component in _WorkingPathList.Keys) {
                var component_parts = new List<GscSetupComponentPart>();

                var node = _GscRegistry.FindNode(component);
                for (var i = 0; i < node.SubNodeCount; ++i) {
                    var subNode = node.SubNodeByIndex(i);

                    Int32 num;
                    // Any subnode name that parses as an integer becomes a part here, whatever its
                    // length, unlike the four-character rule used during analysis.
                    if (int.TryParse(subNode.Name, out num)) {
                        component_parts.Add(new GscSetupComponentPart(null, subNode));
                    }
                }

                // Single finds the one entry for this key, since dictionary keys are unique, and
                // passes the path together with its value count.
                _Components.Add(new GscSetupComponent(
                    _WorkingPathList.Single(x => x.Key == component),
                    node,
                    component_parts
                ));
            }
        }

        /// <summary>
        /// Takes the value of the first key containing "./type" and the first containing
        /// "./subtype", both compared case-insensitively in the current culture. A key such as
        /// "x./SubType" does not match "./type", because "sub" stands between the slash and "type".
        /// When no key matches, FirstOrDefault yields a pair with a null Key and the result is
        /// null. The method returns true only when both strings were found.
        /// </summary>
        internal static Boolean GetHardwareConverterKeys(
            Dictionary<String, MigrationVariant> regMap, out String typeKey, out String subTypeKey
        ) {
            typeKey = regMap.FirstOrDefault(x => x.Key.Contains("./type", StringComparison.CurrentCultureIgnoreCase)).Key != null
                ? // yes
                regMap.FirstOrDefault(x => x.Key.Contains("./type", StringComparison.CurrentCultureIgnoreCase)).Value.AsString()
                : // no
                null;

            subTypeKey = regMap.FirstOrDefault(x => x.Key.Contains("./subtype", StringComparison.CurrentCultureIgnoreCase)).Key != null
                ? // yes
                regMap.FirstOrDefault(x => x.Key.Contains("./subtype", StringComparison.CurrentCultureIgnoreCase)).Value.AsString()
                : // no
                null;

            return typeKey != null && subTypeKey != null;
        }
    }
}
