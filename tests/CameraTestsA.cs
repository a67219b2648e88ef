/*
 * Checks the conversion of the shipped IP camera modules 2000-2010. For each row it reads the
 * saved subtype, host, encoded password and the kept unknown parameter, then the single note on
 * that parameter and the log description, which differs for cameras turned into dummies. A last
 * test checks that cameras sharing type and subtype get numbered serials. Every test reads the one
 * shared conversion through Value, which finds a module by its name.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ALVEZO.Ellevia.Wrapper.DBI;
using Xunit;

namespace SetupMigration.Tests
{
    /// <summary>
    /// The IP camera converters that rewrite a camera's connection and encode its password, on the
    /// shipped setup's modules 2000-2010 ("Camera 2000", ...: host camN.local, password pwN, an
    /// unknown parameter tilt = N).
    /// </summary>
    public class CameraTestsA
    {
        /// <summary>
        /// Searches all descendants of the module node, so a value is found under Params or deeper;
        /// Single requires exactly one value of that name in the module.
        /// </summary>
        static XElement Value(int camera, string name)
        {
            return Migration.OfShipped.Node(Migration.OfShipped.ModulePath("Camera " + camera))
                .Descendants("Value").Single(x => (string)x.Attribute("Name") == name);
        }

        [Theory]
        [InlineData(2000, "EcoLine IPC", "Info", false)]
        [InlineData(2001, "Sony IPC", "Info", false)]
        [InlineData(2002, "Dynacolor Plugin not available at", "Info", true)]
        [InlineData(2003, "Sanyo Plugin not available at", "Obsolete", true)]
        [InlineData(2004, "Panasonic Plugin not available at", "Obsolete", true)]
        [InlineData(2005, "TopLine IPC", "Info", false)]
        [InlineData(2006, "Basler IPC", "Obsolete", false)]
        [InlineData(2007, "Panasonic Ex IPC", "Info", false)]
        [InlineData(2008, "Siqura Plugin not available at", "Info", true)]
        [InlineData(2009, "Samsung IPC", "Info", false)]
        public void Convert_RewritesTheConnectionAndEncodesThePassword(int camera, string subType, string why, bool dummy)
        {
            // StartsWith lets a dummy subtype such as "Dynacolor Plugin not available at" carry
            // text after the checked prefix.
            Assert.StartsWith(subType, Value(camera, "SubType").Value);
            Assert.Equal("cam" + camera + ".local", Value(camera, "connection.host").Value);
            var pass = Value(camera, "connection.passEnc");
            // The expected bytes come from the same encoder applied to "pw" plus the camera
            // number, compared as the hyphenated hex text BitConverter.ToString produces, together
            // with the ElleviaBytes type attribute.
            Assert.Equal(("ElleviaBytes", BitConverter.ToString(DBIHelperFunctions.EncodePluginPassword("pw" + camera))),
                ((string)pass.Attribute("Type"), pass.Value));
            // The unknown source parameter tilt is kept under the prefixed name __gsc__tilt with
            // its value N.
            Assert.Equal(camera.ToString(), Value(camera, "__gsc__tilt").Value);

            var log = Migration.OfShipped.LogEntry("Camera " + camera);
            var note = log.Elements("Note").Single();
            Assert.Equal(("Value ./Params/__gsc__tilt with " + camera, why), ((string)note.Element("What"), (string)note.Element("Why")));
            // The two sentences are joined without a space; the dummy flag chooses which second
            // sentence the description must start with.
            Assert.StartsWith("Conversion succeeded." + (dummy ? "The device is not available any more" : "The conversion was successful."),
                (string)log.Element("Description"));
        }

        [Fact]
        public void Convert_NumbersTheSerialsOfCamerasOfOneTypeAndSubtype()
        {
            // Modules 2009 and 2010 share type and subtype, so their serials are the subtype
            // followed by the running numbers 1 and 2.
            Assert.Equal(("Samsung IPC 1", "Samsung IPC 2"), (Value(2009, "SerialNumber").Value, Value(2010, "SerialNumber").Value));
        }
    }
}
