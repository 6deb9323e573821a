/*
 * Covers the Reader Parameters page. The facts open and close ports and read the reader
 * information. They set and read back the address, scan time, relay and outputs, antenna, access
 * time, receive channel, RF state, parse mode and power. Before any port is open the form shows
 * only two tab pages. A successful open adds four more, and closing the last port removes them and
 * disables the groups again. Pages returns the tab texts in order, and ReceiveChannel writes the
 * two channel checkboxes and returns what the reader reports. Some facts write values back at the
 * end, such as baud index 3 (the index Open(1) reports) and power index 39.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HFReaderDemo.Tests
{
    public class ReaderParameterTests : FormTest
    {
        [Fact]
        public void OpenPortFindsTheBaudReadsTheReaderAndBringsInThePages()
        {
            Assert.Equal(new[] { "Reader Parameters", "ISO15693" }, Pages());
            Open(1);
            // Open settles on the working baud itself, which lands the combo at index 3.
            Assert.Equal(3, C<ComboBox>("comboBox_baud2").SelectedIndex);
            Assert.Equal("Mivano_HF_296A", Text("tbReaderInfoType"));
            Assert.Equal("COM1", Panel(1));
            Assert.Equal(new[] { "Reader Parameters", "Test Mode", "Scan Mode", "Custom Block Length", "Transparent", "ISO15693" }, Pages());
            // Opening with "Auto" adds COM2 after COM1, and the status panel switches to the newly
            // opened port.
            Pick("cbComPortList", "Auto");
            Click("btnOpenComPort");
            Assert.Equal(new[] { "COM1", "COM2" }, Items("cbAlreadyOpenedPortList"));
            Assert.Equal("COM2", Panel(1));
            Assert.Contains("Get Reader Information: Success", Log);
        }

        private string[] Pages()
        {
            return C<TabControl>("tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
        }

        [Fact]
        public void ClosingOnePortLeavesTheOtherUsableAndTheClosedOneCanReopen()
        {
            Open(0);
            Open(0);
            Pick("cbAlreadyOpenedPortList", "COM1");
            Click("btnCloseComPort");
            // Closing COM1 leaves COM2 in the list, and the reader stays reachable through it.
            Assert.Equal(new[] { "COM2" }, Items("cbAlreadyOpenedPortList"));
            Click("btnGetReaderInfo");
            Assert.Contains("Get Reader Information: Success", Log);
            Open(1);
            // A reopened COM1 is appended after COM2, so the list keeps the order of opening.
            Assert.Equal(new[] { "COM2", "COM1" }, Items("cbAlreadyOpenedPortList"));
            Assert.Contains("Get Reader Information: Success", Log);
            // With no new pick, two closes shut both remaining ports. The reader fields then
            // clear, the address box returns to FF and only two tabs remain.
            Click("btnCloseComPort");
            Click("btnCloseComPort");
            Assert.Empty(Items("cbAlreadyOpenedPortList"));
            Assert.Equal(new[] { "", "FF" }, new[] { Text("tbReaderInfoType"), Text("tbReaderAddr") });
            Assert.Equal(2, C<TabControl>("tabControl1").TabPages.Count);
            Assert.False(Enabled("gbpRelay"));
        }

        [Fact]
        public void ReaderInformationShowsTheReaderAndEnablesItsModelsGroups()
        {
            Assert.False(Enabled("gbpRelay"));
            Open(1);
            Set("tbReaderAddr", "00");
            Click("btnGetReaderInfo");
            Assert.Equal(new[] { "00", "06.10", "Mivano_HF_296A", "ISO/IEC 15693", "10" }, new[] { Text("tbReadInfoAddr"),
                Text("tbReaderInfoVersion"), Text("tbReaderInfoType"), Text("tbReaderInfoProtocol"), Text("tbReaderInfoInventoryScanTime") });
            // The group name is the assertion message, so a failure names the group that stayed
            // disabled.
            foreach (string g in new[] { "gbpsetbaud", "gbpebpsetting", "groupBox9", "groupBox16", "gbpacc", "gbpRelay",
                "gbpOutput", "gbpWriteAddr", "gbpANT", "gbpScanTime", "gbpReceiveChannel" })
                Assert.True(Enabled(g), g);
            Assert.Equal("Output1", Text("label15"));
            Assert.Equal("TX/RX + RXOnly", Text("tbReceiveChannelStatus"));
        }

        [Fact]
        public void WrittenAddressIsTheOneTheReaderAnswersTo()
        {
            Open(4);
            Set("tbAddressToWrite", "A");
            Click("btnWriteAddress");
            // The single digit "A" is written and shown as 0A.
            Assert.Equal("0A", Text("tbReadInfoAddr"));
            Set("tbReaderAddr", "0A");
            Click("btnGetReaderInfo");
            Assert.Contains("Get Reader Information: Success", Log);
            Set("tbReaderAddr", "05");
            // Only the new address 0A answers. Address 05 gets a communication error and leaves
            // the type box empty.
            Click("btnGetReaderInfo");
            Assert.Contains("Get Reader Information: Communication error", Log);
            Assert.Equal("", Text("tbReaderInfoType"));
        }

        [Fact]
        public void WrittenInventoryScanTimeIsReadBack()
        {
            Open(5);
            Pick("cbInventoryScanTimeToWrite", "5");
            Click("btnWriteInventoryScanTime");
            Assert.Equal("5", Text("tbReaderInfoInventoryScanTime"));
        }

        [Fact]
        public void RelayAndOutputsAreSetAndTheInputReadsOutputOneBack()
        {
            Open(1);
            // The input reads "Hight" (spelled as the form shows it) when output 1 is high, and
            // "Low" when only output 2 is high.
            Pick("cbRelayControl", 1);
            Click("btnSetRelay");
            Assert.Contains("Set Realy: Success", Log);
            Pick("cbOutput1Status", 1);
            Click("btnSetOutputStatus");
            Click("btnGetInoutStatus");
            Assert.Equal("Hight", Text("tbInputStatus"));
            Pick("cbOutput1Status", 0);
            Pick("cbOutput2Status", 1);
            Click("btnSetOutputStatus");
            Click("btnGetInoutStatus");
            Assert.Equal("Low", Text("tbInputStatus"));
        }

        [Fact]
        public void AntennaAccessTimeAndReceiveChannelAreSetAndGot()
        {
            Open(3);
            Check("rbANT3");
            Click("bntSetActiveANT");
            Click("btnGetCurrentANT");
            Assert.Equal("ANT3", Text("tbANTCurrentUsed"));
            Pick("cbAccessTimeToSet", 5);
            Click("btnSetAccessTime");
            Click("btnGetAccessTime");
            Assert.Equal("5", Text("tbAccessTimeGetted"));
            // The two checkboxes map to three status strings: RXOnly, TX/RX and both joined by " +
            // ".
            Assert.Equal("RXOnly", ReceiveChannel(false, true));
            Assert.Equal("TX/RX + RXOnly", ReceiveChannel(true, true));
            Assert.Equal("TX/RX", ReceiveChannel(true, false));
        }

        // Sets the receive channel from the two checkboxes and returns what the reader reports back.
        private string ReceiveChannel(bool txRx, bool rxOnly)
        {
            ((CheckBox)C("checkBSetRTXChannel")).Checked = txRx;
            ((CheckBox)C("checkBSetRXChannel")).Checked = rxOnly;
            Click("btnSetReceiveChannel");
            Click("btnGetReceiveChannelStatus");
            return Text("tbReceiveChannelStatus");
        }

        [Fact]
        public void TagCommandsAnswerRfOffUntilTheRfIsOnAgain()
        {
            Open(7);
            // While RF is off, tag commands log "RF field is off". Turning RF on lets the same
            // inventory find T1.
            Click("btnCloseRF");
            Assert.Contains("RF Off: Success", Log);
            Click("btnInventoryNoAFI");
            Assert.Contains("Inventory: RF field is off", Log);
            Click("btnOpenRF");
            Click("btnInventoryNoAFI");
            Assert.Equal(new[] { T1 }, Items("cbUIDListforInfo"));
        }

        [Fact]
        public void ParseModeAccelerationAndBaudAreSetThroughTheParseMode()
        {
            Open(6);
            Click("rbParseModeDPPM");
            Click("rbModulation100");
            Click("radioButton3");
            Click("btnGetReaderInfo");
            // After reading information, each parse-mode choice shows as checked and disabled.
            Assert.True(C<RadioButton>("rbParseModeDPPM").Checked && !Enabled("rbParseModeDPPM"));
            Assert.True(C<RadioButton>("rbModulation100").Checked && !Enabled("rbModulation100"));
            Assert.True(C<RadioButton>("radioButton3").Checked && !Enabled("radioButton3"));
            Check("radioButton1");
            Pick("comboBox_baud2", 1);
            Click("button1");
            // The baud change succeeds, but the next command on the open port fails. The port is
            // closed and opened again, and Open then finds the new baud index 1.
            Assert.Contains("SetParseMode: Success", Log);
            Click("btnGetReaderInfo");
            Assert.Contains("Communication error", Log);
            Click("btnCloseComPort");
            Open(6);
            Assert.Equal(1, C<ComboBox>("comboBox_baud2").SelectedIndex);
            // Writes baud index 3 back, the index Open(1) reports.
            Pick("comboBox_baud2", 3);
            Click("button1");
        }

        [Fact]
        public void PowerIsSetAndGotAndTheAntennaChecked()
        {
            Open(1);
            Pick("comboBox1", 20);
            Click("button4");
            Assert.Contains("SetPwr: Success", Log);
            Pick("comboBox2", 50);
            Click("button5");
            Assert.Contains("SetPwrByValue: Success", Log);
            Click("button6");
            // button6 reports 3 and 20 and shows Label_Alarm; button7 reports a calibrated, normal
            // state.
            Assert.Equal(new[] { "3", "20" }, new[] { Text("textBox2"), Text("textBox3") });
            Assert.True(C("Label_Alarm").Visible);
            Click("button7");
            Assert.Equal(new[] { "Calibrated", "Normal" }, new[] { Text("textBox4"), Text("textBox5") });
            // Writes power index 39 back when the fact ends.
            Pick("comboBox1", 39);
            Click("button4");
        }
    }
}
