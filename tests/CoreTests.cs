/*
 * Checks MigrationController itself: the result codes of LoadGscSetupFile for a good, missing,
 * already converted and unreadable file, values carried through Convert into the saved setup,
 * handling of a part no converter accepts, saving to a bare file name, rebuilt links and node ids.
 * Two helpers, a plugin settings reader and password decryption, are checked as well. Most tests
 * read the shared Migration.OfShipped; the load test drives its own controller through Initialize,
 * Load, Convert and Save in that order.
 */
using System;
using System.IO;
using System.Linq;
using Ellevia;
using SetupMigration;
using Xunit;

namespace SetupMigration.Tests
{
    public class CoreTests
    {
        [Fact]
        public void LoadGscSetupFile_TellsWhatItFound()
        {
            var controller = new MigrationController();
            // Initialize comes before any load, as in Migration's constructor.
            controller.Initialize();
            Assert.Equal(GscSetupImportResult.Complete, controller.LoadGscSetupFile(Migration.Shipped));
            Assert.Equal(GscSetupImportResult.FileNotFound, controller.LoadGscSetupFile("data/NoSuchSetup.set"));

            // A converted setup is of the target kind, not a source setup.
            var target = Path.GetTempFileName();
            // Convert works on the shipped setup loaded first, since the failed load of the
            // missing file was checked in between.
            controller.Convert();
            controller.Save(target);
            // The saved file is read as a setup, but of the target kind, so the result is
            // InvalidSetup rather than FileOpenFailed.
            Assert.Equal(GscSetupImportResult.InvalidSetup, controller.LoadGscSetupFile(target));

            File.WriteAllText(target, "not a setup");
            // Plain text that cannot be read as a setup gives FileOpenFailed; the temp file is
            // deleted only if every assert before it passed.
            Assert.Equal(GscSetupImportResult.FileOpenFailed, controller.LoadGscSetupFile(target));
            File.Delete(target);
        }

        [Fact]
        public void Convert_CarriesValuesIntoTheSavedSetup()
        {
            var m = Migration.OfShipped;
            Assert.Equal("3", m.Value("/System/IO/Inputs/0000/Pin"));
            Assert.Equal("Window contact", m.Value("/System/IO/Inputs/0001/Name"));
            Assert.Equal("500", m.Value("/System/IO/Outputs/0000/Pulse"));
            Assert.Equal("1080", m.Value("/System/TimeRanges/TimeRanges/0000/End"));
        }

        [Fact]
        public void Convert_LogsAndKeepsAPartNoConverterTakes()
        {
            var m = Migration.OfShipped;
            Assert.StartsWith("Conversion failed", (string)m.LogEntry("Unknown box").Element("Description"));
            // The unconverted part leaves no value in the saved setup but stays in FailedXml,
            // where the SubType value is matched by a Name child element, not an attribute.
            Assert.DoesNotContain(m.Saved.Descendants("Value"), x => x.Value == "Unknown box");
            var failed = m.Controller.ConversionResult.FailedXml.Root.Descendants("Value")
                .Single(x => (string)x.Element("Name") == "SubType");
            Assert.Contains("No Such Device", failed.Value);
        }

        [Fact]
        public void Save_WritesToABareFileNameInTheCurrentFolder()
        {
            var name = Guid.NewGuid() + ".set";
            // A name with no folder is saved to the current working directory; the file is removed
            // after the check.
            Assert.True(Migration.OfShipped.Controller.Save(name));
            Assert.True(File.Exists(name));
            File.Delete(name);
        }

        [Fact]
        public void Convert_RebuildsBothLinksOfANodeWithTheirIntegrity()
        {
            var m = Migration.OfShipped;
            var values = m.Node("/System/IO/Outputs/0000").Elements("Value").ToList();
            var first = values.Single(x => (string)x.Attribute("Name") == "FirstInput");
            var second = values.Single(x => (string)x.Attribute("Name") == "SecondInput");
            // Each link value carries its integrity kind in the Type attribute and the target node
            // path as its text.
            Assert.Equal(("ElleviaLinkGliStrictIntegrity", "/System/IO/Inputs/0000"), ((string)first.Attribute("Type"), first.Value));
            Assert.Equal(("ElleviaLinkGliDeleteLink", "/System/IO/Inputs/0001"), ((string)second.Attribute("Type"), second.Value));
            // No value whose name starts with Temp. may remain in the saved setup.
            Assert.DoesNotContain(m.Saved.Descendants("Value"), x => ((string)x.Attribute("Name")).StartsWith("Temp."));
        }

        [Fact]
        public void Convert_KeepsTheSysadminNodeId()
        {
            var node = Migration.OfShipped.Node("/System/UserList/0000");
            // The sysadmin node keeps this Id, while the input node below must not have the other
            // Id given.
            Assert.Equal("5ad31a00-0000-4000-8000-000000000001", (string)node.Attribute("Id"));
            Assert.NotEqual("7a1d8c2e-0000-4000-8000-00000000a001", (string)Migration.OfShipped.Node("/System/IO/Inputs/0000").Attribute("Id"));
        }

        /// <summary>
        /// Minimal IPluginSettings whose ReadString answers only the name url and always returns 0.
        /// </summary>
        class Settings : IPluginSettings
        {
            public int ReadString(string name, out string value)
            {
                value = name == "url" ? "http://camera" : null;
                return 0;
            }
        }

        [Fact]
        public void PluginSettingsUtils_ReadString_ReturnsTheValue()
        {
            // Settings defines only the out form; the one-argument ReadString tested here must
            // return the value it yields.
            Assert.Equal("http://camera", new Settings().ReadString("url"));
        }

        [Fact]
        public void DecryptPassword_ReadsWhatTheSourceSystemStored()
        {
            var id = Guid.NewGuid();
            // Round trip: Migration.EncryptPassword reproduces the source encryption keyed by the
            // node GUID, and DecryptPassword must recover the text; an empty byte array decrypts
            // to an empty string.
            Assert.Equal("pass word", GscEncryptionHelper.DecryptPassword(Migration.EncryptPassword("pass word", id), id.ToByteArray()));
            Assert.Equal("", GscEncryptionHelper.DecryptPassword(new byte[0], id.ToByteArray()));
        }
    }
}
