using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// MEF discovers this class through the interface type named in the export, so that type must
    /// match what the host imports.
    /// </summary>
    [Export(typeof(global::SetupMigration.Interfaces.ISetupMigrationExtension))]
    public class BlockingFiltersExtension : global::SetupMigration.Interfaces.ISetupMigrationExtension
    {
        public void SetRegistration(Interfaces.ISetupMigrationRegistration registration)
        {
            // Binds the converter to the "/BlockingFilters" path, so only nodes under that path
            // reach Convert.
            registration.SetConverter(new BlockingFiltersConverter(), "/BlockingFilters");
        }

        internal class BlockingFiltersConverter : Interfaces.ISetupMigrationSystemConverter
        {
            /// <summary>
            /// Builds a new mapping with exactly one result entry per input entry, keeping each
            /// key.
            /// </summary>
            public override Interfaces.ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping resultMapping = new MigrationMapping();

                try
                {
                    // Copying into a queue lets entries be consumed in the dictionary's
                    // enumeration order without changing the caller's Mapping.
                    Queue<KeyValuePair<string, MigrationVariant>> entries =
                      new Queue<KeyValuePair<string, MigrationVariant>>(Mapping);

                    while (entries.Count > 0)
                    {
                        KeyValuePair<string, MigrationVariant> item = entries.Dequeue();
                        // The pattern uses a wildcard and ignores case under the current culture,
                        // so "./filteractions/3/Value" matches as well as
                        // "./FilterActions/3/Value".
                        if (StringEx.IsLike(item.Key, "./FilterActions/*/Value", StringComparer.CurrentCultureIgnoreCase))
                        {
                            string value = item.Value.AsString();

                            string identifier = String.Empty;
                            MigrationNote note = null;

                            // The returned bool is not read. The outcome is judged only by whether
                            // a note comes back.
                            GscMatchActionStringToElleviaMatchActionStringTranslator.TryTranslate(value, out identifier, out note);

                            // With a Failed note the original value is kept instead of the
                            // translated identifier. With any other note type the identifier is
                            // written. In both cases the note goes with the entry.
                            if (note != null)
                            {
                                // switch between error note or warning note
                                resultMapping.Add(item.Key,
                              MigrationVariant.Create(note.NoteType == MigrationNote.Type.Failed ? value : identifier, item.Value.ValueType),
                              note);
                            }
                            else
                            {
                                // Without a note the translated identifier replaces the value, and
                                // the original value type is kept.
                                resultMapping.Add(item.Key,
                              MigrationVariant.Create(identifier, item.Value.ValueType));
                            }
                        }
                        else if (StringEx.IsLike(item.Key, "./ActivateBy/*/Value", StringComparer.CurrentCultureIgnoreCase))
                        {
                            // Same translation and note handling as for FilterActions.
                            string value = item.Value.AsString();

                            string identifier = String.Empty;
                            MigrationNote note = null;

                            GscMatchActionStringToElleviaMatchActionStringTranslator.TryTranslate(value, out identifier, out note);

                            if (note != null)
                            {
                                // switch between error note or warning note
                                resultMapping.Add(item.Key,
                              MigrationVariant.Create(note.NoteType == MigrationNote.Type.Failed ? value : identifier, item.Value.ValueType),
                              note);
                            }
                            else
                            {
                                resultMapping.Add(item.Key,
                              MigrationVariant.Create(identifier, item.Value.ValueType));
                            }
                        }
                        else if (StringEx.IsLike(item.Key, "./DeactivateBy/*/Value", StringComparer.CurrentCultureIgnoreCase))
                        {
                            // Same translation and note handling as for FilterActions.
                            string value = item.Value.AsString();

                            string identifier = String.Empty;
                            MigrationNote note = null;

                            GscMatchActionStringToElleviaMatchActionStringTranslator.TryTranslate(value, out identifier, out note);

                            if (note != null)
                            {
                                // switch between error note or warning note
                                resultMapping.Add(item.Key,
                              MigrationVariant.Create(note.NoteType == MigrationNote.Type.Failed ? value : identifier, item.Value.ValueType),
                              note);
                            }
                            else
                            {
                                resultMapping.Add(item.Key,
                              MigrationVariant.Create(identifier, item.Value.ValueType));
                            }
                        }
                        else
                        {
                            // Keys matching none of the patterns pass through untouched.
                            resultMapping.Add(item);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in the debugger only when one is attached. The bare throw then
                    // rethrows with the stack trace intact, so no partial mapping is returned.
                    if (Debugger.IsAttached) Debugger.Break();
                    throw;
                }

                // Reached only when every entry was converted.
                return new Interfaces.ExtConversionResult(resultMapping);
            }
        }
    }
}
