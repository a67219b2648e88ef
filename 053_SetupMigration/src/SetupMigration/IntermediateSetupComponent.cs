/*
 * Pairs an input setup component with its converted parts and the mapping left over at component
 * level. Working path and value count are read through from the input component on every access.
 * When XML is built, any non-empty ComponentContent is merged into the component's node in the
 * success document.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace SetupMigration
{
    [DebuggerDisplay("{WorkingPath} with {Parts.Count} parts.")]
    public class IntermediateSetupComponent
    {
        readonly GscSetupComponent __InputComponent;
        readonly List<IntermediateSetupComponentPart> __Parts;

        internal IntermediateSetupComponent( 
            GscSetupComponent component,
            List<IntermediateSetupComponentPart> parts,
            MigrationMapping componentContent)
        {
            __InputComponent = component;
            __Parts = parts;
            // Must not be null, because its Count is read for every component when the XML
            // documents are built.
            ComponentContent = componentContent;
        }

        public string WorkingPath
        {
            get { return __InputComponent.WorkingPath; }
        }

        public int ValueCount
        {
            get { return __InputComponent.ValueCount; }
        }

        public MigrationMapping ComponentContent { get; private set; }

        public List<IntermediateSetupComponentPart> Parts
        {
            get { return __Parts; }
        }
    }
}
