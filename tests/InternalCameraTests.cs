/*
 * Checks how the shipped internal cameras become plug-in modules. Each two-channel camera yields
 * two modules, each named with a channel suffix, holding the decrypted and re-encoded password,
 * only its own channel as 0000, and the connection values from the row. A single-channel camera
 * keeps its plain name. The theory first confirms that the shipped password bytes equal
 * Migration.EncryptPassword for the node's GUID, which ties the expected password to the source
 * data.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ALVEZO.Ellevia.Wrapper.DBI;
using Xunit;

namespace SetupMigration.Tests
{
    public class InternalCameraTests
    {
        /// <summary>The saved paths, in order, of the modules whose module name begins with this text.</summary>
        static string[] ModulePaths(string name)
        {
            // Prefix match, so "Axis encoder" finds both "Axis encoder-1" and "Axis encoder-2";
            // paths come in saved order.
            return Migration.OfShipped.ModulePaths(x => x.StartsWith(name));
        }

        [Theory]
        [InlineData("3000", "Axis encoder", "axis pw", "#Universal HTTP IPC", "stream.storage.SnapshotUri=http://10.0.30.0/mjpg/video.mjpg?camera={n}")]
        [InlineData("3001", "Arecont dome", "arecont pw", "#ArecontVision IPC", "connection.host=10.0.30.1;connection.port=80;stream.storage.channelnumber={n};image.01_Lighting50Hz=false")]
        [InlineData("3002", "IQ camera", "iq pw", "#Universal HTTP IPC", "stream.storage.SnapshotUri=http://10.0.30.2/now.jpg?snap=spush;stream.storage.channelnumber={n}")]
        [InlineData("3003", "JVC camera", "jvc pw", "#Universal HTTP IPC", "stream.storage.SnapshotUri=http://10.0.30.3/api/video?framerate=30;stream.storage.channelnumber={n}")]
        [InlineData("3004", "Sony camera", "sony pw", "#Sony IPC", "connection.host=10.0.30.4;stream.storage.channelnumber={n}")]
        public void Convert_WritesOnePluginPerChannelWithTheDecryptedPassword(string node, string name, string password, string description, string connection)
        {
            // The shipped bytes are the password as the source system stores it for this node.
            var id = Guid.Parse("1c0a0000-0000-4000-8000-00000000" + node);
            // The source file is read raw, before conversion; the node's GUID ends in its number,
            // e.g. 3000 gives a last group of 000000003000.
            var source = XDocument.Load(Migration.Shipped).Descendants("Node").Single(x => (string)x.Attribute("Id") == id.ToString());
            // Compared as hex text, so a mismatch shows which bytes differ.
            Assert.Equal(BitConverter.ToString(Migration.EncryptPassword(password, id)), source.Elements("Value").Single(x => (string)x.Attribute("Name") == "password").Value);

            var m = Migration.OfShipped;
            var paths = ModulePaths(name);
            // Every camera in this table has two channels, hence exactly two modules.
            Assert.Equal(2, paths.Length);
            for (var n = 1; n <= 2; n++)
            {
                var path = paths[n - 1];
                // Relies on the paths coming in channel order, so the first path must be name-1.
                Assert.Equal(name + "-" + n, m.Value(path + "/modulename"));
                Assert.Equal(BitConverter.ToString(DBIHelperFunctions.EncodePluginPassword(password)), m.Value(path + "/Params/connection.passEnc"));
                Assert.Equal(("plugin", description, "admin"), (m.Value(path + "/type"), m.Value(path + "/description"), m.Value(path + "/Params/connection.user")));
                // Each module holds only its own channel, as channel 0000.
                Assert.Equal((n.ToString(), "0"), (m.Value(path + "/Params/__gsc__Zoom"), m.Value(path + "/modulechannels/0000/id")));
                // Replaces {n} with the channel number, splits entries at ';' and each one at its
                // first '=' only, so values with '=' in a query string stay whole; for 3002 and n
                // = 2, stream.storage.channelnumber must be 2.
                foreach (var pair in connection.Replace("{n}", n.ToString()).Split(';').Select(x => x.Split('=', 2)))
                    Assert.Equal(pair[1], m.Value(path + "/Params/" + pair[0]));
            }
        }

        [Fact]
        public void Convert_KeepsTheNameOfASingleChannelCamera()
        {
            // Assert.Single returns the one path and fails if the prefix matches several modules.
            var path = Assert.Single(ModulePaths("Axis camera"));
            Assert.Equal("Axis camera", Migration.OfShipped.Value(path + "/modulename"));
            Assert.Equal("http://10.0.30.5/mjpg/video.mjpg", Migration.OfShipped.Value(path + "/Params/stream.storage.SnapshotUri"));
        }
    }
}
