/*
 * Registers, through a MEF export, a converter for the "/MediaChannels" path of a setup migration.
 * The converter walks every key/value pair of the incoming mapping once and copies each one into a
 * new mapping. It rewrites or annotates only entries whose key contains one of four substrings,
 * matched case-insensitively in the current culture. The if/else chain is ordered, so a key that
 * matches several substrings is handled by the first matching branch only. Any exception is
 * rethrown unchanged, after breaking into an attached debugger.
 */
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;


namespace SetupMigration.Extensions
{

    /// <summary>
    /// Exports a MediaChannels convertor
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class MediaChannelsExtension : ISetupMigrationExtension
    {
        /// <summary>
        /// Transcoding target codes used in Convert: a TranscodeTo value of 5 is replaced by 6.
        /// </summary>
        private const int outMpeg4CCTV = 5;
        private const int outH264 = 6;

        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // A new converter instance is created for each registration; it holds no state of its
            // own.
            registration.SetConverter(new MediaChannelsExtension.MediaChannelsConverter() , "/MediaChannels");
        }

        internal class MediaChannelsConverter : ISetupMigrationSystemConverter               
        {
            /// <summary>
            /// NodeID is not read. The result depends only on Mapping and always reports a
            /// Conversion walkthrough with an empty string.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping newMapping = new MigrationMapping();

                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> item in Mapping)
                    {
                        // nicht alle ROI-Erkennungen unterstützt G-Core, diese werden hier "abgewürgt"
                        if (item.Key.Contains("taskFlags", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Clears only bit 0 and keeps the other bits, so 7 becomes 6 while 6
                            // stays 6. The note is attached even when the bit was already clear.
                            newMapping.Add(item.Key, MigrationVariant.Create(item.Value.Value.Int32Value & ~1, ElleviaNodeType.ElleviaInt32), new MigrationNote() { NoteType = MigrationNote.Type.Useless, Message = "Region of non interest is no longer available" });
                        }
                        // G-Core kann nur noch H264 CC Transkoding mit Mpeg4CC wird hier unterbunden
                        else if (item.Key.Contains("TranscodeTo", StringComparison.CurrentCultureIgnoreCase) && item.Value.Value.Int32Value == outMpeg4CCTV)
                        {
                            // A TranscodeTo entry with any value other than 5 falls through to the
                            // later checks and is copied unchanged unless its key also matches one
                            // of them.
                            newMapping.Add(item.Key, MigrationVariant.Create(outH264, ElleviaNodeType.ElleviaInt32), new MigrationNote() { NoteType = MigrationNote.Type.Useless, Message = "Mpeg4CCTV transcoding removed in G-Core" });
                        }
                        // ändere Core-Subte in ELLEVIA-Subtype, soweit kompatibel
                        else if (item.Key.Contains("Subtype", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Compares the whole value, so "gsccom-atm" does not match here and
                            // reaches the next branch. A null string would throw and be rethrown
                            // below.
                            if (item.Value.Value.WideStringValue.Equals("gsccom", StringComparison.CurrentCultureIgnoreCase))
                            {
                                newMapping.Add(item.Key, MigrationVariant.Create("gngcom", ElleviaNodeType.ElleviaWideString), new MigrationNote() { NoteType = MigrationNote.Type.Info, Message = "Subtype changed to G-Core subtype" });
                            }
                            else if (item.Value.Value.WideStringValue.Equals("gsccom-atm", StringComparison.CurrentCultureIgnoreCase))
                            {
                                newMapping.Add(item.Key, MigrationVariant.Create("gngcom-atm", ElleviaNodeType.ElleviaWideString), new MigrationNote() { NoteType = MigrationNote.Type.Info, Message = "Subtype changed to G-Core subtype" });
                            }
                            else
                            {
                                newMapping.Add(item);
                            }
                        }// entferne Settings-Tag für IAS 
                        else if (item.Key.Contains("IASSettings", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The value is kept as it is; only the note marks it.
                            newMapping.Add(item.Key, item.Value, new MigrationNote() { NoteType = MigrationNote.Type.Useless, Message = "IAS settings removed because of incompatibility with G-Core settings!" });
                        }
                        else
                        {
                            newMapping.Add(item);
                        }
                    }
                }
                catch (Exception)
            {
                   // Breaks only when a debugger is attached; the bare throw keeps the original
                   // stack trace.
                   if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    throw;
                }

                return new ExtConversionResult(newMapping, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
