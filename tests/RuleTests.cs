/*
 * Calls the form's non-public helpers directly and checks rules that cross pages. For GetTagInfo
 * and DeleteRepeatUID the argument array is read after Invoke, because MethodInfo.Invoke copies
 * ref results back into it. ScanModeBytes reads the 11 scan-mode bytes straight from the reader.
 * Restart stops and starts scan mode, then leaves and re-enters the page so the form shows those
 * bytes in its controls again. ParseModeAfter reads the form's Get_ParseMode byte after a
 * reader-information call.
 */
using System.Windows.Forms;
using Xunit;

namespace HFReaderDemo.Tests
{
    public class RuleTests : FormTest
    {
        [Fact]
        public void OptionFlagsFollowAddressModeWriteTypeAndBlockSize()
        {
            // In address mode, write type "B " adds 0x08. Block size 8 adds 0x04 only when the
            // third argument is true, and block size 4 or type "A " add nothing. Select mode adds
            // 0x01, so 8, "B ", true gives 0x08|0x04|0x01 = 0x0D.
            Assert.Equal(new object[] { (byte)0x00, (byte)0x00, (byte)0x08, (byte)0x04, (byte)0x0C, (byte)0x00 }, new[] {
                Call("GetState"), Call("GetState", "A "), Call("GetState", "B "), Call("GetState", (byte)8, "B ", false),
                Call("GetState", (byte)8, "B ", true), Call("GetState", (byte)4, "A ", true) });
            Click("rbSelectMode");
            Assert.Equal(new object[] { (byte)0x01, (byte)0x09, (byte)0x0D, (byte)0x09 }, new[] {
                Call("GetState"), Call("GetState", "B "), Call("GetState", (byte)8, "B ", true), Call("GetState", (byte)4, "B ", true) });
        }

        private string TagInfo(byte maker, byte other)
        {
            // The last four entries are ref outputs: maker name, block size, block count and write
            // type. Join shows what GetTagInfo wrote into them.
            object[] args = { maker, other, "kept", (byte)1, (byte)2, "kept" };
            typeof(frmHFReaderDemo).GetMethod("GetTagInfo", Hidden).Invoke(F, args);
            return string.Join(",", args);
        }

        [Fact]
        public void TagInfoKnowsEachMakerAndKeepsTheValuesForAnUnknownOne()
        {
            // Every known maker sets all four outputs. Infineon's block count depends on the
            // second byte: 250 for 0xE0 and 58 for the other two values shown.
            Assert.Equal("2,224,STMicroelectronics,4,16,B", TagInfo(2, 0xE0));
            Assert.Equal("4,224,Philips Semiconductors,4,28,B", TagInfo(4, 0xE0));
            Assert.Equal("5,224,Infineon,4,250,B", TagInfo(5, 0xE0));
            Assert.Equal("5,96,Infineon,4,58,B", TagInfo(5, 0x60));
            Assert.Equal("5,1,Infineon,4,58,B", TagInfo(5, 0x01));
            Assert.Equal("7,224,Texas Instruments,4,64,A", TagInfo(7, 0xE0));
            Assert.Equal("8,224,Fujitsu,8,250,A/B", TagInfo(8, 0xE0));
            Assert.Equal("22,224,EM Microelectronic,4,14,A", TagInfo(22, 0xE0));
            // For maker 3 the name becomes empty, while block size 1, block count 2 and "kept"
            // come back unchanged.
            Assert.Equal("3,224,,1,2,kept", TagInfo(3, 0xE0));
        }

        [Fact]
        public void RepeatedUidsAreAddedOnceAndAPartialEntryIsIgnored()
        {
            // The first string lists "00"+UID entries and the second holds UIDs already taken. The
            // repeated T1 is added once, T2 is not added again, and the short "00AB" is dropped,
            // leaving T2 then T1.
            object[] args = { "00" + T1 + "00" + T2 + "00" + T1 + "00AB", "00" + T2 };
            typeof(frmHFReaderDemo).GetMethod("DeleteRepeatUID", Hidden).Invoke(F, args);
            Assert.Equal("00" + T2 + "00" + T1, args[1]);
        }

        private byte[] ScanModeBytes()
        {
            byte address = 0xFF;
            byte[] data = new byte[11];
            ReaderA.StaticClassReaderA.GetScanModeStatus(ref address, data, 3);
            return data;
        }

        private void Restart()
        {
            Click("btnStopScanMode");
            Click("btnStartScanMode");
            Page("tpTestMode");
            Page("tpScanMode");
        }

        [Fact]
        public void ScanModeBytesAreBuiltAndReadBackOntoTheSameChoices()
        {
            Open(3);
            Page("tpScanMode");
            Restart();
            // The bytes read after a restart with the choices as they first stand.
            Assert.Equal(new byte[] { 0x01, 0x00, 0, 0, 0, 0, 0x01, 0, 0x01, 0, 0 }, ScanModeBytes());
            Click("radioButton8");
            Check("rbScanModeWithUID");
            Check("rbScanModeIncludeSpecifyBlock");
            Check("rbScanModeLedFlicker");
            Pick("cbScanModeByteCount", 4);
            Restart();
            // The byte count picked at index 4 appears as the value 4 in the sixth byte.
            Assert.Equal(new byte[] { 0xC1, 0x86, 0, 0, 0, 4 }, new System.ArraySegment<byte>(ScanModeBytes(), 0, 6));
            Assert.Equal("In scan mode", Text("label42"));
            Assert.True(C<RadioButton>("radioButton17").Checked && C<RadioButton>("rbScanModeLedFlicker").Checked);
            Assert.Equal(4, C<ComboBox>("cbScanModeByteCount").SelectedIndex);
            // Each pairing of space mark i and end mark 6−i survives a restart, for indexes 0
            // through 6.
            for (int i = 0; i < 7; i++)
            {
                Pick("cbScanModeSpaceMark", i);
                Pick("cbScanModeEndMark", 6 - i);
                Restart();
                Assert.Equal(new[] { i, 6 - i }, new[] { C<ComboBox>("cbScanModeSpaceMark").SelectedIndex, C<ComboBox>("cbScanModeEndMark").SelectedIndex });
            }
            ((CheckBox)C("checkBScanModeCoustomSpaceMark")).Checked = true;
            Set("tbScanModeCoustomSpaceMark", "35");
            Restart();
            // The custom space mark sets byte 6 to 0x80, and byte 7 holds 35 decimal (0x23). The
            // text "35" is therefore taken as a decimal number.
            Assert.Equal(new byte[] { 0x80, 35 }, new System.ArraySegment<byte>(ScanModeBytes(), 6, 2));
            Assert.True(((CheckBox)C("checkBScanModeCoustomSpaceMark")).Checked);
            Assert.Equal("35", Text("tbScanModeCoustomSpaceMark"));
            Click("btnStopScanMode");
        }

        // Clicks a parse-mode choice and reads the mode byte back from the reader.
        private void ParseModeAfter(string choice, int expected)
        {
            Click(choice);
            Click("btnGetReaderInfo");
            // The field comes back boxed, so the cast must be to byte exactly.
            Assert.Equal(expected, (byte)C<object>("Get_ParseMode"));
        }

        [Fact]
        public void ParseModeChangesOnlyTheBitsOfTheChoiceMade()
        {
            Open(2);
            // Worked example: 0x20, then DPPM adds 0x01 and Modulation100 adds 0x80, giving 0xA1.
            // button1 alone changes nothing. With radioButton1 and baud index 3 it adds 0x0E,
            // giving 0xAF. The last three choices each clear one bit again: 0x8F, 0x8E, then 0x0E.
            ParseModeAfter("radioButton3", 0x20);
            ParseModeAfter("rbParseModeDPPM", 0x21);
            ParseModeAfter("rbModulation100", 0xA1);
            ParseModeAfter("button1", 0xA1);
            Check("radioButton1");
            Pick("comboBox_baud2", 3);
            ParseModeAfter("button1", 0xAF);
            ParseModeAfter("radioButton4", 0x8F);
            ParseModeAfter("rbParseModeWPPM", 0x8E);
            ParseModeAfter("rbModulation10", 0x0E);
        }

        [Fact]
        public void ReturnAndErrorCodesAreDescribedAndUnknownOnesLeftBlank()
        {
            // The return-code helper takes an int and the error-code helper a byte, and the
            // reflection arguments match each type. Unknown codes such as 0x07 and 0x00 return an
            // empty string.
            Assert.Equal("Success", Call("HFReader000GetReturnCodeDesc", 0x00));
            Assert.Equal("More tags than one inventory scan time could read", Call("HFReader000GetReturnCodeDesc", 0x0B));
            Assert.Equal("Invalid port", Call("HFReader000GetReturnCodeDesc", 0x38));
            Assert.Equal("", Call("HFReader000GetReturnCodeDesc", 0x07));
            Assert.Equal("Option not supported", Call("HFReader000GetErrorCodeDesc", (byte)0x03));
            Assert.Equal("Block not locked", Call("HFReader000GetErrorCodeDesc", (byte)0x14));
            Assert.Equal("", Call("HFReader000GetErrorCodeDesc", (byte)0x00));
        }

        [Fact]
        public void MultipleBlockReadsPastTheirCountLimitAreStoppedBeforeSending()
        {
            Open(1);
            Click("btnNewInventoryScanNoAFI");
            Answer = DialogResult.OK;
            foreach (string uid in new[] { T2, T3 })
            {
                Pick("cbUIDListforInfo", uid);
                Click("btnGetSystemInfo");
                // T2 allows 28 blocks and T3 15. Picking end index limit+1 from begin 1 asks for
                // limit+1 blocks (for example 1 to 29 is 29 blocks), which is refused with a
                // message box.
                int limit = uid == T2 ? 28 : 15;
                Pick("cbBeginBlok", 1);
                Pick("cbEndBlockNum", limit + 1);
                string log = Log;
                Click("btnReadMultiBlock");
                TakeBoxes("Block Count Can't Over " + limit);
                // The log is unchanged, which shows the refused read sent nothing to the reader.
                Assert.Equal(log, Log);
                Pick("cbEndBlockNum", limit);
                Click("btnReadMultiBlock");
                Assert.Equal(limit, SubFormRows().Length);
            }
            // An end block before the begin block gives "Block Number Error".
            Pick("cbEndBlockNum", 0);
            Click("btnReadMultiBlock");
            TakeBoxes("Block Number Error");
        }
    }
}
