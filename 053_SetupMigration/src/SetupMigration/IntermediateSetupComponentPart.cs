/*
 * Pairs a setup component part with the outcome of its conversion. Inputs are read through from
 * the wrapped part. Outputs and the description come from the conversion result. A null result
 * leaves OutputMappings null, which marks the part as failed when the XML is built, and the
 * description then holds only the failure text. Otherwise the description gets a localized prefix
 * chosen by the kind of walkthrough.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;

namespace SetupMigration
{
    [DebuggerDisplay("{_ComponentPart.Content.GetIdentifierValue()}")]
    public class IntermediateSetupComponentPart
    {
        readonly GscSetupComponentPart _ComponentPart;

        internal IntermediateSetupComponentPart(
            GscSetupComponentPart componentPart,
            ExtConversionResult result)
        {
            _ComponentPart = componentPart;

            if (result != null)
            {
                // Taken as given. A null value here also makes the part count as failed later.
                OutputMappings = result.Mappings;

                switch (result.Walkthrough)
                {
                    case ExtConversionWalkthrough.Conversion:
                        // Description must not be null, or Insert throws. A line break follows the
                        // prefix only when there is a description. For example, "" gives just the
                        // prefix, while "x" gives the prefix, a newline and "x".
                        ConversionDescription =
                            result.Description.Insert(0,
                                                      ElleviaControls.Resources.ElleviaStringTable.
                                                                 GetResourceString("str_SetupMigration_TheConversionWasSuccessful") +
                                                      (string.IsNullOrEmpty(result.Description)
                                                           ? string.Empty
                                                           : Environment.NewLine));
                        break;
                    case ExtConversionWalkthrough.Dummy:
                        ConversionDescription =
                            result.Description.Insert(0,
                                                      ElleviaControls.Resources.ElleviaStringTable.
                                                                 GetResourceString("str_SetupMigration_NotAvailableChangedToDummy") +
                                                      (string.IsNullOrEmpty(result.Description)
                                                           ? string.Empty
                                                           : Environment.NewLine));
                        break;
                    case ExtConversionWalkthrough.DefaultDeclarations:
                        // Unlike the two cases above, no line break separates this prefix from the
                        // description.
                        ConversionDescription = result.Description.Insert(0, 
                            ElleviaControls.Resources.ElleviaStringTable.GetResourceString("str_SetupMigration_InAdditionToGCore"));
                        break;
                    default:
                        // Other walkthrough values keep the description unchanged and break into
                        // an attached debugger.
                        ConversionDescription = result.Description;

                        if (Debugger.IsAttached) Debugger.Break();
                        break;
                }

                // Set only when there is a result. Otherwise it keeps the enum's default value.
                ConversionSolution = result.Walkthrough;
            }
            else ConversionDescription =
                ElleviaControls.Resources.ElleviaStringTable.GetResourceString("str_SetupMigration_TheConversionFailed");
        }

        public ElleviaRegNode InputNode
        {
            get { return _ComponentPart.Node; }
        }

        public Dictionary<string, MigrationVariant> InputMappings
        {
            get { return _ComponentPart.Content; }
        }

        public int InputCountOfAllValues
        {
            get { return _ComponentPart.CountOfAllValues; }
        }

        /// <summary>
        /// Null when there was no conversion result.
        /// </summary>
        public List<MigrationMapping> OutputMappings { get; private set; }

        public string                            ConversionDescription { get; private set; }

        public ExtConversionWalkthrough     ConversionSolution    { get; private set; }
    }
}
