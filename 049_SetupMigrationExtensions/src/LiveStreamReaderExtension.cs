/*
 * Registers a hardware converter with the setup migration host, and the converter rewrites a
 * node's settings mapping into a new mapping. Each key is checked against the rules in order, and
 * the first match decides what happens to it. Description, serial number and subtype values are
 * replaced with fixed text that keeps the original value type. Licence keys are passed on with a
 * note attached, and every other key is copied unchanged. Any exception breaks into an attached
 * debugger and is then rethrown.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SetupMigration.Extensions;
using SetupMigration.Interfaces;

#endregion

namespace SetupMigration.Extensions
{
    [Export(typeof (ISetupMigrationExtension))]
    public class LiveStreamReaderExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // The two strings go to the registration along with the converter, and how they are
            // matched is decided there.
            registration.SetConverter(new LiveStreamReaderConverter(), "plugin", "GscLiveStreamReader");
        }

        internal class LiveStreamReaderConverter : ISetupMigrationHardwareConverter
        {
            #region ISetupMigrationHardwareConverter Members

            /// <summary>
            /// Each key in Mapping produces exactly one entry in RV, so an empty Mapping yields an
            /// empty result.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, System.Collections.Generic.Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping RV = new MigrationMapping();
                try
                {
                    foreach (var kvp in Mapping)
                    {
                        // Checked before the prefix rules, so a licence key is never rewritten; it
                        // is passed to the result with its value and a Useless note.
                        if (kvp.Key.IsLike("./modulechannels/*/Licensed", StringComparer.CurrentCultureIgnoreCase))
                        {
                            RV.Add(kvp, new MigrationNote{ NoteType = MigrationNote.Type.Useless , Message = "Unnecessary in G-Core"});
                        }
                        else if (kvp.Key.ICaseStartsWith("./description"))
                        {
                            // This is a prefix test, so a longer key that starts with
                            // "./description" also gets this fixed text.
                            RV.Add(kvp.Key, MigrationVariant.Create("#Live Stream Reader", kvp.Value.ValueType));
                        }
                        else if (kvp.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The "{inc:n}" text is stored literally here and is not expanded by
                            // this converter.
                            RV.Add(kvp.Key, MigrationVariant.Create("Live Stream Reader {inc:n}  Serial", kvp.Value.ValueType));
                        }
                        else if (kvp.Key.ICaseStartsWith("./subtype"))
                        {
                            RV.Add(kvp.Key, MigrationVariant.Create("Live Stream Reader", kvp.Value.ValueType));
                        }
                        else
                        {
                            // Keys that match none of the rules keep their original value.
                            RV.Add(kvp);
                        }

                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    // A bare throw keeps the original stack trace, and the break above only fires
                    // when a debugger is attached.
                    throw;
                }
                return new ExtConversionResult(RV);
            }

            #endregion
        }
    }
}
