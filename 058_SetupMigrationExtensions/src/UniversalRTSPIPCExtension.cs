using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using ALVEZO.Ellevia.Wrapper.DBI;
using SetupMigration.Interfaces;

namespace SetupMigration.Extensions
{
    internal static class ICaseStringExtensions
    {
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    // Export our UniversalRTSPIPCExtension
    [Export(typeof(ISetupMigrationExtension))]
    public class UniversalRTSPIPCExtension : ISetupMigrationExtension
    {
        // Required by the ISetupMigrationExtension interface
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // The wildcard pattern registers this converter for every version suffix of the
            // plug-in name.
            registration.SetConverter(new UniversalRTSPIPCExtensionConverter(), "plugin", "Universal RTSP IP-Camera Plugin *");
        }

        internal class UniversalRTSPIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            /// <summary>
            /// Keys are the literal source parameter names, including the text in parentheses, and
            /// they match without regard to case. Any parameter name not listed here takes the
            /// unsupported path.
            /// </summary>
            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase) // Boolean, Password, Real, File, URL ...
            {
                { "connection.Password", "connection.passEnc" }, // Password (encoded as bytes)
                { "connection.Username", "connection.user" }, //String

                { "connection.Storage.URI (Also for live is SingleStream)", "stream.storage.URI" }, // URL
                { "connection.Live.URI (Only used if Dualstream enabled)", "stream.live.URI" }, // URL
            };

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping ret = new MigrationMapping();
                try
                {
                    { // Always-needed stuff:

                        foreach (var kvp in Mapping)
                        {
                            // Standard Element Settings
                            // The magic Element Setting Properties, they are special because the core knows the true meaning of those settings.
                            if (kvp.Key.ICaseStartsWith("./active")
                                || kvp.Key.ICaseStartsWith("./category")
                                || kvp.Key.ICaseStartsWith("./modulename")
                                || kvp.Key.ICaseStartsWith("./subcategory")
                                || kvp.Key.ICaseStartsWith("./type"))
                            {
                                ret.Add(kvp);
                            }
                            // Adjust SerialNumber and Description to something we know to be reasonable
                            else if (kvp.Key.ICaseStartsWith("./serialnumber"))
                            {
                                // "{inc:n}" is kept as literal text in the serial number. Every
                                // migrated node gets this same template, and the original serial
                                // is dropped.
                                ret.Add(kvp.Key, MigrationVariant.Create("Universal RTSP IPC {inc:n}", kvp.Value.ValueType));
                            }
                            else if (kvp.Key.ICaseStartsWith("./description"))
                            {
                                ret.Add(kvp.Key, MigrationVariant.Create("#Universal RTSP IPC", kvp.Value.ValueType));
                            }
                            else if (kvp.Key.ICaseStartsWith("./subtype"))
                            {
                                ret.Add(kvp.Key, MigrationVariant.Create("Universal RTSP IPC", kvp.Value.ValueType));
                            }

                            // Inputs, outputs and module channels
                            else if (kvp.Key.ICaseStartsWith("./inputs")
                                || kvp.Key.ICaseStartsWith("./outputs")
                                || kvp.Key.ICaseStartsWith("./modulechannels"))
                            {
                                ret.Add(kvp);
                                // These are handed straight through.
                            }
                            // Parameters
                            else if (kvp.Key.ICaseStartsWith("./params"))
                            {
                                // Only the text after the last '/' is looked up, so
                                // "./Params/connection.Username" yields "connection.Username". Any
                                // deeper path is flattened to its last segment.
                                var sParameterName = kvp.Key.Substring(kvp.Key.LastIndexOf('/') + 1);
                                if (gscElleviaParamMap.ContainsKey(sParameterName))
                                {
                                    // Each branch compares the mapped target name rather than the
                                    // source key. Renaming a target in gscElleviaParamMap without
                                    // changing the matching comparison here sends that parameter
                                    // to the plain-copy branch.
                                    if (gscElleviaParamMap[sParameterName] == "connection.passEnc")
                                    {
                                        // The password is re-encoded from its string form and
                                        // stored as bytes under the new name. The plain value
                                        // is not written to the output.
                                        var encPwd = DBIHelperFunctions.EncodePluginPassword(kvp.Value.AsString());
                                        ret.Add("./Params/" + gscElleviaParamMap[sParameterName], MigrationVariant.Create(encPwd, ElleviaNodeType.ElleviaBytes));
                                    }
                                    else if (gscElleviaParamMap[sParameterName] == "stream.storage.URI")
                                    {
                                        {
                                            // The URL itself is carried over unchanged. A derived
                                            // host entry is added beside it, so one source key
                                            // produces two output parameters.
                                            ret.Add("./Params/" + gscElleviaParamMap[sParameterName], kvp.Value);

                                            string sURI = kvp.Value.AsString();
                                            // crop known prefix
                                            int iMatchPos = sURI.IndexOf("rtsp://");
                                            if (iMatchPos >= 0)
                                            {
                                                sURI = sURI.Substring(iMatchPos + 7);
                                            }

                                            ret.Add("./Params/connection.Storage.IP", MigrationVariant.Create(sURI, kvp.Value.ValueType));
                                        }
                                    }
                                    else if (gscElleviaParamMap[sParameterName] == "stream.live.URI")
                                    {
                                        ret.Add("./Params/" + gscElleviaParamMap[sParameterName], kvp.Value);

                                        string sURI = kvp.Value.AsString();
                                        // crop known prefix
                                        int iMatchPos = sURI.IndexOf("rtsp://");
                                        if (iMatchPos >= 0)
                                        {
                                            sURI = sURI.Substring(iMatchPos + 7);
                                        }
                                        ret.Add("./Params/connection.Live.IP", MigrationVariant.Create(sURI, kvp.Value.ValueType));
                                    }
                                    else
                                    {
                                        ret.Add("./Params/" + gscElleviaParamMap[sParameterName], kvp.Value);
                                    }
                                }
                                else
                                {
                                    // Keep unknown parameters under a prefix and mark them as unsupported
                                    ret.Add("./Params/__gsc__" + sParameterName, kvp.Value, new MigrationNote
                                    {
                                        NoteType = MigrationNote.Type.Obsolete
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Stops in the debugger only when one is attached. The exception is always
                    // rethrown, so the caller still sees the failure and no partial mapping is
                    // returned.
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    throw;
                }
                // Tells the caller the node is a plain conversion. Keys that match no branch above
                // are left out of the result.
                return new ExtConversionResult(ret, ExtConversionWalkthrough.Conversion, "");
            }
        }
    }
}
