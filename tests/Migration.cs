using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SetupMigration;
using Xunit;

namespace SetupMigration.Tests
{
    /// <summary>
    /// Runs a source setup through MigrationController as the program does (Initialize, Load,
    /// Convert, Save) from bin/, where the plug-ins are, and reads the saved setup back.
    /// </summary>
    internal class Migration
    {
        public const string Shipped = "data/GscSetup.set";
        static readonly Lazy<Migration> _Shipped = new Lazy<Migration>(() => new Migration(Shipped));

        /// <summary>The shipped setup, converted once for all tests that only read the result.</summary>
        public static Migration OfShipped { get { return _Shipped.Value; } }

        public readonly MigrationController Controller = new MigrationController();
        public readonly XDocument Saved;

        public Migration(string sourcePath)
        {
            Controller.Initialize();
            Assert.Equal(GscSetupImportResult.Complete, Controller.LoadGscSetupFile(sourcePath));
            Controller.Convert();
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".set");
            Assert.True(Controller.Save(target));
            Saved = XDocument.Load(target);
            File.Delete(target);
        }

        public XDocument Log { get { return Controller.ConversionResult.LogXml; } }

        /// <summary>The saved node at a path such as "/System/IO/Inputs/0000", or null.</summary>
        public XElement Node(string path)
        {
            return path.Split('/').Where(x => x.Length > 0)
                .Aggregate(Saved.Root, (node, name) => node == null ? null : node.Elements("Node").FirstOrDefault(x => (string)x.Attribute("Name") == name));
        }

        /// <summary>The saved paths, in order, of the hardware modules whose module name passes the test.</summary>
        public string[] ModulePaths(Func<string, bool> name)
        {
            return Node("/Hardware/HardwareModules").Elements("Node")
                .Where(x => x.Elements("Value").Any(v => string.Equals((string)v.Attribute("Name"), "ModuleName", StringComparison.OrdinalIgnoreCase) && name(v.Value)))
                .Select(x => "/Hardware/HardwareModules/" + (string)x.Attribute("Name")).ToArray();
        }

        public string ModulePath(string name)
        {
            return ModulePaths(x => x == name).Single();
        }

        /// <summary>The text of a value of the saved module with this name, at a path such as "Params/x", or null.</summary>
        public string ModuleValue(string module, string path)
        {
            return Value(ModulePath(module) + "/" + path);
        }

        /// <summary>The text of the value at a path such as "/System/IO/Inputs/0000/Pin", or null.</summary>
        public string Value(string path)
        {
            var node = Node(path.Substring(0, path.LastIndexOf('/')));
            var value = node == null ? null : node.Elements("Value").FirstOrDefault(x => (string)x.Attribute("Name") == path.Substring(path.LastIndexOf('/') + 1));
            return value == null ? null : value.Value;
        }

        /// <summary>The log entry of the part with this identifier (its name).</summary>
        public XElement LogEntry(string identifier)
        {
            return Log.Root.Elements("LogEntry").Single(x => (string)x.Element("Identifier") == identifier);
        }

        /// <summary>
        /// Encrypts a password the way the source system stores it: UTF-16 text padded with the pad
        /// length, Blowfish ECB keyed by the node's GUID bytes rotated right by one.
        /// </summary>
        public static byte[] EncryptPassword(string password, Guid nodeId)
        {
            var guid = nodeId.ToByteArray();
            var key = new byte[guid.Length];
            for (var i = 0; i < guid.Length; i++) key[(i + 1) % guid.Length] = guid[i];
            var plain = Encoding.Unicode.GetBytes(password).ToList();
            var pad = 8 - plain.Count % 8;
            plain.AddRange(Enumerable.Repeat((byte)pad, pad));
            var engine = new BlowfishEngine();
            engine.Init(true, new KeyParameter(key));
            var result = new byte[plain.Count];
            for (var i = 0; i < result.Length; i += 8) engine.ProcessBlock(plain.ToArray(), i, result, i);
            return result;
        }
    }
}
