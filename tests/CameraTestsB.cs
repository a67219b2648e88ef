/*
 * Checks the plug-in camera conversions on named modules of the shipped setup. Each row gives the
 * module, the expected subtype prefix, one rewritten connection parameter with its value, and the
 * expected Why of the note on the kept x.legacy parameter. Every module must also keep user
 * viewer, encode pass1 with the same encoder the test calls, and log success, except the ACTi
 * camera, which becomes a dummy. Two facts cover the HTTP kiosk's live address and the numbered
 * serials of two Axis modules.
 */
using System;
using System.Linq;
using ALVEZO.Ellevia.Wrapper.DBI;
using Xunit;

namespace SetupMigration.Tests
{
    /// <summary>
    /// The IP camera plug-ins that rename a camera's connection parameters and encode its password,
    /// run on the shipped setup's modules 2500.. (each has user "viewer", password "pass1" and an
    /// unknown parameter x.legacy).
    /// </summary>
    public class CameraTestsB
    {
        [Theory]
        [InlineData("025 Arecont yard", "ArecontVision IPC", "connection.host", "10.0.0.25", "Info")]
        [InlineData("026 Axis gate", "Axis IPC", "connection.host", "10.0.0.26", "Info")]
        [InlineData("030 SI-Cam lobby", "Universal HTTP IPC", "stream.storage.SnapshotUri", "http://10.0.0.30/mjpg/video.mjpg", "Info")]
        [InlineData("031 E2 dock", "E2 IPC", "connection.host", "10.0.0.31", "Info")]
        [InlineData("032 AxisJpg roof", "Universal HTTP IPC", "stream.storage.SnapshotUri", "http://10.0.0.32/mjpg/video.mjpg", "Info")]
        [InlineData("035 ACTi door", "ACTiIPC not available at", "connection.host", "10.0.0.35", "Info")]
        [InlineData("042 Bosch stairs", "Universal HTTP IPC", "stream.storage.SnapshotUri", "http://10.0.0.42/snap.jpg?JpegSize=XL&JpegQuality=21", "Info")]
        [InlineData("045 E3 garage", "E3 IPC", "system.TvSystem", "", "Info")]
        [InlineData("052 ProCash atm", "Procash 8000 IPC", "connection.host", "10.0.0.52", null)]
        [InlineData("057 HTTP kiosk", "Universal HTTP IPC", "stream.storage.SnapshotUri", "http://10.0.0.57/snap.jpg", "Info")]
        [InlineData("058 RTSP lane", "Universal RTSP IPC", "connection.Storage.IP", "10.0.0.58/live", "Obsolete")]
        public void Convert_RenamesConnectionAndEncodesPassword(string name, string subType, string key, string value, string note)
        {
            var m = Migration.OfShipped;
            // StartsWith covers dummy subtypes such as "ACTiIPC not available at", whose tail is
            // not fixed here.
            Assert.StartsWith(subType, m.ModuleValue(name, "SubType"));
            // The key differs per plug-in: a host for most, a snapshot URI for HTTP ones, and for
            // the E3 row an empty TvSystem value, which must be present and not null.
            Assert.Equal(value, m.ModuleValue(name, "Params/" + key));
            Assert.Equal("viewer", m.ModuleValue(name, "Params/connection.user"));
            Assert.Equal(BitConverter.ToString(DBIHelperFunctions.EncodePluginPassword("pass1")), m.ModuleValue(name, "Params/connection.passEnc"));
            // The unknown source parameter is kept under the __gsc__ prefix with its value old
            // unchanged.
            Assert.Equal("old", m.ModuleValue(name, "Params/__gsc__x.legacy"));

            var log = m.LogEntry(name);
            // Selects the Why of any note naming __gsc__x.legacy; SingleOrDefault yields null when
            // none exists, which the ProCash row expects, and fails if there are two.
            Assert.Equal(note, log.Elements("Note").Where(x => x.Element("What").Value.Contains("__gsc__x.legacy")).Select(x => x.Element("Why").Value).SingleOrDefault());
            // Only the ACTi camera, which the new system can't show, becomes a dummy.
            Assert.Contains(name.StartsWith("035") ? "changed to a dummy" : "The conversion was successful", log.Element("Description").Value);
        }

        [Fact]
        public void UniversalHTTP_MapsTheLiveAddress()
        {
            // The live address is a separate value from the storage snapshot URI checked in the
            // theory, saved under stream.live.SnapshotURI.
            Assert.Equal("http://10.0.0.57/live.jpg", Migration.OfShipped.ModuleValue("057 HTTP kiosk", "Params/stream.live.SnapshotURI"));
        }

        [Fact]
        public void Convert_NumbersSerialsPerTypeAndSubType()
        {
            // Both modules share type and subtype, so their serials run 1 and 2; Assert.Equal
            // compares the two sequences element by element.
            Assert.Equal(new[] { "Axis IPC 1", "Axis IPC 2" }, new[] { "026 Axis gate", "026 Axis hall" }.Select(x => Migration.OfShipped.ModuleValue(x, "SerialNumber")));
        }
    }
}
