/*
 * Checks module plug-ins that rename subtype and serial: each row must log plain success with
 * exactly one Useless note on channel 0000's Licensed flag, and the flag is still saved as true. A
 * second theory checks renamed parameters in the saved module: the old name absent, the new one
 * holding the value.
 */
using System.Linq;
using Xunit;

namespace SetupMigration.Tests
{
    public class ModuleTestsA
    {
        [Theory]
        [InlineData("Huth gate", "HUTH", null)]
        [InlineData("Inform desk", "ACS Inform", "ACS Inform")]
        [InlineData("GBF streamer", "GBF Streamer", "GBF Streamer 1")]
        [InlineData("Event journal", "Journal", "ElleviaJournalSerial")]
        [InlineData("Garny door", "ACS Garny", "ACS Garny")]
        [InlineData("Keba door", "ACS Keba Passador", "ACS Keba Passador")]
        [InlineData("Back channel", "Audio Back Channel", "{ABC Audio Back Channel}")]
        [InlineData("Channel simulator", "Media Channel Simulator", null)]
        [InlineData("Parking gate", "Skidata2GB", "Skidata2GBSerial")]
        public void Convert_RenamesSubtypeAndSerialAndNotesLicensedFlags(string module, string subType, string serial)
        {
            // A null serial means the saved module has no SerialNumber value at all.
            Assert.Equal((subType, serial), (Migration.OfShipped.ModuleValue(module, "SubType"), Migration.OfShipped.ModuleValue(module, "SerialNumber")));
            var entry = Migration.OfShipped.LogEntry(module);
            Assert.Equal("Conversion succeeded.The conversion was successful.", (string)entry.Element("Description"));
            // Single means these converters leave no note other than the one on the Licensed flag.
            var note = entry.Elements("Note").Single();
            Assert.Equal(("Value ./ModuleChannels/0000/Licensed with True", "Useless"), ((string)note.Element("What"), (string)note.Element("Why")));
            Assert.StartsWith("Unnecessary in ", (string)note.Element("Message"));
            Assert.Equal("true", Migration.OfShipped.ModuleValue(module, "ModuleChannels/0000/Licensed"));
        }

        [Theory]
        [InlineData("Huth gate", "Terminal.08.Extended.Systemtime", "Terminal.08.Extended.Systemtim", "true")]
        [InlineData("Back channel", "Gsc channel", "Ellevia channel", "2")]
        [InlineData("Back channel", "Gsc user name", "Ellevia user name", "audio")]
        public void Convert_RenamesParams(string module, string oldName, string newName, string value)
        {
            // The tuple is (old, new): the old name must read null and the new one must carry the
            // value.
            Assert.Equal((null, value), (Migration.OfShipped.ModuleValue(module, "Params/" + oldName), Migration.OfShipped.ModuleValue(module, "Params/" + newName)));
        }
    }
}
