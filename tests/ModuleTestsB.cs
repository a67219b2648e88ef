/*
 * Checks the plug-ins that keep their module, all through the shared M instance. The tests cover
 * new subtypes and serials, dummy replacements for modules with no successor, and notes on the
 * Licensed flag. They also cover the parameter rewrites of single plug-ins: COM, barcode, Cam2IP,
 * Telnet commands and SMRP. Note finds a module's note by the value key it names, so each checked
 * key must be noted exactly once in that module.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SetupMigration.Tests
{
    /// <summary>
    /// The plug-ins that keep their module: access control, I/O, interfaces. Their source modules
    /// are 1500-1512 of the shipped setup.
    /// </summary>
    public class ModuleTestsB
    {
        static Migration M { get { return Migration.OfShipped; } }

        /// <summary>The log note of the module on the value at this key.</summary>
        static XElement Note(string module, string key)
        {
            // Matches What texts of the form "Value ./SubType with ..."; Single fails if the key
            // is noted twice or not at all.
            return M.LogEntry(module).Elements("Note").Single(x => ((string)x.Element("What")).StartsWith("Value " + key + " with "));
        }

        [Theory]
        [InlineData("Com port", "gngcom", "gngcom{6C507966-D8FC-11DC-A660-0013770360F3}")]
        [InlineData("Com ATM", "gngcom-atm", "gngcom-atm{C4BC0B88-D901-11DC-A660-0013770360F3}")]
        [InlineData("Barcode", "ScanConnect", "ScanConnectPlugin")]
        [InlineData("Stream reader", "Live Stream Reader", "Live Stream Reader 1  Serial")]
        [InlineData("MIO board", "MIO_84ab", "mio{1}")]
        [InlineData("MIO power", "MIO_POWERGOOD_WATCHDOG_INPUT", "mio{2}")]
        [InlineData("MIO temperature", "MIO_TEMPERATURE", "mio{3}")]
        [InlineData("Remote server", "SMRP", "SMRP 1 Serial")]
        [InlineData("Telnet commands", "Telnet Action Command Interface", "ElleviaTelnetActionCommandPlugin")]
        [InlineData("Screen grabber", "Screen Grabber", "Screen Grabber 1")]
        public void Convert_GivesTheModuleItsNewSubtypeAndSerial(string module, string subType, string serial)
        {
            // EndsWith, since the description begins with a general result sentence before this
            // one.
            Assert.EndsWith("The conversion was successful.", (string)M.LogEntry(module).Element("Description"));
            Assert.Equal(subType, M.ModuleValue(module, "SubType"));
            Assert.Equal(serial, M.ModuleValue(module, "SerialNumber"));
        }

        [Theory]
        [InlineData("ATM net", "ATM-Net-Dummy", "atmnet{1}", "changed to ATM-Net-dummy plugin.")]
        [InlineData("USB alarm box", "IOI43a/ab USB Alarm-I/O-DUMMY", "ioi{1}", "changed to dummy node.")]
        public void Convert_TurnsAModuleWithNoSuccessorIntoADummy(string module, string subType, string serial, string message)
        {
            // Dummy modules end their description with changed to a dummy, and the Info note on
            // ./SubType tells which replacement was used.
            Assert.EndsWith("changed to a dummy.", (string)M.LogEntry(module).Element("Description"));
            Assert.Equal(subType, M.ModuleValue(module, "SubType"));
            Assert.Equal(serial, M.ModuleValue(module, "SerialNumber"));
            Assert.Equal("Info", (string)Note(module, "./SubType").Element("Why"));
            Assert.EndsWith(message, (string)Note(module, "./SubType").Element("Message"));
        }

        [Theory]
        [InlineData("Barcode", "Info")]
        [InlineData("Stream reader", "Useless")]
        [InlineData("Remote server", "Useless")]
        public void Convert_KeepsTheLicensedFlagWithANote(string module, string why)
        {
            // The Why differs per plug-in, Info for Barcode and Useless for the others, while the
            // message start is the same; the flag itself must still be saved.
            var note = Note(module, "./ModuleChannels/0000/Licensed");
            Assert.Equal(why, (string)note.Element("Why"));
            Assert.StartsWith("Unnecessary in ", (string)note.Element("Message"));
            Assert.NotNull(M.ModuleValue(module, "ModuleChannels/0000/Licensed"));
        }

        [Fact]
        public void Com_NotesBothChangesAndComAtmRenamesItsGscComParameters()
        {
            foreach (var module in new[] { "Com port", "Com ATM" })
                Assert.Equal(new[] { "Info", "Info" }, M.LogEntry(module).Elements("Note").Select(x => (string)x.Element("Why")));
            // Com ATM's GscComPort is renamed to ElleviaComPort with its value 2, and the old name
            // is gone.
            Assert.Equal("2", M.ModuleValue("Com ATM", "Params/ElleviaComPort"));
            Assert.Null(M.ModuleValue("Com ATM", "Params/GscComPort"));
        }

        [Fact]
        public void BarcodeReader_AddsEachScannerOnceAndTheScannerDefaults()
        {
            Assert.Equal("9600", M.ModuleValue("Barcode", "Params/Scanner.1.Baud"));
            // Scanner.Count reads 2 while a Scanner.4 entry exists, so scanner entries are not
            // limited to the counted ones.
            Assert.Equal("2", M.ModuleValue("Barcode", "Params/Scanner.Count"));
            Assert.Equal("true", M.ModuleValue("Barcode", "Params/Scanner.4.IsActive"));
            // An empty TerminationChars string is expected, which differs from a missing value,
            // read as null.
            Assert.Equal("", M.ModuleValue("Barcode", "Params/Scanner.1.Ser.TerminationChars"));
            Assert.Equal("13010", M.ModuleValue("Barcode", "Params/TACI.TCPPort"));
            Assert.Equal("{CR}{LF}", M.ModuleValue("Barcode", "Params/TACI.CommandTerminationChars"));
            Assert.Equal("true", M.ModuleValue("Barcode", "Params/Options.SendActionAtRegistration"));
            // The Barcode module's note on ./Description must say it was without a description.
            Assert.Contains("without a description", (string)Note("Barcode", "./Description").Element("Message"));
        }

        [Fact]
        public void Cam2IP_BecomesADummyPlugin()
        {
            Assert.Contains("changed to a dummy.\nThe VIPCam-Cam2IP-VIPCamSpeedDome-Camera Yard camera could not be transfered to ",
                ((string)M.LogEntry("Yard camera").Element("Description")).Replace("\r", ""));
            Assert.Equal("plugin", M.ModuleValue("Yard camera", "Type"));
            // Value names are matched case-sensitively, so the dummy must hold lower-case subtype,
            // category and subcategory next to Type and Host.
            Assert.Contains("not available", M.ModuleValue("Yard camera", "subtype"));
            Assert.Equal(("1", "0"), (M.ModuleValue("Yard camera", "category"), M.ModuleValue("Yard camera", "subcategory")));
            Assert.Equal("10.0.0.7", M.ModuleValue("Yard camera", "Host"));
        }

        [Fact]
        public void TelnetActionCommand_CopiesEachParameterTwiceWithForcedPorts()
        {
            // Each TACI parameter is saved twice, plain and under TACI.GSC; ports and the UDP flag
            // differ between the copies, while Prompt is the same in both.
            Assert.Equal(("13007", "4000"), (M.ModuleValue("Telnet commands", "Params/TACI.TCPPort"), M.ModuleValue("Telnet commands", "Params/TACI.GSC.TCPPort")));
            Assert.Equal(("false", "true"), (M.ModuleValue("Telnet commands", "Params/TACI.UDPEnabled"), M.ModuleValue("Telnet commands", "Params/TACI.GSC.UDPEnabled")));
            Assert.Equal(("ready", "ready"), (M.ModuleValue("Telnet commands", "Params/TACI.Prompt"), M.ModuleValue("Telnet commands", "Params/TACI.GSC.Prompt")));
            // The source's un-prefixed TCPPort is not kept under Params.
            Assert.Null(M.ModuleValue("Telnet commands", "Params/TCPPort"));
        }

        [Fact]
        public void SMRP_ClearsPasswordsAndAddsServers41To128()
        {
            // The hostname is kept while the password is saved empty.
            Assert.Equal(("srv1", ""), (M.ModuleValue("Remote server", "Params/Server001_Hostname"), M.ModuleValue("Remote server", "Params/Server001_Password")));
            // Servers 41 to 128 are read at module level, not under Params, with empty values; 40
            // and 129 read null, bounding the added range.
            Assert.Equal(("", ""), (M.ModuleValue("Remote server", "Server041_Alias"), M.ModuleValue("Remote server", "Server128_Username")));
            Assert.Null(M.ModuleValue("Remote server", "Server040_Alias"));
            Assert.Null(M.ModuleValue("Remote server", "Server129_Alias"));
        }
    }
}
