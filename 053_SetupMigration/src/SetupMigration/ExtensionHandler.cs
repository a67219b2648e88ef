/*
 * Loads extensions through MEF from assemblies named like "GSetupMigration.*.ext.dll" in the
 * current working directory, fills Extensions, then passes itself to each extension as the
 * registration sink. Extensions call back into SetConverter to fill three lookup tables: hardware
 * converters keyed by type and then subtype, and software and system converters keyed by a path
 * with slashes trimmed from both ends. All of this runs in the constructor, so the tables are
 * filled before construction returns. Load errors reach the caller of the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

using SetupMigration.Interfaces;

namespace SetupMigration {
    internal class ExtensionHandler : ISetupMigrationRegistration {
        [ImportMany]
        public IEnumerable<ISetupMigrationExtension> Extensions { get; private set; }

        /// <summary>
        /// Two-level table: the outer key is the hardware type, and the inner key is the subtype
        /// within that type.
        /// </summary>
        public Dictionary<String /* type */, Dictionary<String /* subType */, ISetupMigrationHardwareConverter>> HardwareConverters { get; private set; }
        public Dictionary<String /* path */, ISetupMigrationSoftwareConverter> SoftwareConverters { get; private set; }
        public Dictionary<String /* path */, ISetupMigrationSystemConverter> SystemConverters { get; private set; }

        internal ExtensionHandler() {
            HardwareConverters = new Dictionary<String, Dictionary<String, ISetupMigrationHardwareConverter>>();
            SoftwareConverters = new Dictionary<String, ISetupMigrationSoftwareConverter>();
            SystemConverters = new Dictionary<String, ISetupMigrationSystemConverter>();

            // Load must run first, because Extensions is set only by composition; before that it
            // is null and the next line would fail.
            Load();

            Extensions.ToList().ForEach(c => { c.SetRegistration(this); });
        }

        private static String GetFolder() {
            return Directory.GetCurrentDirectory();
        }

        private void Load() {
            try {
                var files = Directory.EnumerateFiles(GetFolder(), "GSetupMigration.*.ext.dll");

                var catalog = new AggregateCatalog();
                foreach (var file in files) {
                    try {
                        var asmCat = new AssemblyCatalog(file);
                        // Assemblies that export no parts are left out of the catalog. A file
                        // whose types fail to load, or that is not a valid .NET image, is skipped,
                        // with a debugger break only when one is attached.
                        if (asmCat.Parts.ToList().Count > 0) {
                            catalog.Catalogs.Add(asmCat);
                        }
                    }
                    catch (ReflectionTypeLoadException) {
                        if (Debugger.IsAttached) { Debugger.Break(); }
                    }
                    catch (BadImageFormatException) {
                        if (Debugger.IsAttached) { Debugger.Break(); }
                    }
                }

                // Reached when no matching file contributed parts, including when no file matches
                // the pattern.
                if (catalog.Catalogs.Count == 0) {
                    throw new Exception("Setup migration module list is empty!");
                }

                var container = new CompositionContainer(catalog);

                var batch = new CompositionBatch();

                // Adding this instance as a part lets the container satisfy the [ImportMany] on
                // Extensions with every exported ISetupMigrationExtension.
                batch.AddPart(this);
                try {
                    container.Compose(batch);
                }
                catch (Exception) {
                    if (Debugger.IsAttached) { Debugger.Break(); }
                    throw;
                }
            }
            catch (Exception) {
                // The error, such as an empty module list, reaches the caller.
                if (Debugger.IsAttached) { Debugger.Break(); }
                throw;
            }
        }

        public void SetConverter(ISetupMigrationHardwareConverter c, String type, String subType) {
            if (!HardwareConverters.ContainsKey(type)) {
                HardwareConverters.Add(type, new Dictionary<String, ISetupMigrationHardwareConverter>());
            }

            // Dictionary.Add throws ArgumentException if the same subtype is registered twice
            // under one type, unlike the path tables below, where the first registration wins.
            HardwareConverters[type].Add(subType, c);
        }
        public void SetConverter(ISetupMigrationSoftwareConverter c, String path) {
            // Removes leading and trailing slashes only, so "/System/Foo/" and "System/Foo" share
            // the key "System/Foo"; later registrations for that key are ignored.
            var adjPath = path.Trim("/".ToArray());

            if (!SoftwareConverters.ContainsKey(adjPath)) {
                SoftwareConverters.Add(adjPath, c);
            }
        }
        public void SetConverter(ISetupMigrationSystemConverter c, String path) {
            var adjPath = path.Trim("/".ToArray());

            if (!SystemConverters.ContainsKey(adjPath)) {
                SystemConverters.Add(adjPath, c);
            }
        }
    }
}
