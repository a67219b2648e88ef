/*
 * Registers a hardware converter under the "plugin" and "SMRP" keys and, when called, rewrites a
 * node's parameter mapping into a new migration mapping. Each incoming entry takes the first
 * matching rule: licence flags get a note, the serial number and subtype are replaced by fixed
 * text, keys containing "Password" (case-sensitive) are blanked, and the rest are copied. After
 * that loop it adds blank Alias, Hostname, Password and Username entries for server groups 041
 * through 128, then wraps the mapping in the result. Any exception stops an attached debugger and
 * propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel.Composition;

using SetupMigration.Extensions;
using SetupMigration.Interfaces;


namespace SetupMigration.Extensions
{
    /// <summary>
    /// The MEF Export attribute lets a composition container discover this class as an
    /// ISetupMigrationExtension.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class SMRPExtension : ISetupMigrationExtension
    {
        public void SetRegistration( ISetupMigrationRegistration registration )
        {
            registration.SetConverter( new SMRPConverter(), "plugin", "SMRP" );
        }



        internal class SMRPConverter : ISetupMigrationHardwareConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<String,MigrationVariant> Mapping)
            {
                var result = new MigrationMapping();

                try
                {
                    // One shared empty string variant serves every blanked password and every
                    // added server field.
                    var emptyVariant = MigrationVariant.Create(String.Empty, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaString);

                    foreach ( var param in Mapping )
                    {
                        // Licence flags pass through unchanged but carry a Useless note
                        // instead of being dropped.
                        if ( param.Key.IsLike( "./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase ) )
                            result.Add( param, new MigrationNote { NoteType = MigrationNote.Type.Useless, Message = "Unnecessary in G-Core" } );
                        else if( param.Key.ICaseStartsWith( "./serialnumber" ) ) 
                            result.Add( param.Key, MigrationVariant.Create( "SMRP {inc:n} Serial", param.Value.ValueType ) );
                        else if( param.Key.ICaseStartsWith( "./subtype" ) ) 
                            result.Add( param.Key, MigrationVariant.Create( "SMRP", param.Value.ValueType ) );
                        else if( param.Key.Contains( "Password" ) )
                            result.Add( param.Key, emptyVariant );
                        else
                            //General
                            result.Add( param );
                    }// foreach ( var param in Mapping )
                    
                    
                    // Without this there is no possibility to set the passwords on the camera sever.
                    // SMRP simply delete passwords!
                    
                    // Connect server
                    for ( int index = 40; index != 128; index++ )
                    {
                        // Group numbers are one-based and zero-padded to three digits, so index 40
                        // gives "Server041_" and the last index, 127, gives "Server128_"; the loop
                        // adds 88 groups of four keys each.
                        string groupNamePrefix = "Server" + (index + 1).ToString().PadLeft( 3, '0' ) + "_";
                        result.Add( groupNamePrefix + "Alias", emptyVariant );
                        result.Add( groupNamePrefix + "Hostname", emptyVariant );
                        result.Add( groupNamePrefix + "Password", emptyVariant );
                        result.Add( groupNamePrefix + "Username", emptyVariant );
                    }// for ( int index = 40; index != 128; index++ )
                }
                catch ( Exception )
                {
                    // The break happens only when a debugger is attached; the bare throw then
                    // rethrows with the original stack trace.
                    if ( System.Diagnostics.Debugger.IsAttached ) System.Diagnostics.Debugger.Break();
                    throw;
                }

                return new ExtConversionResult( result );
            }// public ExtConversionResult Convert(Guid NodeID, Dictionary<String,MigrationVariant> Mapping)
        }// internal class SMRPConverter : ISetupMigrationHardwareConverter
    }// public class SMRPExtension : ISetupMigrationExtension
}
