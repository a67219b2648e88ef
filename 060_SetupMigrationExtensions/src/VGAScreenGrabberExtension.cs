/*
 * Rewrites a hardware node's migration mapping so that serial number, description and subtype
 * entries get fixed replacement values and all other entries are copied unchanged. The MEF export
 * makes the extension discoverable, and SetRegistration then hands a converter instance to the
 * registration along with the "plugin" and "VGAGrabber*" arguments. Convert walks the incoming
 * mapping once, builds a new MigrationMapping and returns it as a conversion result with an empty
 * message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    [Export( typeof( ISetupMigrationExtension ) )]
    public class VGAScreenGrabberExtension : ISetupMigrationExtension
    {
        public void SetRegistration( ISetupMigrationRegistration registration )
        {
            registration.SetConverter( new VGAScreenGrabberConverter(), "plugin", "VGAGrabber*" );
        }

        internal class VGAScreenGrabberConverter : ISetupMigrationHardwareConverter
        {
            private static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>( StringComparer.CurrentCultureIgnoreCase );

            public override ExtConversionResult Convert( Guid NodeID, Dictionary<string, MigrationVariant> Mapping )
            {
                var migrationMapping = new MigrationMapping();
                try
                {
                    foreach( var mapping in Mapping )
                    {
                        // Keys match by case-insensitive prefix, so "./SerialNumber" or any longer
                        // key starting with it takes this branch. Each replacement keeps the
                        // original value's type.
                        if( mapping.Key.ICaseStartsWith( "./serialnumber" ) )
                        {
                            migrationMapping.Add( mapping.Key, MigrationVariant.Create( "Screen Grabber {inc:n}", mapping.Value.ValueType ) );
                        }
                        else if( mapping.Key.ICaseStartsWith( "./description" ) )
                        {
                            migrationMapping.Add( mapping.Key, MigrationVariant.Create( "DVI and VGA Grabber Plugin for Datapath VisionRGB ESx", mapping.Value.ValueType ) );
                        }
                        else if( mapping.Key.ICaseStartsWith( "./subtype" ) )
                        {
                            migrationMapping.Add( mapping.Key, MigrationVariant.Create( "Screen Grabber", mapping.Value.ValueType ) );
                        }
                        else
                        {
                            // Keys matching none of the prefixes keep their original value object.
                            migrationMapping.Add( mapping.Key, mapping.Value );
                        }
                    }
                }
                catch ( Exception )
                {
                    // If a debugger is attached, execution stops here. The bare throw then
                    // rethrows with the original stack trace.
                    if( System.Diagnostics.Debugger.IsAttached )
                        System.Diagnostics.Debugger.Break();
                    throw;
                }
                return new ExtConversionResult( migrationMapping, ExtConversionWalkthrough.Conversion, string.Empty );
            }
        }

    }
}
