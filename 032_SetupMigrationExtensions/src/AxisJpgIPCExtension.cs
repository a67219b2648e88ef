/*
 * Converts the settings of an Axis JPEG IP camera plugin node into a universal HTTP camera plugin
 * configuration. The exported extension registers the nested converter for the "plugin" category
 * with the "AxisJpgIPC*" pattern. The converter walks the source keys one by one and builds a new
 * mapping: identity and channel keys are copied, naming keys get fixed replacement values, and
 * parameters are renamed through a static lookup table. While renaming, the password is
 * re-encoded, a snapshot URI is derived from the host, and unknown parameters are kept under a
 * prefixed name with an info note.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;
using System.Diagnostics;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Prefix test that ignores case under the current culture, so a key such as "./params/1
        /// Address" still matches "./Params".
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class AxisJpgIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            registration.SetConverter(new AxisJpgIPCExtensionConverter(), "plugin", "AxisJpgIPC*");
        }

        internal class AxisJpgIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Keys are the parameter name after the last '/' of a source key. The comparer ignores
            /// case, so "1 address" also hits. Only these three names are renamed; any other
            /// parameter falls to the "__gsc__" branch.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) 
            {
                {"1 Address", "connection.host"},
                {"2 Username", "connection.user"},
                {"3 Password", "connection.passEnc"},
            };


            /// <summary>
            /// Branches are tested in order and the first matching prefix wins. A source key that
            /// matches no branch is dropped from the result without a note.
            /// </summary>
            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping  newMigrM = new MigrationMapping();
                string retnote = string.Empty;

                try
                {
                    foreach (KeyValuePair<string, MigrationVariant> keyValue in Mapping)
                    {
                        if (keyValue.Key.ICaseStartsWith("./active") ||
                            keyValue.Key.ICaseStartsWith("./category") ||
                            keyValue.Key.ICaseStartsWith("./subcategory") ||
                            keyValue.Key.ICaseStartsWith("./type")
                            )
                        {
                            newMigrM.Add(keyValue);
                        }

                        else if (keyValue.Key.ICaseStartsWith("./modulename"))
                        {
                            newMigrM.Add(keyValue);

                            // If more than one key starts with "./modulename", each one overwrites
                            // the note, so only the last module name appears in it.
                            retnote = String.Format("The AxisJpegIPC {0} was converted to an HTTPUniversalPlugin!", keyValue.Value.AsString());
                            retnote += Environment.NewLine;
                            retnote += "Check Settings! No more DI/DO and MotionDetection Support. Streaming settings belongs to settings from camera.";
                        }

                        else if (keyValue.Key.ICaseStartsWith("./serialnumber"))
                        {
                            // The serial number is replaced by a fixed template string, keeping
                            // the source value's type.
                            newMigrM.Add(keyValue.Key,
                                         MigrationVariant.Create("Universal HTTP IPC {inc:n}", keyValue.Value.ValueType));
                        }
                        else if (keyValue.Key.ICaseStartsWith("./description"))
                        {
                            newMigrM.Add(keyValue.Key,
                                         MigrationVariant.Create("#Universal HTTP IPC", keyValue.Value.ValueType));
                        }
                        else if (keyValue.Key.ICaseStartsWith("./subtype"))
                        {
                            newMigrM.Add(keyValue.Key,
                                         MigrationVariant.Create("Universal HTTP IPC", keyValue.Value.ValueType));
                        }

                        else if (keyValue.Key.ICaseStartsWith("./inputs") ||
                                 keyValue.Key.ICaseStartsWith("./outputs") ||
                                 keyValue.Key.ICaseStartsWith("./modulechannels"))
                        {
                            newMigrM.Add(keyValue);
                        }

                        else if (keyValue.Key.ICaseStartsWith("./params"))
                        {
                            // Example: for "./Params/2 Username", LastIndexOf('/') finds the slash
                            // before "2 Username", so paramName is "2 Username". The matched
                            // prefix guarantees at least one slash.
                            string paramName = keyValue.Key.Substring(keyValue.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(paramName))
                            {
                                if (gscElleviaParamMap[paramName] == "connection.passEnc")
                                {
                                    // The password is stored encoded as bytes rather than under
                                    // the source value's own type.
                                    byte[] encData = DBIHelperFunctions.EncodePluginPassword(keyValue.Value.AsString());
                                    newMigrM.Add("./Params/" + gscElleviaParamMap[paramName],
                                                 MigrationVariant.Create(encData, ElleviaNodeType.ElleviaBytes));
                                }
                                else
                                {
                                    if (gscElleviaParamMap[paramName] == "connection.host")
                                    {
                                        newMigrM.Add("./Params/stream.storage.SnapshotUri", 
                                                     MigrationVariant.Create("http://" + keyValue.Value.AsString() + "/mjpg/video.mjpg", keyValue.Value.ValueType));
                                    }

                                    newMigrM.Add("./Params/" + gscElleviaParamMap[paramName], 
                                                 keyValue.Value);
                                }
                            }
                            else
                            {
                                // Example: "./Params/4 Port" becomes "./Params/__gsc__4 Port",
                                // with its value unchanged and an Info note attached.
                                newMigrM.Add("./Params/__gsc__" + paramName,
                                                keyValue.Value,
                                                new MigrationNote() { NoteType = MigrationNote.Type.Info });
                            }
                        }
                    }
                }
                catch(Exception)
                {
                    // Stops in an attached debugger, then rethrows with the original stack trace.
                    // No partial mapping is returned on failure.
                    if (Debugger.IsAttached) Debugger.Break();
                    throw;
                }

                // A plain conversion is returned. The note stays empty unless a modulename key was
                // present.
                return new ExtConversionResult(newMigrM, 
                                               ExtConversionWalkthrough.Conversion,
                                               retnote);
            }
        }
    }
}
