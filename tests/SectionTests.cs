/*
 * Checks the software and system section converters: copy-only sections carried over, and
 * per-section rewrites of ports, ring values, archive levels, media channel flags and user
 * passwords, together with their log notes. AssertSaved compares path=value strings as one array,
 * so a failure shows every path at once, and Notes flattens a log entry's notes into What | Why |
 * Message lines for Contains and StartsWith checks.
 */
using System.Linq;
using ALVEZO.Ellevia.Wrapper.DBI;
using Xunit;

namespace SetupMigration.Tests
{
    /// <summary>The software and system section plug-ins, on their sections of the shipped setup.</summary>
    public class SectionTests
    {
        static Migration M { get { return Migration.OfShipped; } }

        /// <summary>The notes of a part's log entry, each as "What | Why | Message".</summary>
        static string[] Notes(string identifier)
        {
            // Each note must have What, Why and Message elements, or the lookup throws.
            return M.LogEntry(identifier).Elements("Note")
                .Select(x => x.Element("What").Value + " | " + x.Element("Why").Value + " | " + x.Element("Message").Value).ToArray();
        }

        /// <summary>Checks saved values, each given as "path=value".</summary>
        static void AssertSaved(params string[] expected)
        {
            // Rebuilds each entry from its own path plus the saved value:
            // "/System/Alarms/0000/Priority=2" keeps "/System/Alarms/0000/Priority=" and appends
            // M.Value of that path, so a missing value gives the path and '=' with nothing after.
            Assert.Equal(expected, expected.Select(x => x.Remove(x.IndexOf('=') + 1) + M.Value(x.Remove(x.IndexOf('=')))));
        }

        [Fact]
        public void CopyOnlySections_AreCarriedIntoTheSavedSetup()
        {
            AssertSaved("/Software/Clients/Quarizo/0000/Host=10.0.0.5", "/Software/Clients/NVR/NPR/0000/Host=10.0.0.6",
                "/System/ServerList/0000/Address=10.0.0.2", "/System/Alarms/0000/Priority=2",
                "/System/AutoBackup/Destinations/0000/Path=//nas/backup", "/System/AutoBackup/Schedules/0000/Start=120");
        }

        [Fact]
        public void AlarmPushConnections_SetsTheCorePortAndNotesThePassword()
        {
            // The port is saved as 13020 while the password bytes stay as they were, with a Failed
            // note asking to reenter it.
            Assert.Equal("13020", M.Value("/System/AlarmPushConnections/0000/Port"));
            Assert.Equal("01-02-03-04", M.Value("/System/AlarmPushConnections/0000/Password"));
            Assert.Contains("Value ./Password with 01-02-03-04 | Failed | Password cannot be converted. Reenter password in G-Set.", Notes("Control room push"));
        }

        [Fact]
        public void AutoBackupSources_ClearTheRingBitsOfLevels4And5()
        {
            Assert.Equal("7", M.Value("/System/AutoBackup/Sources/0000/Ring"));
            // Assert.Single requires exactly one note for this part, and its start is fixed.
            Assert.StartsWith("Value ./Ring with 7 | Useless | Archive level 4 and 5 not supported in ", Assert.Single(Notes("Camera archive")));
        }

        [Fact]
        public void Database_NotesArchiveLevels3And4Only()
        {
            Assert.Equal(new[] { "Value ./Level3 with 300 | Useless | Achive level removed in ", "Value ./Level4 with 400 | Useless | Achive level removed in " },
                Notes("Main database").Select(x => x.Substring(0, x.LastIndexOf(' ') + 1)));
            // The note does not remove the value: Level4 is still saved as 400.
            Assert.Equal("400", M.Value("/System/RingBuffers/0000/Level4"));
        }

        [Fact]
        public void MediaChannels_ClearBit0OfTaskFlagsAndMapTheComSubtypesOnly()
        {
            // Only Mpeg4CCTV (5) is turned into H264 (6); other transcodings stay.
            AssertSaved("/System/MediaChannels/0000/taskFlags=6", "/System/MediaChannels/0000/Subtype=gngcom",
                "/System/MediaChannels/0001/Subtype=gngcom-atm",
                "/System/MediaChannels/0002/Subtype=gscvideo", "/System/MediaChannels/0000/TranscodeTo=6", "/System/MediaChannels/0001/TranscodeTo=4");
        }

        [Fact]
        public void UserList_ResetsTheAdminPasswordAndClearsRight32()
        {
            // A user without the admin bit keeps the old password, with a note.
            AssertSaved("/System/UserList/0000/Password=" + DBIHelperFunctions.InternalEncodeString("masterkey", null), "/System/UserList/0000/UserRights=1",
                "/System/UserList/0001/Password=op", "/System/UserList/0001/UserRights=2");
            // The note quotes the old password op and marks it Failed.
            Assert.Contains("Value ./Password with op | Failed | Password cannot be converted, user unable to login until reentering of password in G-Set.", Notes("operator"));
        }
    }
}
