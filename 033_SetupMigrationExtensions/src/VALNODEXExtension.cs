using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
    [Export(typeof(ISetupMigrationExtension))]
    public class VALNODEXExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Registers the converter under the node path "/Clients/NVR/NPR"; a converter takes
            // effect only for the node path it is registered with here.
            registration.SetConverter(new ClientsNVRNPRConverter(), @"/Clients/NVR/NPR");
        }

        internal class ClientsNVRNPRConverter : ISetupMigrationSoftwareConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // Passes the incoming mapping through unchanged, marks a plain conversion, and
                // sends an empty message.
                return new ExtConversionResult(new MigrationMapping(Mapping), ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
