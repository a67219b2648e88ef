/*
 * Exposes a converter for the "/ServerList" path that copies each incoming mapping entry unchanged
 * into a new MigrationMapping and returns it as a conversion result. MEF composition discovers the
 * extension through its export attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions {
    [Export(typeof(ISetupMigrationExtension))]
    public class ServerListExtension : ISetupMigrationExtension {
        public void SetRegistration(ISetupMigrationRegistration registration) {
            registration.SetConverter(new ServerListConverter(), "/ServerList");
        }
        internal class ServerListConverter : ISetupMigrationSystemConverter {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping) {
                MigrationMapping result = new MigrationMapping();
                try {
                    foreach (var item in Mapping) {
                        result.Add(item);
                    }
                }
                catch (Exception) {
                    // When a debugger is attached, execution pauses here so the failing entry can
                    // be inspected; the bare throw then rethrows with the original stack trace.
                    if (Debugger.IsAttached) {
                        Debugger.Break();
                    }
                    throw;
                }
                // An empty input mapping yields an empty result.
                return new ExtConversionResult(result, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
