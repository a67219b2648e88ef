using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// Exported through MEF so the migration tool discovers this extension.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class TimeRangesExtension : ISetupMigrationExtension
    {
        internal class TimeRangesConverter : ISetupMigrationSystemConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // Each section's values pass through unchanged by wrapping the incoming mapping;
                // the node ID is ignored and an empty message with Conversion lets migration
                // proceed.
                return new ExtConversionResult(new MigrationMapping(Mapping), ExtConversionWalkthrough.Conversion, "");
            }
        }

        public void SetRegistration(ISetupMigrationRegistration registration)
        {
	    // One converter per path: holidays, time ranges, locations and vacations all get the same
	    // pass-through behaviour.
	    registration.SetConverter(new TimeRangesConverter(), "/TimeRanges/Holidays");
            registration.SetConverter(new TimeRangesConverter(), "/TimeRanges/TimeRanges");
            registration.SetConverter(new TimeRangesConverter(), "/TimeRanges/Location");
            registration.SetConverter(new TimeRangesConverter(), "/TimeRanges/Vacations");
        }
    }
}
