/*
 * Copies every mapping entry of the "/AlarmPushConnections" node into a new migration mapping,
 * rewriting password and port entries with notes on the way. The class is exported through MEF as
 * an ISetupMigrationExtension, and its SetRegistration hands a converter instance to the
 * registration.
 */
using System;
using System.Collections.Generic;
using SetupMigration.Interfaces;
using ALVEZO.Ellevia.Wrapper.DBI;
using System.ComponentModel.Composition;

namespace SetupMigration.Extensions
{
    [Export( typeof ( ISetupMigrationExtension ) )]
    public class AlarmPushConnectionsExtension : ISetupMigrationExtension
    {
        public void SetRegistration( ISetupMigrationRegistration registration )
        {
            registration.SetConverter( new AlarmPushConnectionsConverter( ) , "/AlarmPushConnections" );
        }

        internal class AlarmPushConnectionsConverter : ISetupMigrationSystemConverter
        {
            public override ExtConversionResult Convert( Guid NodeID , Dictionary<string , MigrationVariant> Mapping )
            {
                var res = new MigrationMapping( );
                try
                {
                    foreach ( var m in Mapping )
                    {
                        // Keys are matched by a case-insensitive substring test, and the password
                        // test runs first, so a key such as "PortPassword" takes the password
                        // branch, not the port branch.
                        if ( m.Key.Contains( "Password" , StringComparison.CurrentCultureIgnoreCase ) )
                        {
                            // The stored bytes are kept unchanged, but the failed note
                            // flags the entry for re-entry.
                            res.Add( m.Key , MigrationVariant.Create( m.Value.Value.BytesValue , ElleviaNodeType.ElleviaBytes ) , new MigrationNote { NoteType = MigrationNote.Type.Failed , Message = "Password cannot be converted. Reenter password in G-Set." } );
                        }
                        else if ( m.Key.Contains( "Port" , StringComparison.CurrentCultureIgnoreCase ) )
                        {
                            // Every port key gets 13020 as a 32-bit integer, whatever its
                            // old value was.
                            res.Add( m.Key , MigrationVariant.Create( 13020 , ElleviaNodeType.ElleviaInt32 ) , new MigrationNote { NoteType = MigrationNote.Type.Info , Message = "Port changed to GCore port 13020. Please check if port is open in firewall." } );
                        }
                        else
                        {
                            // Entries that match neither test are added unchanged.
                            res.Add( m );
                        }
                    }
                }
                catch ( Exception )
                {
                    // On any failure an attached debugger pauses, then the exception is rethrown,
                    // so no partial mapping is returned.
                    if ( System.Diagnostics.Debugger.IsAttached )
                        System.Diagnostics.Debugger.Break( );
                    throw;
                }
                // Marks the result as a conversion, carrying the rebuilt mapping with its notes.
                return new ExtConversionResult( res , ExtConversionWalkthrough.Conversion , "" );
            }
        }
    }
}
