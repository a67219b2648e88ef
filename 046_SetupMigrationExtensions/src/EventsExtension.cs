using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// An extension to the GSc SetupMigration program for the Events section of the XML configuration file.
    /// </summary>
    /// <remarks>
    /// Like all extensions to this program, this implementation must be tagged with the ExportAttribute.
    /// This allows the program to identify the extension as an implementation of ISetupMigrationExtension.
    /// </remarks>
    [Export(typeof(ISetupMigrationExtension))]
    public class EventsExtension : ISetupMigrationExtension
    {
        /// <summary>
        /// Entry point of Extension. Adds Converter to Registration object.
        /// </summary>
        /// <param name="registration"></param>
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // This converter receives the entries of the "/Events" branch.
            registration.SetConverter(new EventsConverter(), "/Events");
        }

        /// <summary>
        /// A converter for transforming the Xml structure of the GSc configuration into the GCore configuration.
        /// </summary>
        internal class EventsConverter : ISetupMigrationSystemConverter
        {
            /// <summary>
            /// Flag values enumeration for the GSc configuration element "ArchiveLevel".
            /// </summary>
            [Flags]
            private enum ArchiveLevel
            {
                Level1 = 0x1,
                Level2 = 0x2,
                Level3 = 0x4,
                Level4 = 0x8,
                Level5 = 0x10
            }

            /// <summary>
            /// Converts a GSc configuration to a GCore configuration.
            /// </summary>
            /// <param name="NodeID">ID of the current branch within the overall Xml tree hierarchy.</param>
            /// <param name="Mapping">Branch and translated leaf elements.</param>
            /// <returns></returns>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping convertedMapping = new MigrationMapping();
                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> entry in Mapping)
                    {
                        // Only the Value leaves of the start and stop action lists hold action
                        // strings that need translating.
                        if (StringEx.IsLike(entry.Key, @"./OnStart/*/Value", true)
                            || StringEx.IsLike(entry.Key, @"./OnStop/*/Value", true)
                            || StringEx.IsLike(entry.Key, @"./StartBy/*/Value", true)
                            || StringEx.IsLike(entry.Key, @"./StopBy/*/Value", true))
                        {
                            try
                            {
                                // Entries with a null value are not added to the converted
                                // mapping.
                                if (entry.Value != null)
                                {
                                    string value = entry.Value.AsString();
                                    string matchActionString = string.Empty;
                                    MigrationNote note = null;

                                    GscMatchActionStringToElleviaMatchActionStringTranslator.TryTranslate(
                                        value, out matchActionString, out note);

                                    if (note != null)
                                    {
                                        // On an error note the original source string is kept so
                                        // it is not lost; on any other note the translation is
                                        // used. In both cases the note travels with the entry.
                                        convertedMapping.Add(entry.Key, MigrationVariant.Create(
                                           note.NoteType == MigrationNote.Type.Failed
                                           ? value : matchActionString, entry.Value.ValueType), note);
                                    }
                                    else
                                    {
                                        convertedMapping.Add(entry.Key, MigrationVariant.Create(matchActionString,
                                            entry.Value.ValueType));
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                if (Debugger.IsAttached)
                                    Debugger.Break();

                                Trace.Write(exception);

                                // A failure here only marks this one entry with an error note, and
                                // the loop goes on with the remaining entries.
                                convertedMapping.Add(entry, new MigrationNote
                                {
                                    NoteType = MigrationNote.Type.Failed,
                                    Message = "Unknown error"
                                });
                            }
                        }
                        else if (entry.Key.Contains("ArchiveLevel"))
                        {
                            // The flag values are compared as a plain number, so Level4 (8),
                            // Level5 (16) and any combination above 4, such as Level1|Level3 (5),
                            // are replaced by Level3 (4) with a note; lower levels are copied.
                            if (entry.Value.Value.Int32Value > (int)ArchiveLevel.Level3)
                            {
                                convertedMapping.Add(entry.Key, MigrationVariant.Create((int)ArchiveLevel.Level3,
                                    ElleviaNodeType.ElleviaInt32), new MigrationNote
                                    {
                                        NoteType = MigrationNote.Type.Info,
                                        Message = "Archive level 4 and 5 not supported in GCore. Changed to Archive level 3."
                                    });
                            }
                            else
                            {
                                convertedMapping.Add(entry);
                            }
                        }
                        else
                        {
                            // All other entries are copied over unchanged.
                            convertedMapping.Add(entry);
                        }
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();

                    // Any failure outside the per-entry handlers ends the whole conversion. The
                    // rethrow keeps the original stack trace.
                    throw;
                }

                return new ExtConversionResult(convertedMapping);
            }
        }
    }
}
