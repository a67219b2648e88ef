/*
 * Registers a hardware converter for the "network"/"cam2ipdevice" pair and, when called, copies a
 * node's migration entries into a new mapping. Entries whose key starts with the module-name, type
 * or subtype prefix are rewritten so the node becomes a plugin with a fixed description, and a
 * warning is built for each module name. All other entries pass through unchanged.
 */
namespace SetupMigration.Extensions
{
    using ALVEZO.Ellevia.Wrapper.DBI;
    using SetupMigration.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    internal static class ICaseStringExtensions
    {
        /// <summary>
        /// Prüft, ob ein Strnig mit einem anderen beginnt.
        /// </summary>
        /// <param name="str">Zu prüfende string</param>
        /// <param name="cmp">Startstring</param>
        /// <returns>True, wenn str mit cmp beginnt</returns>
        internal static bool ICaseStartsWith(this string str, string cmp)
        {
            // The comparison uses the current thread culture, and a null str throws
            // NullReferenceException.
            return str.StartsWith(cmp, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    [Export(typeof(ISetupMigrationExtension))]
    public class Cam2IPVipCamVipCamSpeedDomeExtension : ISetupMigrationExtension
    {
        public void SetRegistration(ISetupMigrationRegistration registration)
        {
            // Each call hands a new converter instance to the registration along with the two key
            // strings.
            registration.SetConverter(new Cam2IPVipCamVipCamSpeedDomeConverter(), "network", "cam2ipdevice");
        }

        internal class Cam2IPVipCamVipCamSpeedDomeConverter : ISetupMigrationHardwareConverter
        {
            #region Member

            static Dictionary<string, string> gscElleviaParamMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

            #endregion

            public override ExtConversionResult Convert(Guid NodeID, Dictionary<string, MigrationVariant> Mapping)
            {
                var lowerMap = new MigrationMapping();

                string cOutput = string.Empty;

                try
                {
                    foreach (var kvp in Mapping)
                    {
                        // Keys are matched by prefix, ignoring case, so both "./ModuleName" and
                        // "./modulename2" take this branch.
                        if (kvp.Key.ICaseStartsWith("./modulename"))
                        {
                            lowerMap.Add(kvp);
                            // Warnings are joined without a separator, so two module-name keys "A"
                            // and "B" produce "...Camera A ... Settings!The VIPCam...Camera B
                            // ...".
                            cOutput = cOutput + "The VIPCam-Cam2IP-VIPCamSpeedDome-Camera " + kvp.Value.AsString() + " could not be transfered to G-Core! Check Settings!";
                        }
                        else if (kvp.Key.ICaseStartsWith("./type"))
                        {
                            // The type value becomes "plugin" under the original key. Three keys
                            // without the "./" prefix are added next to it: category 1, a fixed
                            // description and subcategory 0.
                            lowerMap.Add(kvp.Key, MigrationVariant.Create("plugin", ElleviaNodeType.ElleviaString));
                            lowerMap.Add("category", MigrationVariant.Create(1, ElleviaNodeType.ElleviaInt32));
                            lowerMap.Add("description", MigrationVariant.Create("VIPCam, Cam2IP or VIPCamSpeedDome are not available at G-Core!", ElleviaNodeType.ElleviaString));
                            lowerMap.Add("subcategory", MigrationVariant.Create(0, ElleviaNodeType.ElleviaInt32));
                        }
                        else if (kvp.Key.ICaseStartsWith("./subtype"))
                        {
                            // The new value goes under the plain key "subtype" rather than the
                            // original prefixed key, so that key is dropped.
                            lowerMap.Add("subtype", MigrationVariant.Create("VIPCam, Cam2IP or VIPCamSpeedDome are not available at G-Core!", ElleviaNodeType.ElleviaString));
                        }
                        else
                        {
                            lowerMap.Add(kvp);
                        }
                    }
                }
                catch (Exception)
                {
                    // The code stops in an attached debugger, and then the bare throw rethrows the
                    // exception with its original stack trace.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw;
                }
                // Dummy is returned even when cOutput is empty, which happens when no module name
                // key was present.
                return new ExtConversionResult(lowerMap, ExtConversionWalkthrough.Dummy, cOutput);
            }
        }
    }
}
