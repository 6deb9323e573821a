/*
 * Drives the ISO15693 page of the demo form as xUnit facts, pressing named controls through the
 * FormTest helpers and asserting on lists, text boxes, the status panel and the log. xUnit builds
 * a new instance for each fact, so the constructor's Open(1) runs before every test. The private
 * SystemInformation helper picks a UID and requests its system information. Later steps such as
 * block picks, write type and block size depend on that call having run for the chosen tag. Facts
 * that change shared reader state put it back: the scan time in a finally block, and the selected
 * tag by Reset to Ready.
 */
using System.Windows.Forms;
using Xunit;

namespace HFReaderDemo.Tests
{
    public class Iso15693Tests : FormTest
    {
        /// <summary>
        /// Runs once per fact, because xUnit creates a fresh test class instance for each one.
        /// </summary>
        public Iso15693Tests()
        {
            Open(1);
        }

        // Reads the system information of the chosen tag, which fills the block lists.
        private void SystemInformation(string uid)
        {
            Pick("cbUIDListforInfo", uid);
            Click("btnGetSystemInfo");
        }

        [Fact]
        public void InventoryListsTheFirstTagAndWithAfiOnlyATagOfThatAfi()
        {
            // lbUIDList shows each entry with a "00" prefix ahead of the UID. cbUIDListforInfo
            // holds bare UIDs.
            Click("btnInventoryNoAFI");
            Assert.Equal(new[] { "00" + T1 }, Items("lbUIDList"));
            Assert.Equal("Card number:1", Panel(2));
            Click("btnNewInventoryScanNoAFI");
            Pick("cbUIDListforInfo", T2);
            // Gives only T2 the AFI 5A. An inventory filtered on that AFI must then list just T2
            // and report a count of 1.
            Set("tbAFI", "5A");
            Click("btnWriteAFI");
            Click("btnInventoryWithAFI");
            Assert.Equal(new[] { T2 }, Items("cbUIDListforInfo"));
            Assert.Equal("1", Text("labelCardNum"));
        }

        [Fact]
        public void ScansGoOnWhereTheLastCallStoppedWithAndWithoutAfi()
        {
            // Lowers the reader's inventory scan time to 1 so that one new scan cannot collect
            // every tag and the continue path is exercised. The finally block writes back 10, the
            // scan time the reader-information test expects.
            byte address = 0xFF, scanTime = 1;
            ReaderA.StaticClassReaderA.WriteInventoryScanTime(ref address, ref scanTime, 1);
            try
            {
                // The new scan returns only the first tag and logs the "more tags" return text.
                // Each continue then yields the next tag.
                Click("btnNewInventoryScanNoAFI");
                Assert.Equal(new[] { "00" + T1 }, Items("lbUIDList"));
                Assert.Contains("New Scan: More tags than one inventory scan time could read", Log);
                Click("btnContinueInventoryScanNoAFI");
                Assert.Equal(new[] { T2 }, Items("cbUIDListforInfo"));
                Click("btnContinueInventoryScanNoAFI");
                Assert.Equal(new[] { T3 }, Items("cbUIDListforInfo"));
                Assert.Contains("Continue Scan: No tag to operate", Log);
                SystemInformation(T3);
                // The list holds only T3 here, so index 0 picks it.
                Pick("cbUIDListforInfo", 0);
                Set("tbAFI", "6B");
                // No tag carries AFI 6B yet, so the filtered scan comes back empty.
                Click("btnNewInventoryScanWithAFI");
                Assert.Empty(Items("cbUIDListforInfo"));
                Click("btnInventoryNoAFI");
                SystemInformation(T1);
                // tbAFI still holds 6B, so this gives T1 that AFI. The next filtered scan
                // therefore finds only T1, and a continue finds nothing more.
                Click("btnWriteAFI");
                Click("btnNewInventoryScanWithAFI");
                Assert.Equal(new[] { T1 }, Items("cbUIDListforInfo"));
                Click("btnContinueInventoryScanWithAFI");
                Assert.Empty(Items("cbUIDListforInfo"));
            }
            finally
            {
                // Runs even when an assertion fails, so later facts never inherit the short scan
                // time.
                scanTime = 10;
                ReaderA.StaticClassReaderA.WriteInventoryScanTime(ref address, ref scanTime, 1);
            }
        }

        [Fact]
        public void SelectStayQuietAndResetToReadyInAddressAndSelectMode()
        {
            Click("btnInventoryNoAFI");
            // After Stay Quiet the tag does not answer GetSystemInfo until Reset to Ready brings
            // it back.
            Click("btnStayQuite");
            Assert.Contains("Stay Quiet: Success", Log);
            Click("btnGetSystemInfo");
            Assert.Contains("No tag to operate", Log);
            Click("btnResetToReady");
            Click("btnGetSystemInfo");
            Assert.StartsWith(T1, Text("tbSystemInfoData"));
            // Select mode disables Stay Quiet and the UID list. GetSystemInfo still reaches T1,
            // the tag just selected.
            Click("btnSelect");
            Click("rbSelectMode");
            Assert.False(Enabled("btnStayQuite") || Enabled("cbUIDListforInfo"));
            Click("btnGetSystemInfo");
            Assert.StartsWith(T1, Text("tbSystemInfoData"));
            // Reset to Ready drops the selection, so the select-mode request that follows finds no
            // tag.
            Click("btnResetToReady");
            Assert.Contains("Reset to Ready: Success", Log);
            Click("btnGetSystemInfo");
            Assert.Contains("No tag to operate", Log);
            Click("rbAddressMode");
            Assert.True(Enabled("btnStayQuite") && Enabled("cbUIDListforInfo"));
        }

        [Fact]
        public void SystemInformationShowsTheTagAndFillsTheBlockLists()
        {
            Click("btnNewInventoryScanNoAFI");
            SystemInformation(T1);
            // The pattern accepts any two hex digits for DSFID and AFI and pins the UID, memory
            // size and IC reference. Worked example: 1B03 gives 0x1B+1 = 28 blocks and 0x03+1 = 4
            // bytes per block, which matches the panel text.
            Assert.Matches("^UID0: " + T1 + " DSFID: [0-9A-F]{2} AFI: [0-9A-F]{2} MemorySize: 1B03 ICReference: 00$", Text("tbSystemInfo"));
            Assert.Equal("Philips Semiconductors,Type B,4Bytes/Block,28Blocks", Panel(2));
            // Write type "B " keeps its trailing space. 27 is the last index of 28 blocks (0..27),
            // and the block-number list holds all 28.
            Assert.Equal(new[] { "B ", "4", "27" }, new[] { C<ComboBox>("cbWriteType").Text, C<ComboBox>("cbBlockSize").Text, C<ComboBox>("cbMaxBlockNum").Text });
            Assert.Equal(28, Items("cbBlockNumToOperation").Length);
            SystemInformation(T3);
            Assert.Equal("Fujitsu,Type A/B,8Bytes/Block,250Blocks", Panel(2));
            // T3 has 8-byte blocks, so the write box takes 8 × 2 = 16 hex characters.
            Assert.Equal(16, C<TextBox>("tbDataToWrite").MaxLength);
        }

        [Fact]
        public void WrittenBlockIsReadBackAndOnceLockedRefusesAWrite()
        {
            Click("btnInventoryNoAFI");
            SystemInformation(T1);
            Pick("cbBlockNumToOperation", 5);
            Set("tbDataToWrite", "11223344");
            Click("btnWriteSingleBlock");
            Assert.Contains("Write: Success", Log);
            Click("btnReadSingleBlock");
            // The read shows a status byte before the data: 00 while the block is unlocked, 01
            // after the lock.
            Assert.Equal("00 11223344", Text("tbDataReaded"));
            // Setting Answer to OK in advance accepts the lock confirmation. TakeBoxes then checks
            // which message boxes appeared.
            Answer = DialogResult.OK;
            Click("btnLcokBlock");
            TakeBoxes("Lock Appointed Block ?");
            Click("btnReadSingleBlock");
            Assert.Equal("01 11223344", Text("tbDataReaded"));
            Set("tbDataToWrite", "55667788");
            Click("btnWriteSingleBlock");
            // Once the block is locked, a write fails with the tag's error text, and a second lock
            // attempt is refused.
            Assert.EndsWith("Write: The tag reported an error: Block locked, its content can't be changed", Log);
            Click("btnLcokBlock");
            TakeBoxes("Lock Appointed Block ?");
            Assert.Contains("Block already locked, can't be locked again", Log);
        }

        [Fact]
        public void MultipleBlocksAreListedInTheSubForm()
        {
            Click("btnInventoryNoAFI");
            SystemInformation(T1);
            Pick("cbBlockNumToOperation", 2);
            Set("tbDataToWrite", "CAFEBABE");
            Click("btnWriteSingleBlock");
            // Reading blocks 1 to 3 gives three rows of block number, status and data. Only block
            // 2's content is fixed by this test.
            Pick("cbBeginBlok", 1);
            Pick("cbEndBlockNum", 3);
            Click("btnReadMultiBlock");
            string[] rows = SubFormRows();
            Assert.Equal(3, rows.Length);
            Assert.Equal("2 00 CAFEBABE", rows[1]);
            Assert.StartsWith("1 00 ", rows[0]);
            Click("btnSelect");
            Click("rbSelectMode");
            // After another Open and closing COM1, the select-mode read must still return block 2
            // through the port that remains.
            Open(2);
            Pick("cbAlreadyOpenedPortList", "COM1");
            Click("btnCloseComPort");
            Click("btnReadMultiBlock");
            Assert.Equal("2 00 CAFEBABE", SubFormRows()[1]);
            // Releases the selected tag so that it does not stay selected after this fact.
            Click("btnResetToReady");
        }

        [Fact]
        public void AfiAndDsfidAreWrittenAndOnceLockedRefuseAWrite()
        {
            Click("btnNewInventoryScanNoAFI");
            SystemInformation(T3);
            Set("tbAFI", "3C");
            Click("btnWriteAFI");
            Set("tbDSFID", "7D");
            Click("btnWriteDSFID");
            Click("btnGetSystemInfo");
            // Worked example: memory size F907 gives 0xF9+1 = 250 blocks and 0x07+1 = 8 bytes per
            // block, matching T3's panel text.
            Assert.Equal(T3 + " 7D 3C F907 00", Text("tbSystemInfoData"));
            Answer = DialogResult.OK;
            Click("btnLockAFI");
            Click("btnLockDSFID");
            // Both lock confirmations are answered OK. Afterwards, writing AFI or DSFID gets an
            // error from the tag.
            TakeBoxes("Lock AFI ?", "Lock DSFID ?");
            Click("btnWriteAFI");
            Assert.Contains("Write AFI: The tag reported an error", Log);
            Click("btnWriteDSFID");
            Assert.Contains("Write DSFID: The tag reported an error", Log);
        }
    }
}
