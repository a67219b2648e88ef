/*
 * Holds one setup component: a working path and a value count taken from one key/value pair, an
 * optional node, the list of its parts, and a content dictionary. The content is filled once in
 * the constructor by mapping the node recursively with the path prefix "./". When the node is null
 * the content stays empty. Nothing here changes after construction.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;

namespace SetupMigration
{
    /// <summary>
    /// A described component of a setup node.
    /// </summary>
    [DebuggerDisplay("{WorkingPath} with {Parts.Count} parts.")]
    public class GscSetupComponent
    {
        readonly string                  __WorkingPath;
        readonly int                     __ValueCount;
        readonly ElleviaRegNode              __Node;
        readonly Dictionary<string, MigrationVariant> __Content;
        readonly List<GscSetupComponentPart> __Parts;

        public string WorkingPath
        {
            get { return __WorkingPath; }
        }

        public int ValueCount
        {
            get { return __ValueCount; }
        }

        public ElleviaRegNode Node
        {
            get { return __Node; }
        }

        public Dictionary<string, MigrationVariant> Content
        {
            get { return __Content; }
        }

        public List<GscSetupComponentPart> Parts
        {
            get
            {
                return (__Parts);
            }
        }

        internal GscSetupComponent(
            KeyValuePair<string, int> pathToValueCount,
            ElleviaRegNode  node,
            List<GscSetupComponentPart> parts)
        {
            __WorkingPath = pathToValueCount.Key;
            __ValueCount  = pathToValueCount.Value;
            __Node    = node;
            // Always created, so Content is an empty dictionary rather than null when no node is
            // given.
            __Content = new Dictionary<string, MigrationVariant>();
            // Kept by reference, so Parts and the caller's list are the same object and later
            // changes to either show in both.
            __Parts   = parts;

            if (node != null)
                node.GetRegistryMappingRecursive(
                    ref __Content,
                    true,
                    true,
                    "./");
        }
    }
}
