/*
 * Exercises the Test Mode, Scan Mode, Custom Block Length and Transparent pages, plus the key
 * filters on hex entry boxes. There is no constructor, so each fact calls Open with its own
 * argument before switching pages; the key-filter fact opens nothing. Send fills a command box,
 * presses its button and returns the response box text. Swallowed raises the protected OnKeyPress
 * of a control and returns e.Handled, which is true when the form rejected the key. Timer-driven
 * pages are advanced by Tick rather than by waiting.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HFReaderDemo.Tests
{
    public class PageTests : FormTest
    {
        [Fact]
        public void TestModeListsTheWholeFieldOnEachTick()
        {
            Open(1);
            Page("tpTestMode");
            Click("btnStartTestMode");
            // Starting test mode enables the timer. One Tick fills the list view with rows of
            // number, maker and UID, and the timer keeps running until Stop.
            Assert.True(C<Timer>("timerTestMode").Enabled);
            Tick("timerTestMode");
            Assert.Equal(new[] { "1 Philips Semiconductors " + T1, "2 Texas Instruments " + T2, "3 Fujitsu " + T3 },
                C<ListView>("lvTestMode").Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text));
            Assert.True(C<Timer>("timerTestMode").Enabled);
            Click("btnStopTestMode");
            Assert.False(C<Timer>("timerTestMode").Enabled);
            Assert.True(Enabled("btnStartTestMode"));
        }

        [Fact]
        public void ScanModeReportsEachTagOnceWithTheChosenMarksAndFormats()
        {
            Open(8);
            Page("tpScanMode");
            Assert.Equal(" 04", Text("textBox1"));
            Click("radioButton7");
            Click("radioButton9");
            Pick("cbScanModeSpaceMark", 2);
            Pick("cbScanModeEndMark", 5);
            Check("rbScanModeWithComAddr");
            Check("rbScanModeWithUID");
            Check("rbScanModeHex");
            Click("btnStartScanMode");
            Assert.Equal("In ScanMode", Text("label42"));
            Tick("timerScanMode");
            // Only the first line is compared. It holds all three tags' records in the chosen hex
            // format, with each record's fields separated by spaces.
            Assert.Equal("00 3B 8A 6B 1C 2D 3E 4F 04 E0 0A 00 3B 11 22 33 44 55 66 07 E0 0A 00 3B A1 B2 C3 D4 E5 F6 08 E0 0A ",
                Text("tbScanModeData").Split('\r', '\n')[0]);
            Tick("timerScanMode");
            // A second tick adds no tag again. Each tag is reported once, and an empty tick
            // appends "No New Data .".
            Assert.EndsWith("No New Data .\r\n", Text("tbScanModeData"));
            // Display off and on only stop and restart the timer; scan mode stays active on the
            // reader.
            Click("btnDisplayOff");
            Assert.False(C<Timer>("timerScanMode").Enabled);
            Click("btnDisplayOn");
            Assert.True(C<Timer>("timerScanMode").Enabled);
            Click("btnCleanScanModeData");
            Assert.Equal("", Text("tbScanModeData"));
            // Leaving and re-entering the page makes the form show the state again. The label now
            // reads "In scan mode", a different casing from after Start, and the earlier radio
            // choices are checked again.
            Page("tpTestMode");
            Page("tpScanMode");
            Assert.Equal("In scan mode", Text("label42"));
            Assert.True(C<RadioButton>("radioButton7").Checked && C<RadioButton>("rbScanModeHex").Checked);
            Click("btnStopScanMode");
            Assert.Equal("No ScanMode", Text("label42"));
            // With this choice, data appears only after button2 is pressed. After button3, ticks
            // again report no new data.
            Click("radioButton13");
            Click("btnStartScanMode");
            Assert.True(Enabled("button2") && Enabled("button3"));
            Tick("timerScanMode");
            Assert.Contains("No New Data", Text("tbScanModeData"));
            Click("button2");
            Assert.Contains("Activate Scanning: Success", Log);
            Click("btnCleanScanModeData");
            Tick("timerScanMode");
            Assert.StartsWith("00 3B 8A", Text("tbScanModeData"));
            Click("button3");
            Click("btnCleanScanModeData");
            Tick("timerScanMode");
            Assert.Contains("No New Data", Text("tbScanModeData"));
            Click("btnStopScanMode");
            Assert.False(C<Timer>("timerScanMode").Enabled);
        }

        [Fact]
        public void CustomBlockLengthShapesTheUserPageReadsAndWrites()
        {
            Open(9);
            Page("tpCoustomDataLen");
            Assert.Equal(" 04", Text("tbUserBlockSizeGet"));
            Pick("cbUserBlockSizeSet", "6");
            // The block size written as 6 reads back as " 06", with a leading space.
            Click("btnSetUserBlockSize");
            Click("btnGetUserBlockSize");
            Assert.Equal(" 06", Text("tbUserBlockSizeGet"));
            Click("btnUserNewInventoryScanNoAFI");
            Assert.Equal(new[] { T1, T2, T3 }, Items("cbUserUidList"));
            // The new scan listed all three tags, so a continue finds none left.
            Click("btnUserContinueInventoryScanNoAFI");
            Assert.Empty(Items("cbUserUidList"));
            Set("tbAFI", "77");
            Click("btnUserNewInventoryScanWithAFI");
            Click("btnUserContinueInventoryScanWithAFI");
            Click("btnUserInventoryWithAFI");
            Assert.Contains("Inventory with AFI: No tag to operate", Log);
            Click("btnUserNewInventoryScanNoAFI");
            Pick("cbUserUidList", T2);
            Pick("cbUserMaxBlockNum", 9);
            Pick("cbUserBlockNumber", 1);
            Set("tbUserDataToWrite", "A1A2A3A4A5A6");
            // An index of -1 clears the selection. The write then shows "Select UID" instead of
            // sending, and the UID is picked again before the real write.
            Pick("cbUserUidList", -1);
            Click("btnUserWriteSingleBlock");
            TakeBoxes("Select UID");
            Pick("cbUserUidList", T2);
            Click("btnUserWriteSingleBlock");
            Assert.Contains("Write: Success", Log);
            Click("btnUserReadSingleBlock");
            // A 6-byte block reads back as 12 hex digits after status 00.
            Assert.Equal("00 A1A2A3A4A5A6", Text("tbUserDataGetted"));
            Pick("cbUserEndBlockNumber", 2);
            Click("btnUserReadMultiBlock");
            // Unwritten blocks 0 and 2 read as twelve zeros, and only block 1 holds the written
            // data.
            Assert.Equal(new[] { "0 00 000000000000", "1 00 A1A2A3A4A5A6", "2 00 000000000000" }, SubFormRows());
            Pick("cbUIDListforInfo", T2);
            Click("btnSelect");
            // User select mode works on the tag selected from the ISO15693 UID list. Reset to
            // Ready at the end releases it.
            Click("rbtnUserSelectMode");
            Click("btnUserReadMultiBlock");
            Assert.Equal("1 00 A1A2A3A4A5A6", SubFormRows()[1]);
            Click("btnResetToReady");
        }

        [Fact]
        public void TransparentCommandsCarryRawRequestsToTheTags()
        {
            Open(1);
            Page("tpTransparent");
            // The read that follows returns DE AD BE EF, the four bytes this write stored, so the
            // two sends must stay in this order.
            Assert.Equal("00 ", Send("tbCmdTramsparentWrite", "FFFFFFFF20 02 21 0A DEADBEEF", "btnTransparentWrite", "tbResponeTramsparentWrite"));
            Assert.Equal("00 DE AD BE EF ", Send("tbCmdTramsparentRead", "04 02 20 0A", "btnTransparentRead", "tbResponeTramsparentRead"));
            // Nine bytes come back: status 00 plus one 8-byte block of T3, all zero.
            Assert.Equal("00 00 00 00 00 00 00 00 00 ", Send("tbCmdTramsparentRead", "0B 22 20 " + T3 + " 00", "btnTransparentRead", "tbResponeTramsparentRead"));
            Assert.Equal("01 01 ", Send("tbCmdTramsparentRead", "02 02 99", "btnTransparentRead", "tbResponeTramsparentRead"));
            // Only the start of the response is checked.
            Assert.StartsWith("00 0F 8A 6B 1C 2D 3E 4F 04 E0 ", Send("tbCmdTransparentSpecifyResponeTime", "0010 01 02 2B",
                "btnTransparentSpecifyResponeTime", "tbResponeTransparentSpecifyResponeTime"));
        }

        private string Send(string box, string command, string button, string response)
        {
            Set(box, command);
            Click(button);
            return Text(response);
        }

        private bool Swallowed(string box, char key)
        {
            // Handled set to true means the handler swallowed the key instead of letting the text
            // box take it.
            KeyPressEventArgs e = new KeyPressEventArgs(key);
            Raise(C(box), "OnKeyPress", e);
            return e.Handled;
        }

        [Fact]
        public void AddressAndCommandBoxesTakeOnlyHexDigits()
        {
            // The address box passes hex digits and backspace but swallows 'g' and space. The
            // command box also lets space through as a byte separator.
            Assert.False(Swallowed("tbReaderAddr", 'a') || Swallowed("tbReaderAddr", '9') || Swallowed("tbReaderAddr", '\b'));
            Assert.True(Swallowed("tbReaderAddr", 'g') && Swallowed("tbReaderAddr", ' '));
            Assert.False(Swallowed("tbCmdTramsparentRead", ' ') || Swallowed("tbCmdTramsparentRead", 'F'));
            Assert.True(Swallowed("tbCmdTramsparentRead", 'x'));
        }
    }
}
