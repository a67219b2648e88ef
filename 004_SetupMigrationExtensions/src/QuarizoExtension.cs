using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// MEF discovers this class through the ISetupMigrationExtension export.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class QuarizoExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Registers the converter under the "/Clients/Quarizo" path.
            registration.SetConverter(new QuarizoConverter(), "/Clients/Quarizo");
        }

        internal class QuarizoConverter : ISetupMigrationSoftwareConverter
        {
            #region ISetupMigrationConverter Members

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // Hands the incoming mapping back wrapped in a new MigrationMapping, so settings
                // pass through unchanged; Conversion marks a plain conversion.
                return new ExtConversionResult(new MigrationMapping(Mapping), ExtConversionWalkthrough.Conversion, "");
            }

            #endregion
        }
    }
}
