using SetupMigration.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace SetupMigration.Extensions
{
    static class ICaseStringExtensions
    {
        /// <summary>
        /// Uses the current culture, so prefix matching can differ between machines with different
        /// culture settings.
        /// </summary>
        internal static bool ICaseStartsWith(this string str, string cmp) { return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase); }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class SanyoIPCExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Registers this converter for plugin nodes whose names match the "sanyo_ipc*"
            // pattern.
            registration.SetConverter(new SanyoIPCExtensionConverter(), "plugin", "sanyo_ipc*");
        }

        internal class SanyoIPCExtensionConverter : ISetupMigrationHardwareConverter
        {
            static Dictionary<string, string> gscElleviaParamMap;
            static SanyoIPCExtensionConverter()
            {
                // Parameter names are compared case-insensitively, so "host" and "HOST" both map
                // to connection.host.
                gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase){
                    { "Host",     "connection.host" },
                    { "User",     "connection.user" },
                    { "Password", "connection.passEnc" },
                    { "Port",     "connection.port" }
                };
            }

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                MigrationMapping retVal = new MigrationMapping();
                string sWarning = String.Empty;//holds Warning, if any, gets returned to the GUI
                try
                {
                    ///We cannot transfer IJ Direct Plugins to GSC at all hence we mustn't move the hole node but erase the most values, but keep some setupValues to see what's missing and link to the related GSC-PlugIn RTSP-Sanyo (for example)
                    foreach (var item in Mapping)
                    {
                        // Order matters: "./subcategory" and "./type" are tested here before the
                        // "./subtype" branch, and since matching is by prefix, keys such as
                        // "./typeX" also land here.
                        if (item.Key.ICaseStartsWith("./active") || item.Key.ICaseStartsWith("./category") || item.Key.ICaseStartsWith("./subcategory") || item.Key.ICaseStartsWith("./type"))
                        { 
                            retVal.Add(item);                            
                        }
                        ///Modulename: General I/O Plugin, Mic and Audio, Siren and Light Plugin, Territorial cameras -- for ModuleName "Sanyo" for a VBox or QBox setup is different to G-SC
                        else if (item.Key.ICaseStartsWith("./modulename"))
                        {
                            // Each module name found appends another warning, so a mapping with
                            // several matching keys produces several messages in one string.
                            retVal.Add(item);//if we leave this setting from setupfile, G-Core loads an empty Sanyo-Plugin - looks like migration worked fine!
                            sWarning += string.Format("The Sanyo-Plugin {0} could not be converted! This media channel will not show pictures at all.", item.Value.AsString());
                            sWarning += Environment.NewLine;
                            sWarning += @"Best practice would be using an UniversalRTSP-Plugin like described here: http://docs.example/Content/ATI/indexATI.htm#0403Plugins/Plugins24RTSP/Plugins24RTSP02.htm#Sanyo";
                        }
                        else if (item.Key.ICaseStartsWith("./serialnumber"))
                        { retVal.Add(item.Key, MigrationVariant.Create("Sanyo Plugin not available at G-Core {inc:n}", item.Value.ValueType)); }
                        else if (item.Key.ICaseStartsWith("./description"))
                        { retVal.Add(item.Key, MigrationVariant.Create("Sanyo Plugin not available at G-Core", item.Value.ValueType)); }
                        else if (item.Key.ICaseStartsWith("./subtype")) //Camera or other device
                        { retVal.Add(item.Key, MigrationVariant.Create("Sanyo Plugin not available at G-Core", item.Value.ValueType)); }
                        else if (item.Key.ICaseStartsWith("./inputs") || item.Key.ICaseStartsWith("./outputs") || item.Key.ICaseStartsWith("./modulechannels"))
                        { retVal.Add(item); } //dont't get lost, I/OPluginGUI at G-Core will display wiring
                        else if (item.Key.ICaseStartsWith("./params"))
                        {
                            // Keeps only the text after the last '/', so "./Params/Host" yields
                            // "Host"; a key without '/' is used whole because LastIndexOf returns
                            // -1.
                            string key = item.Key.Substring(item.Key.LastIndexOf('/') + 1);
                            if (gscElleviaParamMap.ContainsKey(key))
                            {
                                // Password values are not copied as text but encoded into a binary
                                // node; every other mapped parameter keeps its original value and
                                // type.
                                if (gscElleviaParamMap[key] == "connection.passEnc")
                                {
                                    byte[] encryptedPsw = ALVEZO.Ellevia.Wrapper.DBI.DBIHelperFunctions.EncodePluginPassword(item.Value.AsString());
                                    retVal.Add("./Params/" + gscElleviaParamMap[key], MigrationVariant.Create(encryptedPsw, ALVEZO.Ellevia.Wrapper.DBI.ElleviaNodeType.ElleviaBytes));
                                }
                                else 
                                { retVal.Add("./Params/" + gscElleviaParamMap[key], item.Value); }
                            }
                            else
                            { retVal.Add("./Params/__gsc__" + key, item.Value, new MigrationNote() { NoteType = MigrationNote.Type.Obsolete }); }
                        }
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    // Rethrows after an optional debugger stop, so a failing entry aborts the
                    // whole conversion and no partial mapping is returned.
                    throw;
                }

                // The result always turns the device into a dummy, even when sWarning is still
                // empty because no module name was present.
                return new ExtConversionResult(retVal, ExtConversionWalkthrough.Dummy, sWarning);
            }
        }
    }
}
