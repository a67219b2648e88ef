/*
 * Checks, on the shipped setup converted once through Migration.OfShipped, that action strings in
 * behavioural rules, blocking filters and events are saved without their Comment parameter, each
 * removal adding an Info note to the owning module's log entry. A second test covers event archive
 * levels and the note left on a level above three.
 */
using System.Linq;
using Xunit;

namespace SetupMigration.Tests
{
    public class ActionTests
    {
        /// <summary>The saved action string at path is the source one without its Comment, and the
        /// module's log entry has the Info note naming the Comment.</summary>
        static void AssertTranslated(string module, string path, string action, string comment)
        {
            var m = Migration.OfShipped;
            Assert.Equal(action, m.Value(path));
            // Picks the one note whose What text contains the translated action; Single fails if
            // none or several match, so each action must be named by exactly one note of its
            // module.
            var note = m.LogEntry(module).Elements("Note").Single(x => ((string)x.Element("What")).Contains(action));
            Assert.Equal("Info", (string)note.Element("Why"));
            Assert.Equal("Parameter Comment (" + comment + ") removed from action string.", (string)note.Element("Message"));
        }

        [Fact]
        public void Convert_TranslatesActionStringsWithoutTheirComment()
        {
            // Door rule is used twice, for its trigger and its reaction, so that module's log
            // holds at least two such notes, told apart by the action text.
            AssertTranslated("Door rule", "/System/BehaviouralRules/0000/Trigger/0000/Value", "@ InputOn(Input: 3)", "door");
            AssertTranslated("Door rule", "/System/BehaviouralRules/0000/Reactions/0000/Value", "@ OutputOn(Output: 1)", "siren");
            AssertTranslated("Night filter", "/System/BlockingFilters/0000/FilterActions/0000/Value", "@ Alarm(Camera: 2)", "cam");
            AssertTranslated("Door event", "/System/Events/0000/OnStart/0000/Value", "@ Record(Camera: 1)", "rec");

            // Without a Comment the translation comes with no note.
            Assert.Equal("@ TimeStart(Range: \"nuit d’été\")", Migration.OfShipped.Value("/System/BlockingFilters/0000/ActivateBy/0000/Value"));
            // Night filter's one note is the FilterActions note for "@ Alarm(Camera: 2)" checked
            // above, so the comment-less ActivateBy string added none.
            Assert.Single(Migration.OfShipped.LogEntry("Night filter").Elements("Note"));
        }

        [Fact]
        public void Events_KeepsArchiveLevelsUpToThreeAndLowersHigherOnes()
        {
            var m = Migration.OfShipped;
            Assert.Equal("2", m.Value("/System/Events/0000/ArchiveLevel"));
            Assert.Equal("4", m.Value("/System/Events/0001/ArchiveLevel"));
            // Event 0001 is saved with 4, and the Yard event log entry must hold exactly one note,
            // on that value.
            var note = m.LogEntry("Yard event").Elements("Note").Single();
            Assert.Equal(("Value ./ArchiveLevel with 4", "Info"), ((string)note.Element("What"), (string)note.Element("Why")));
            Assert.StartsWith("Archive level 4 and 5 not supported", (string)note.Element("Message"));
        }
    }
}
