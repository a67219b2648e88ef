/*
 * Describes one part of a setup component: its node, a content dictionary mapped from that node,
 * and a count of all values below it. Both are filled once in the constructor. With a null node
 * the content stays empty and the count stays zero.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;

namespace SetupMigration
{
    /// <summary>
    /// Encapsulates a set of setup information for a specified group node.
    /// </summary>
    [DebuggerDisplay("{Content.GetIdentifierValue()}")]
    public class GscSetupComponentPart : IConversionData
    {
        GscSetupComponent __Component;

        readonly ElleviaRegNode                  __Node;
        readonly Dictionary<string, MigrationVariant> __Content;
        readonly int                         __CountOfAllValues;

        public ElleviaRegNode Node
        {
            get { return __Node; }
        }

        public Dictionary<string, MigrationVariant> Content
        {
            get { return __Content; }
        }

        /// <summary>
        /// Counts all values included in this setup component.
        /// </summary>
        public int CountOfAllValues
        {
            get { return __CountOfAllValues; }
        }

        internal GscSetupComponentPart(
            GscSetupComponent       component,
            ElleviaRegNode node)
        {
            __Node    = node;
            __Content = new Dictionary<string, MigrationVariant>();

            __Component = component;

            if (node == null) return;

            // Both flags are false here, while GscSetupComponent passes true for both when it maps
            // its own node.
            node.GetRegistryMappingRecursive(ref __Content, false, false, "./");
            // The count is added into the field through ref, starting from its default of zero.
            node.CountAllValues(ref __CountOfAllValues);
        }
    }
}
