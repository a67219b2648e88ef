/*
 * Converts the stored settings of an audio back channel plugin into a new migration mapping, one
 * entry at a time. A composition export makes the extension discoverable, and SetRegistration
 * hands the registration a converter for the "plugin"/"ABC" pair. The converter walks every
 * incoming key and tags, overwrites, renames or copies it. On any exception it breaks into an
 * attached debugger and rethrows.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Interfaces;
using System.Collections.Generic;

namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions {
        /// <summary>
        /// Prefix test with current-culture case-insensitive comparison, so a key that only begins
        /// with cmp also matches.
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp) {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }
    [Export(typeof(ISetupMigrationExtension))]
    public class AudioBackChannelExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Converter instances are created once here and reused for every node of this kind.
            registration.SetConverter(new AudioBackChannelConverter(), "plugin", "ABC");
        }

        internal class AudioBackChannelConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Branches are tried in order and the first match wins, so each input entry produces
            /// at most one output entry.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
      {
        MigrationMapping MigMapping = new MigrationMapping();
        try
        {
          foreach (var entry in Mapping)
          {
            if (entry.Key.IsLike("./ModuleChannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
            {
              // Licensed flags are kept in the result but tagged as useless, with a note the
              // migration can report.
              MigMapping.Add(entry, new MigrationNote() 
              { 
                NoteType = MigrationNote.Type.Useless,
                Message = "Unnecessary in G-Core"
              });
            }
            else if (entry.Key.ICaseStartsWith("./serialnumber"))
            {
              // Replaces the value with fixed text while keeping the original value type.
              MigMapping.Add(entry.Key, MigrationVariant.Create("{ABC Audio Back Channel}", entry.Value.ValueType));
            }
            else if (entry.Key.ICaseStartsWith("./subtype"))
            {
              MigMapping.Add(entry.Key, MigrationVariant.Create("Audio Back Channel", entry.Value.ValueType));
            }
            else if (entry.Key.IsLike("./Params/Gsc channel", StringComparer.CurrentCultureIgnoreCase))
            {
              // Channel, password and user name keep their values under the renamed Ellevia key; the
              // old Gsc key is not added to the result.
              MigMapping.Add("./Params/Ellevia channel", entry.Value);
            }
            else if (entry.Key.IsLike("./Params/Gsc password", StringComparer.CurrentCultureIgnoreCase))
            {
              MigMapping.Add("./Params/Ellevia password", entry.Value);
            }
            else if (entry.Key.IsLike("./Params/Gsc user name", StringComparer.CurrentCultureIgnoreCase))
            {
              MigMapping.Add("./Params/Ellevia user name", entry.Value);
            }
            else
            {
              // Any key no branch matches is copied through unchanged.
              MigMapping.Add(entry);
            }
          }
        }
        catch (Exception)
        {
          // No partial mapping is returned on failure; the bare rethrow keeps the original stack
          // trace.
          if (Debugger.IsAttached)
            Debugger.Break();

          throw;
        }

        return new ExtConversionResult(MigMapping);
      }
    }
  }
}
