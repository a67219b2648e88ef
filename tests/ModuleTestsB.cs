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

        /// <summary>The saved value at a path under the converted module of this name, or null.</summary>
        static string Value(string module, string path)
        {
            return M.Value(M.ModulePath(module) + "/" + path);
        }

        /// <summary>The log note of the module on the value at this key.</summary>
        static XElement Note(string module, string key)
        {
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
            Assert.EndsWith("The conversion was successful.", (string)M.LogEntry(module).Element("Description"));
            Assert.Equal(subType, Value(module, "SubType"));
            Assert.Equal(serial, Value(module, "SerialNumber"));
        }

        [Theory]
        [InlineData("ATM net", "ATM-Net-Dummy", "atmnet{1}", "changed to ATM-Net-dummy plugin.")]
        [InlineData("USB alarm box", "IOI43a/ab USB Alarm-I/O-DUMMY", "ioi{1}", "changed to dummy node.")]
        public void Convert_TurnsAModuleWithNoSuccessorIntoADummy(string module, string subType, string serial, string message)
        {
            Assert.EndsWith("changed to a dummy.", (string)M.LogEntry(module).Element("Description"));
            Assert.Equal(subType, Value(module, "SubType"));
            Assert.Equal(serial, Value(module, "SerialNumber"));
            Assert.Equal("Info", (string)Note(module, "./SubType").Element("Why"));
            Assert.EndsWith(message, (string)Note(module, "./SubType").Element("Message"));
        }

        [Theory]
        [InlineData("Barcode", "Info")]
        [InlineData("Stream reader", "Useless")]
        [InlineData("Remote server", "Useless")]
        public void Convert_KeepsTheLicensedFlagWithANote(string module, string why)
        {
            var note = Note(module, "./ModuleChannels/0000/Licensed");
            Assert.Equal((why, "Unnecessary in G-Core"), ((string)note.Element("Why"), (string)note.Element("Message")));
            Assert.NotNull(Value(module, "ModuleChannels/0000/Licensed"));
        }

        [Fact]
        public void Com_NotesBothChangesAndComAtmRenamesItsGscComParameters()
        {
            foreach (var module in new[] { "Com port", "Com ATM" })
                Assert.Equal(new[] { "Info", "Info" }, M.LogEntry(module).Elements("Note").Select(x => (string)x.Element("Why")));
            Assert.Equal("2", Value("Com ATM", "Params/ElleviaComPort"));
            Assert.Null(Value("Com ATM", "Params/GscComPort"));
        }

        [Fact]
        public void BarcodeReader_AddsEachScannerOnceAndTheScannerDefaults()
        {
            Assert.Equal("9600", Value("Barcode", "Params/Scanner.1.Baud"));
            Assert.Equal("2", Value("Barcode", "Params/Scanner.Count"));
            Assert.Equal("true", Value("Barcode", "Params/Scanner.4.IsActive"));
            Assert.Equal("", Value("Barcode", "Params/Scanner.1.Ser.TerminationChars"));
            Assert.Equal("13010", Value("Barcode", "Params/TACI.TCPPort"));
            Assert.Equal("{CR}{LF}", Value("Barcode", "Params/TACI.CommandTerminationChars"));
            Assert.Equal("true", Value("Barcode", "Params/Options.SendActionAtRegistration"));
            Assert.Contains("without a description", (string)Note("Barcode", "./Description").Element("Message"));
        }

        [Fact]
        public void Cam2IP_BecomesADummyPlugin()
        {
            Assert.EndsWith("changed to a dummy.\nThe VIPCam-Cam2IP-VIPCamSpeedDome-Camera Yard camera could not be transfered to G-Core! Check Settings!",
                ((string)M.LogEntry("Yard camera").Element("Description")).Replace("\r", ""));
            Assert.Equal("plugin", Value("Yard camera", "Type"));
            Assert.Contains("not available", Value("Yard camera", "subtype"));
            Assert.Equal(("1", "0"), (Value("Yard camera", "category"), Value("Yard camera", "subcategory")));
            Assert.Equal("10.0.0.7", Value("Yard camera", "Host"));
        }

        [Fact]
        public void TelnetActionCommand_CopiesEachParameterTwiceWithForcedPorts()
        {
            Assert.Equal(("13007", "4000"), (Value("Telnet commands", "Params/TACI.TCPPort"), Value("Telnet commands", "Params/TACI.GSC.TCPPort")));
            Assert.Equal(("false", "true"), (Value("Telnet commands", "Params/TACI.UDPEnabled"), Value("Telnet commands", "Params/TACI.GSC.UDPEnabled")));
            Assert.Equal(("ready", "ready"), (Value("Telnet commands", "Params/TACI.Prompt"), Value("Telnet commands", "Params/TACI.GSC.Prompt")));
            Assert.Null(Value("Telnet commands", "Params/TCPPort"));
        }

        [Fact]
        public void SMRP_ClearsPasswordsAndAddsServers41To128()
        {
            Assert.Equal(("srv1", ""), (Value("Remote server", "Params/Server001_Hostname"), Value("Remote server", "Params/Server001_Password")));
            Assert.Equal(("", ""), (Value("Remote server", "Server041_Alias"), Value("Remote server", "Server128_Username")));
            Assert.Null(Value("Remote server", "Server040_Alias"));
            Assert.Null(Value("Remote server", "Server129_Alias"));
        }
    }
}
