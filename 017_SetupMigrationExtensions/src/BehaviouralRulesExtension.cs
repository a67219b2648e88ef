/*
 * Registers, as a MEF export, a converter for the "/BehaviouralRules" path that rewrites reaction
 * and trigger values in a migration mapping. SetRegistration hands a new converter to the
 * registration. Convert then walks each mapping entry once. It translates only keys matching the
 * Reactions or Trigger value patterns, copies all other entries unchanged, and returns the rebuilt
 * mapping.
 */
using SetupMigration;
using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    /// <summary>
    /// The Export attribute lets MEF composition discover this class as an
    /// ISetupMigrationExtension.
    /// </summary>
    [Export(typeof(ISetupMigrationExtension))]
    public class BehaviouralRulesExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new BehaviouralRulesConverter(), "/BehaviouralRules");
        }

        internal class BehaviouralRulesConverter : ISetupMigrationSystemConverter
        {
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                // Results are collected into a new mapping; the incoming Mapping dictionary is
                // only read, never modified.
                MigrationMapping newmapping = new MigrationMapping();
                try
                {
                    Queue<KeyValuePair<string, MigrationVariant>> entries = new Queue<KeyValuePair<string, MigrationVariant>>(Mapping);
                    while (entries.Count > 0)
                    {
                        KeyValuePair<string, MigrationVariant> entry = entries.Dequeue();
                        // The patterns are matched case-insensitively under the current culture;
                        // any key matching neither pattern skips to the unchanged copy below.
                        if (entry.Key.IsLike("./Reactions/*/Value", StringComparer.CurrentCultureIgnoreCase) ||
                                entry.Key.IsLike("./Trigger/*/Value", StringComparer.CurrentCultureIgnoreCase))
                        {
                            string str = entry.Value.AsString();
                            string candidate = string.Empty;
                            MigrationNote notes = null;
                            GscMatchActionStringToElleviaMatchActionStringTranslator.TryTranslate(
                                                                        str,
                                                                        out candidate, out notes);
                            if (notes != null)
                            {
                                // When the translator reports a Failed note, the original string
                                // is kept instead of the candidate, and the note is attached
                                // either way; the entry's original value type is preserved.
                                newmapping.Add(entry.Key,
                                                MigrationVariant.Create(
                                                        notes.NoteType == MigrationNote.Type.Failed ? str : candidate,
                                                        entry.Value.ValueType),
                                        notes);
                            }
                            else
                            {
                                newmapping.Add(entry.Key,
                                                MigrationVariant.Create(candidate, entry.Value.ValueType));
                            }
                            // Skipping the plain copy below stops the entry from being added a
                            // second time in its untranslated form.
                            continue;
                        }

                        newmapping.Add(entry);
                    }

                }
                catch (Exception)
                {
                    // Breaks into an attached debugger before rethrowing; the bare throw keeps the
                    // original stack trace, and no partial result is returned.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    throw;
                }

                return new ExtConversionResult(newmapping);
            }
        }
    }
}
