/*
 * Button and timer handlers for a reader form that send tag commands such as inventory, system
 * information, AFI/DSFID writes and locks, and block reads, writes and locks through
 * StaticClassReaderA, then show results in combo boxes, list views, text boxes and the status bar.
 * Most handlers follow the same order: check the port with GetCurrentUsePort, require a selected
 * UID when rbAddressMode is checked, build option flags with a GetState overload, call the reader,
 * and pass the status to AddCmdLog. The inventory and system-info handlers fill the UID and
 * block-number combo boxes that the block handlers later read by SelectedIndex. Test mode runs
 * repeated scans from timerTestMode, sharing the fields DSFIDAndUIDList, totalCardNumber and
 * fIsTestMode with the scan handler.
 */
using System;
using System.Windows.Forms;
//*****************************2011.12.2 add ******************////////
using ReaderA;
using System.Media;
//*****************************2011.12.2 add ******************////////
using System.Threading;

namespace HFReaderDemo
{
	public partial class frmHFReaderDemo : System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds the option flag byte from the block size, the write type and the addressing radio
		/// button. Address mode gives an even value and the other mode gives that value plus one; a
		/// block size other than 4 adds 0x04. The writeType text is read only when isCheckWriteType
		/// is true, and then a type without "A" adds 0x08. Example: block size 8, writeType "B ",
		/// check on, address mode checked gives 0x0C; the same with the other mode gives 0x0D.
		/// </summary>
		private byte GetState(byte blocSize, string writeType, bool isCheckWriteType)
		{
			if (isCheckWriteType == false)
			{
				if (blocSize == 4)
				{
					//UID Mode / Uncertain Mode
					return (byte)((rbAddressMode.Checked == true) ? 0x00 : 0x01);
				}
				else
				{
					return (byte)((rbAddressMode.Checked == true) ? 0x04 : 0x05);
				}
			}
			else
			{
				//When: write the command is tag dependent
				if (blocSize == 4)
				{
					//UID Mode / Uncertain Mode
					if (writeType.IndexOf("A") >= 0)
					{
						return (byte)((rbAddressMode.Checked == true) ? 0x00 : 0x01);
					}
					else
					{
						return (byte)((rbAddressMode.Checked == true) ? 0x08 : 0x09);
					}
				}
				else
				{
					if (writeType.IndexOf("A") >= 0)
					{
						return (byte)((rbAddressMode.Checked == true) ? 0x04 : 0x05);
					}
					else
					{
						return (byte)((rbAddressMode.Checked == true) ? 0x0C : 0x0D);
					}
				}
			}
		}

		/// <summary>
		/// Sends the reset-to-ready command, aimed at the selected UID in address mode and with a
		/// null UID otherwise.
		/// </summary>
		private void btnResetToReady_Click(object sender, System.EventArgs e)
		{
			int nStatus = 48;
			byte option_flags;
			byte para = 0;
			byte[] uidBackup;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}

			// In address mode a UID must be chosen, because the next steps call ToString on
			// SelectedItem.
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}

			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());
			else
				uidBackup = null;


			// Flags come from the GetState overload that takes no arguments, so neither block size
			// nor write type affects them here.
			option_flags = GetState();
			nStatus = StaticClassReaderA.ResetToReady(ref readerAddr, ref option_flags, uidBackup, ref para, portIndex);

			AddCmdLog(btnResetToReady.Text, nStatus, para);
		}

		/// <summary>
		/// Only the UID combo box follows the radio button; the select and stay-quiet buttons are
		/// enabled in both modes.
		/// </summary>
		private void rbAddressMode_Click(object sender, System.EventArgs e)
		{
			cbUIDListforInfo.Enabled = rbAddressMode.Checked;
			btnSelect.Enabled = true;
			btnStayQuite.Enabled = true;
		}

		/// <summary>
		/// Shared by the plain inventory button and the two AFI inventory buttons, which differ
		/// only in setting option_flags to 1 and sending the AFI from tbAFI. The UID lists and
		/// block combo boxes are cleared before the port check, so they end up empty even when the
		/// command is not sent.
		/// </summary>
		private void btnInventoryNoAFI_Click(object sender, System.EventArgs e)
		{
			int nStatus = 48;

			byte option_flags = 0;
			byte AFI = 0;
			byte[] tagsUIDBuffer = new byte[9];
			byte cardNum = 0;
			string uidTemp = "";
			int inventoryTime = 0;

			cbUIDListforInfo.Items.Clear();
			cbUserUidList.Items.Clear();
			lbUIDList.Items.Clear();
			labelCardNum.Text = "0";
			tbSystemInfoData.Text = "";
			tbSystemInfo.Text = "";

			cbWriteType.Items.Clear();
			cbEndBlockNum.Items.Clear();
			cbBeginBlok.Items.Clear();
			cbBlockNumToOperation.Items.Clear();

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			// Convert.ToByte with base 16 throws on text that is not hex or is above FF, such as
			// "1FF".
			if (sender == btnInventoryWithAFI)
			{
				if (tbAFI.Text == "")
				{
					MessageBox.Show("Input AFI");
					return;
				}
				AFI = Convert.ToByte(tbAFI.Text, 16);
				option_flags = 1;
			}
			if (sender == btnUserInventoryWithAFI)
			{
				if (tbAFI.Text == "")
				{
					MessageBox.Show("Input AFI");
					return;
				}
				AFI = Convert.ToByte(tbAFI.Text, 16);
				option_flags = 1;
			}
			// The 9-byte buffer holds one record: a leading byte followed by the 8-byte UID.
			nStatus = StaticClassReaderA.Inventory(ref readerAddr,ref option_flags,ref AFI,tagsUIDBuffer,ref cardNum,portIndex);
			if (nStatus == 0)
			{
				// The record becomes 18 hex characters; Substring(2, 16) drops the first byte so
				// the combo boxes get only the UID, while lbUIDList keeps the full record.
				uidTemp = ByteArrayToHexString(tagsUIDBuffer).Replace(" ", "");
				cbUIDListforInfo.Items.Add(uidTemp.Substring(2, 16));
				cbUIDListforInfo.SelectedIndex = 0;
				cbUserUidList.Items.Add(uidTemp.Substring(2, 16));
				cbUserUidList.SelectedIndex = 0;
				lbUIDList.Items.Add(uidTemp);
				labelCardNum.Text = cardNum.ToString();
			}
			AddCmdLog(((Button)sender).Text, nStatus);
			// The status bar shows cardNum even when the inventory failed, in which case it
			// usually still reads 0.
			nStatus = StaticClassReaderA.GetInventoryTime(ref inventoryTime,portIndex);
			StatusBar1.Panels[2].Text = "Card number:" + cardNum.ToString();
			StatusBar1.Panels[3].Text = "Inventory Time:" + inventoryTime.ToString() + "ms";
		}

		/// <summary>
		/// Reads a tag's system information, shows the fields it reports, and fills the write type,
		/// block size and max block combo boxes from the manufacturer byte of the UID. Setting
		/// cbMaxBlockNum.SelectedIndex raises cbMaxBlockNum_SelectedIndexChanged, which fills the
		/// block-number lists used by the read, write and lock handlers.
		/// </summary>
		private void btnGetSystemInfo_Click(object sender, System.EventArgs e)
		{
			int nStatus = 48;
			byte option_flags = 0;
			byte resp_flags = 0;
			byte DSFID = 0;
			byte AFI = 0;
			byte ICReference = 0;
			byte[] uidBackup;
			byte[] uidBuffer = new byte[8];

			byte[] memory_size = new byte[2];

			byte blockSize = 0, blockNum = 0;
			byte UIDType = 0;
			string strTagName = "";
			string strTagMenufacture = "";
			int i;

			// Outside address mode this freshly allocated array is what goes to the reader.
			uidBackup = new byte[8];

			// These stay disabled here, even when the command succeeds.
			btnReadSingleBlock.Enabled = false;
			btnReadMultiBlock.Enabled = false;
			btnWriteSingleBlock.Enabled = false;
			btnLcokBlock.Enabled = false;

			tbSystemInfoData.Text = "";
			tbSystemInfo.Text = "";

			cbWriteType.Items.Clear();
			cbEndBlockNum.Items.Clear();
			cbBeginBlok.Items.Clear();
			cbBlockNumToOperation.Items.Clear();

			cbMaxBlockNum.Items.Clear();
			cbBlockSize.Items.Clear();

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			
			option_flags = GetState();
			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

			nStatus = StaticClassReaderA.GetSystemInformation(ref readerAddr, ref option_flags, uidBackup, ref resp_flags, uidBuffer, ref DSFID, ref AFI, memory_size, ref ICReference, ref UIDType, portIndex);
			if (nStatus == 0)
			{

				tbSystemInfoData.Text = ByteArrayToHexString(uidBuffer).Replace(" ", "");
				tbSystemInfo.Text = "UID0: " + ByteArrayToHexString(uidBuffer).Replace(" ", "");

				// Each bit of resp_flags says whether a field came back: 0x01 DSFID, 0x02 AFI,
				// 0x04 memory size, 0x08 IC reference. Only the fields that are present are
				// appended, so tbSystemInfoData has a varying number of space-separated parts.
				if ((resp_flags & 0x01) == 0x01)
				{
					tbSystemInfoData.Text = tbSystemInfoData.Text + " " + Convert.ToString(DSFID, 16).PadLeft(2, '0').ToUpper();
					tbSystemInfo.Text = tbSystemInfo.Text + " DSFID: " + Convert.ToString(DSFID, 16).PadLeft(2, '0').ToUpper();
				}

				if ((resp_flags & 0x02) == 0x02)
				{
					tbSystemInfoData.Text = tbSystemInfoData.Text + " " + Convert.ToString(AFI, 16).PadLeft(2, '0').ToUpper();
					tbSystemInfo.Text = tbSystemInfo.Text + " AFI: " + Convert.ToString(AFI, 16).PadLeft(2, '0').ToUpper();
				}

				if ((resp_flags & 0x04) == 0x04)
				{
					tbSystemInfoData.Text = tbSystemInfoData.Text + " " + ByteArrayToHexString(memory_size).Replace(" ", "");
					tbSystemInfo.Text = tbSystemInfo.Text + " MemorySize: " + ByteArrayToHexString(memory_size).Replace(" ", "");
				}

				if ((resp_flags & 0x08) == 0x08)
				{
					tbSystemInfoData.Text = tbSystemInfoData.Text + " " + Convert.ToString(ICReference, 16).PadLeft(2, '0').ToUpper();
					tbSystemInfo.Text = tbSystemInfo.Text + " ICReference: " + Convert.ToString(ICReference, 16).PadLeft(2, '0').ToUpper();
				}

                // Bytes 6 and 7 of the returned UID select the manufacturer entry; the DSFID and
                // UID strings parsed in test mode use the same two bytes.
                GetTagInfo(uidBuffer[6], uidBuffer[7], ref strTagMenufacture, ref blockSize, ref blockNum, ref strTagName);

				cbWriteType.Items.Add("A ");
				cbWriteType.Items.Add("B ");
				// A tag type containing "B", including "A/B", preselects write type "B "; anything
				// else, including an unknown tag, preselects "A ".
				if (strTagName.IndexOf("B") != -1)
				{
					cbWriteType.SelectedIndex = 1;
				}
				else
				{
					cbWriteType.SelectedIndex = 0;
				}

                cbBlockSize.Items.Add("4");
                cbBlockSize.Items.Add("8");
                if (blockSize == 8)
                {
                    cbBlockSize.SelectedIndex = 1;
                }
                else
                {
                    cbBlockSize.SelectedIndex = 0;
                }

                // Index i holds the text i, so SelectedIndex blockNum - 1 points at the last
                // block. For example, 28 blocks gives index 27 and the block lists show 0 to 27.
                for (i = 0; i < 256; i++)
                {
                    cbMaxBlockNum.Items.Add(i.ToString());
                }
                cbMaxBlockNum.SelectedIndex = blockNum - 1;

				StatusBar1.Panels[2].Text = strTagMenufacture + ",Type " + strTagName + "," +
					blockSize.ToString() + "Bytes/Block," + blockNum.ToString() + "Blocks";	
			}

            AddCmdLog(btnGetSystemInfo.Text, nStatus, UIDType);
		}

        /// <summary>
        /// Maps a manufacturer code to a name, block size, block count and tag type string. The
        /// default case sets only FirmName to empty and leaves the other ref values as the caller
        /// set them.
        /// </summary>
        private void GetTagInfo(byte FirmCode,byte OtherCode,ref string FirmName, 
            ref byte BlockSize,ref byte BlockNum,ref string TagType)
        {
            switch (FirmCode)
            {
                case 2:
                    BlockSize = 4;
                    BlockNum = 16;
                    TagType = "B";
                    FirmName = "STMicroelectronics";
                    break;
                case 4:
                    BlockSize = 4;
                    BlockNum = 28;
                    TagType = "B";
                    FirmName = "Philips Semiconductors";
                    break;
                case 5:
                    BlockSize = 4;
                    BlockNum = 58;
                    // The whole byte is compared: 0xE0 (7 << 5) gives 250 blocks, 0x60 (3 << 5)
                    // gives the same 58 as the default for this code.
                    if (OtherCode == 7 << 5)
                        BlockNum = 250;
                    else if (OtherCode == 3 << 5)
                        BlockNum = 58;
                    TagType = "B";
                    FirmName = "Infineon";
                    break;
                case 7:
                    BlockSize = 4;
                    BlockNum = 64;
                    TagType = "A";
                    FirmName = "Texas Instruments";
                    break;
                case 8:
                    BlockSize = 8;
                    BlockNum = 250;
                    TagType = "A/B";
                    FirmName = "Fujitsu";
                    break;
                case 22:
                    BlockSize = 4;
                    BlockNum = 14;
                    TagType = "A";
                    FirmName = "EM Microelectronic";
                    break;
                default:
                    FirmName = "";
                    break;
            }
        }
		/// <summary>
		/// Handles four buttons through the sender check: new scan without AFI (0x06), continue
		/// without AFI (0x02), new scan with AFI (0x07) and continue with AFI (0x03); the AFI
		/// variants set the low bit. In test mode a 0x0B status makes the method call itself with
		/// the continue button, so one round can run several inventory commands, and results add up
		/// in DSFIDAndUIDList.
		/// </summary>
		private void btnNewInventoryScanNoAFI_Click(object sender, System.EventArgs e)
		{
			int nStatus;
			byte option_flags = 0x06;
			byte AFI = 0;
			// 2300 bytes fit 255 records of 9 bytes (2295 bytes), the most a byte cardNum can
			// report.
			byte[] tagsUIDBuffer = new byte[2300];
			byte cardNum = 0;
			int i;

			System.Windows.Forms.ListViewItem objListViewItem = new ListViewItem();

			string uidTemp = "";
			string tagName = "";
			string totalUidString = ""; // 18 characters express one UID, first byte express DSFID

			byte blockSize=0, blockNum=0;
			string strTagMenufacture = "";
			int inventoryTime = 0;


			cbUIDListforInfo.Items.Clear();
			cbUserUidList.Items.Clear();
			lbUIDList.Items.Clear();
			labelCardNum.Text = "0";
			tbSystemInfoData.Text = "";
			tbSystemInfo.Text = "";
			
			cbWriteType.Items.Clear();
			cbEndBlockNum.Items.Clear();
			cbBeginBlok.Items.Clear();
			cbBlockNumToOperation.Items.Clear();
			
			cbMaxBlockNum.Items.Clear();
			cbBlockSize.Items.Clear();


			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (sender == btnContinueInventoryScanNoAFI)
			{
				option_flags = 0x02;
			}
			else if ( sender == btnNewInventoryScanWithAFI )
			{
				if (tabControl1.SelectedIndex == 4)
				{
					if (tbAFI.Text == "")
					{
						MessageBox.Show("Input AFI");
						return;
					}
					else
					{
						AFI = Convert.ToByte(tbAFI.Text, 16);
					}
				}
				else
				{
					if (tbAFI.Text == "")
					{
						MessageBox.Show("Input AFI");
						return;
					}
					else
					{
						AFI = Convert.ToByte(tbAFI.Text, 16);
					}
				}
				option_flags = 0x07;

			}
			else if ( sender == btnContinueInventoryScanWithAFI )
			{
				if (tabControl1.SelectedIndex == 4)
				{
					if (tbAFI.Text == "")
					{
						MessageBox.Show("Input AFI");
						return;
					}
					else
					{
						AFI = Convert.ToByte(tbAFI.Text, 16);
					}
				}
				else
				{
					if (tbAFI.Text == "")
					{
						MessageBox.Show("Input AFI");
						return;
					}
					else
					{
						AFI = Convert.ToByte(tbAFI.Text, 16);
					}
				}

				option_flags = 0x03;	//continue inventory Use AFI
			}
			
			nStatus = StaticClassReaderA.Inventory(ref readerAddr, ref option_flags, ref AFI, tagsUIDBuffer, ref cardNum, portIndex);
			// Only these three status values are parsed; any other status goes straight to
			// logging.
			if (nStatus == 0x0B || nStatus == 0x0A || nStatus == 0x0E)
			{
				// Trimming to cardNum * 9 bytes makes the hex string exactly 18 characters per
				// tag. For example, 3 tags give 27 bytes and 54 characters.
				Array.Resize(ref tagsUIDBuffer, cardNum*9);
				totalUidString = ByteArrayToHexString(tagsUIDBuffer).Replace(" ","");
				// Outside test mode the UID lists are filled only for 0x0E or 0x0B, and each call
				// starts from the lists cleared above.
				if (fIsTestMode == false)
				{
					if (nStatus == 0x0E || nStatus == 0x0B)
					{
						for (i = 0; i < cardNum; i++)
						{
							uidTemp = totalUidString.Substring(18*i, 18);
							cbUIDListforInfo.Items.Add(uidTemp.Substring(2, 16));
							cbUserUidList.Items.Add(uidTemp.Substring(2, 16));
							lbUIDList.Items.Add(uidTemp);
							labelCardNum.Text = cardNum.ToString();
						}
						if (cardNum > 0)
						{
							cbUIDListforInfo.SelectedIndex = 0;
							cbUserUidList.SelectedIndex = 0;
						}
					}
				}
				else
				{
					// Entries already in DSFIDAndUIDList are skipped, so a tag reported again in a
					// continuation counts once. timerTestMode_Tick empties the list each round.
					DeleteRepeatUID(totalUidString,ref DSFIDAndUIDList);  //Delete Repeat Card
					// After deduplication each stored record is 18 characters, so the count is the
					// length divided by 18.
					totalCardNumber = (byte)(DSFIDAndUIDList.Length / 18);

					// The list view is updated only on 0x0E. Rows are added or removed until the
					// row count equals totalCardNumber, then every row is rewritten in place.
					if (nStatus == 0x0E)
					{
						//Add Item
						while (lvTestMode.Items.Count < totalCardNumber)
						{
							objListViewItem = lvTestMode.Items.Add((lvTestMode.Items.Count+1).ToString());
							objListViewItem.SubItems.Add("");
							objListViewItem.SubItems.Add("");
							objListViewItem.SubItems.Add("");
						}
						//Delete Item
						while (lvTestMode.Items.Count > totalCardNumber)
						{
							lvTestMode.Items.Remove(lvTestMode.Items[lvTestMode.Items.Count-1]);
						}
						//Shown ListView
						for (i = 0; i < totalCardNumber; i++)
						{
							objListViewItem = lvTestMode.Items[i];
							// Characters 14–17 of a record are record bytes 7 and 8, which are UID
							// bytes 6 and 7 because the record starts with one extra byte. These
							// are the same bytes GetTagInfo receives in btnGetSystemInfo_Click.
							GetTagInfo(Convert.ToByte(DSFIDAndUIDList.Substring(18*i+14, 2), 16),Convert.ToByte(DSFIDAndUIDList.Substring(18*i+16, 2), 16), ref strTagMenufacture,ref blockSize, ref blockNum, ref tagName);
							ChangeSubItem(objListViewItem, 1, strTagMenufacture);
							uidTemp = DSFIDAndUIDList.Substring(18*i + 2, 16);
							ChangeSubItem(objListViewItem, 2, uidTemp);
							uidTemp = DSFIDAndUIDList.Substring(18*i, 2);
							ChangeSubItem(objListViewItem, 3, uidTemp);
						}
                        
					}

					// The recursive call clears the UID lists, logs and reads the inventory time
					// again, but DSFIDAndUIDList is a field, so the records collected so far are
					// kept.
					if (nStatus == 0x0B)
					{
						btnNewInventoryScanNoAFI_Click(btnContinueInventoryScanNoAFI, null);
					}
				}

			}

			//add 2012.8.15 for not show error message when other norm found in ScanMode
			//( found new tag , has found tag ) not show  (not found new tag)show
			if (fIsTestMode == true && totalCardNumber != 0)
				AddCmdLog(((Button)sender).Text, 0);
			else
				AddCmdLog(((Button)sender).Text, nStatus);


			nStatus = StaticClassReaderA.GetInventoryTime(ref inventoryTime, portIndex);
			StatusBar1.Panels[2].Text = "Card number:" + cardNum.ToString();
			StatusBar1.Panels[3].Text = "Inventory Time:" + inventoryTime.ToString() + "ms";

		}

		/// <summary>
		/// Assigns the text only when it differs, so rows that did not change between scans are
		/// left untouched.
		/// </summary>
		private void ChangeSubItem(ListViewItem ListItem, int subItemIndex, string ItemText)
		{
			if (ListItem.SubItems[subItemIndex].Text != ItemText)
			{
				ListItem.SubItems[subItemIndex].Text = ItemText;
			}
		}

		/// <summary>
		/// Appends each 18-character record from tempUIDString to unipueUIDString unless that text
		/// already occurs in it. Because the target grows inside the loop, a record repeated within
		/// the same input is also added only once. Characters past the last full record are ignored
		/// by the integer division.
		/// </summary>
		private void DeleteRepeatUID(string tempUIDString,ref string unipueUIDString)
		{
			int count = tempUIDString.Length / 18; 
			string oneUIDString;
			for (int i = 0; i < count;i++)
			{
				oneUIDString = tempUIDString.Substring(18*i,18);
				if (unipueUIDString.IndexOf(oneUIDString) < 0)
					unipueUIDString = unipueUIDString + oneUIDString;
			}
		}

		/// <summary>
		/// Writes the AFI from tbAFI to the tag. Unlike block writes, the flags come from the
		/// one-argument GetState overload fed with the write type text; Convert.ToString returns an
		/// empty string when nothing is selected.
		/// </summary>
		private void btnWriteAFI_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte[] uidBackup = new byte[8];
			byte para;
			byte AFI;
			int nStatus = 48;
			para = 0;
			AFI = 0;


			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			if (tbAFI.Text == "")
			{
				MessageBox.Show("Input AFI");
				return;
			}
			AFI = Convert.ToByte(tbAFI.Text, 16);
			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

			option_flags = GetState(Convert.ToString(cbWriteType.SelectedItem));

			nStatus = StaticClassReaderA.WriteAFI(ref readerAddr, ref option_flags, uidBackup, AFI, ref para, portIndex);

			AddCmdLog(btnWriteAFI.Text, nStatus, para);
		}

		/// <summary>
		/// Fills the three block-number lists with 0 to SelectedIndex, so choosing index 27 gives
		/// 28 entries, then selects block 0 in each.
		/// </summary>
		private void cbMaxBlockNum_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int i;
			cbBlockNumToOperation.Items.Clear();
			cbBeginBlok.Items.Clear();
			cbEndBlockNum.Items.Clear();		
			for (i = 0; i < cbMaxBlockNum.SelectedIndex + 1; i++)
			{
				cbBlockNumToOperation.Items.Add(i.ToString());
				cbBeginBlok.Items.Add(i.ToString());
				cbEndBlockNum.Items.Add(i.ToString());
			}
			cbBlockNumToOperation.SelectedIndex = 0;
			cbBeginBlok.SelectedIndex			= 0;
			cbEndBlockNum.SelectedIndex			= 0;
		}

		/// <summary>
		/// Same order of steps as btnWriteAFI_Click, but it sends the DSFID from tbDSFID.
		/// </summary>
		private void btnWriteDSFID_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte[] uidBackup = new byte[8];
			byte para;
			byte DSFID;
			int nStatus = 48;
			para = 0;
			DSFID = 0;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			if (tbDSFID.Text == "")
			{
				MessageBox.Show("Input DSFID");
				return;
			}
			DSFID = Convert.ToByte(tbDSFID.Text, 16);
			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

			option_flags = GetState(Convert.ToString(cbWriteType.SelectedItem));

			nStatus = StaticClassReaderA.WriteDSFID(ref readerAddr, ref option_flags, uidBackup, DSFID, ref para, portIndex);

			AddCmdLog(btnWriteDSFID.Text, nStatus, para);
		}

		/// <summary>
		/// Asks for confirmation before sending the AFI lock; Cancel returns before any flags or
		/// UID are prepared.
		/// </summary>
		private void btnLockAFI_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte[] uidBackup = new byte[8];
			byte para;
			int nStatus = 48;
			para = 0;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			if (MessageBox.Show(this, "Lock AFI ?", "Lock" ,
				MessageBoxButtons.OKCancel) == DialogResult.Cancel)
				return;
			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

			option_flags = GetState(Convert.ToString(cbWriteType.SelectedItem));

			nStatus = StaticClassReaderA.LockAFI(ref readerAddr, ref option_flags, uidBackup, ref para, portIndex);

			AddCmdLog(btnLockAFI.Text, nStatus, para);
		}

		/// <summary>
		/// Same steps as btnLockAFI_Click, but it sends the DSFID lock command.
		/// </summary>
		private void btnLockDSFID_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte[] uidBackup = new byte[8];
			byte para;
			int nStatus = 48;
			para = 0;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			if (MessageBox.Show(this, "Lock DSFID ?", "Lock" ,
				MessageBoxButtons.OKCancel) == DialogResult.Cancel)
				return;
			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

			option_flags = GetState(Convert.ToString(cbWriteType.SelectedItem));

			nStatus = StaticClassReaderA.LockDSFID(ref readerAddr, ref option_flags, uidBackup, ref para, portIndex);
	
			AddCmdLog(btnLockDSFID.Text, nStatus, para);
		}

		/// <summary>
		/// Reads the block chosen by index in cbBlockNumToOperation into a buffer sized to the
		/// block size, 4 or 8 bytes.
		/// </summary>
		private void btnReadSingleBlock_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte para = 0;
			int nStatus = 48;
			byte blockNum ;
			byte bLen = 0;
			byte[] uidBackup = new byte[8];
			byte[] data;

			tbDataReaded.Text = "";

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			// If any of these is unselected, usually because system info has not been read, the
			// handler returns with no message and no log entry.
			if (cbWriteType.SelectedItem == null || cbMaxBlockNum.SelectedItem == null
				|| cbBlockSize.SelectedItem == null || cbBlockNumToOperation.SelectedItem == null)
			{
				return;
			}
			blockNum = (byte)cbBlockNumToOperation.SelectedIndex;
			// isCheckWriteType is false, so the string argument is not read and only the block
			// size and addressing mode set the flags.
			option_flags = GetState((byte)(cbBlockSize.SelectedIndex * 4 + 4), cbBlockSize.SelectedItem.ToString(), false);

			data = new byte[cbBlockSize.SelectedIndex * 4 + 4];
			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

			nStatus = StaticClassReaderA.ReadSingleBlock(ref readerAddr, ref option_flags, uidBackup, blockNum, ref bLen, data, ref para, portIndex);
			// The output is the two lower-case hex digits of bLen, a space, then the block bytes
			// with no separators.
			if (nStatus == 0)
				tbDataReaded.Text = bLen.ToString("x2") + " " + ByteArrayToHexString(data).Replace(" ", "");
			AddCmdLog(btnReadSingleBlock.Text, nStatus, para);
		}

		/// <summary>
		/// Items "4" and "8" map to 4 and 8 bytes, and each byte takes two hex characters, so the
		/// limit is 8 or 16.
		/// </summary>
		private void cbBlockSize_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			tbDataToWrite.MaxLength = (cbBlockSize.SelectedIndex * 4 + 4) * 2;
		}

		/// <summary>
		/// Writes one block from the hex text in tbDataToWrite. Here write type is checked, so type
		/// "B" adds 0x08 to the flags.
		/// </summary>
		private void btnWriteSingleBlock_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte para = 0;
			int nStatus = 48;
			byte blockNum;
			byte[] uidBackup = new byte[8];
			byte[] data;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			// The text must be exactly two characters per block byte; on a mismatch only the
			// message is shown and nothing is sent or logged.
			if (tbDataToWrite.Text.Length != (cbBlockSize.SelectedIndex * 4 + 4) * 2)
			{
				MessageBox.Show("Input Correct Data");
			}  
			else if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			else
			{
				data = new byte[cbBlockSize.SelectedIndex * 4 + 4];
				// The array allocated on the line above is replaced by the parsed result, so its
				// length follows the text length checked earlier.
				data = HexStringToByteArray(tbDataToWrite.Text);
				if (rbAddressMode.Checked == true)
					uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());
				blockNum = (byte)cbBlockNumToOperation.SelectedIndex;
				option_flags = GetState((byte)(cbBlockSize.SelectedIndex * 4 + 4), Convert.ToString(cbWriteType.SelectedItem), true);

				nStatus = StaticClassReaderA.WriteSingleBlock(ref readerAddr, ref option_flags, uidBackup, blockNum, data, ref para, portIndex);
				AddCmdLog(btnWriteSingleBlock.Text, nStatus, para);
			}
		}

		/// <summary>
		/// Locks the block chosen in cbBlockNumToOperation after confirmation; the flags come from
		/// the write type text, not the block size.
		/// </summary>
		private void btnLcokBlock_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			int nStatus = 48;
			byte[] uidBackup = new byte[8];
			byte blockNum, para;

			para = 0;
			blockNum = 0;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
				return;
			}
			if (MessageBox.Show(this, "Lock Appointed Block ?", "Lock" ,
				MessageBoxButtons.OKCancel) == DialogResult.Cancel)
				return;

			if (rbAddressMode.Checked == true)
				uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());
			option_flags = GetState(Convert.ToString(cbWriteType.SelectedItem));
			blockNum = (byte)cbBlockNumToOperation.SelectedIndex;

			nStatus = StaticClassReaderA.LockBlock(ref readerAddr, ref option_flags, uidBackup, blockNum, ref para, portIndex);
		
			AddCmdLog(btnLcokBlock.Text, nStatus, para);
		}

		/// <summary>
		/// Reads a range of blocks and shows one row per block in a new frmMultipleBlockDataList
		/// window.
		/// </summary>
		private void btnReadMultiBlock_Click(object sender, System.EventArgs e)
		{
			byte option_flags = 0;
			byte para = 0;
			int nStatus = 48;
			byte begerBlock, blockCount, blockSize;
			int i;
			byte[] uidBackup = new byte[8];
			byte[] data, bLen;
			frmMultipleBlockDataList frmSubForm;
			string strData;

			if (GetCurrentUsePort() == false)
			{
				MessageBox.Show("Open ComPort, Please");
				return;
			}
			if (rbAddressMode.Checked == true && (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null))
			{
				MessageBox.Show("Select UID");
			}
			else
			{
                
				begerBlock = (byte)cbBeginBlok.SelectedIndex;
				if (cbEndBlockNum.SelectedIndex < begerBlock)
				{
					MessageBox.Show("Block Number Error");
					return;
				}
				// Both ends count, so blocks 2 to 5 give a count of 4.
				blockCount = (byte)(cbEndBlockNum.SelectedIndex - begerBlock + 1);
				blockSize = (byte)(cbBlockSize.SelectedIndex * 4 + 4);
				// The limit is 28 blocks of 4 bytes (112 bytes) or 15 blocks of 8 bytes (120
				// bytes).
				if (cbBlockSize.SelectedIndex == 0)
				{
					if (blockCount > 28)
					{
						MessageBox.Show("Block Count Can't Over 28");
						return;
					}
				}
				else
				{
					if (blockCount > 15)
					{
						MessageBox.Show("Block Count Can't Over 15");
						return;
					}
				}
				data = new byte[blockSize * blockCount];
				bLen = new byte[blockCount];

				option_flags = GetState((byte)(cbBlockSize.SelectedIndex * 4 + 4), cbWriteType.SelectedItem.ToString(), false);
				if (rbAddressMode.Checked == true)
					uidBackup = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());

				nStatus = StaticClassReaderA.ReadMultipleBlock(ref readerAddr, ref option_flags, uidBackup, begerBlock, blockCount, bLen, data, ref para, portIndex);
				if (nStatus == 0)
				{
					frmSubForm = new frmMultipleBlockDataList();
					frmSubForm.Text = Convert.ToString(cbUIDListforInfo.SelectedItem) + "  Block" + begerBlock.ToString() + " - Block" + cbEndBlockNum.SelectedIndex.ToString();
					strData = ByteArrayToHexString(data).Replace(" ", "");
					// Row index is i - begerBlock, and each row shows that block's bLen in hex,
					// then blockSize * 2 characters taken from that offset. For example, with
					// 4-byte blocks starting at 2, block 3 uses characters 8 to 15.
					for (i = begerBlock; i < cbEndBlockNum.SelectedIndex + 1; i++)
					{
						frmSubForm.ListView1.Items.Add(i.ToString());
						frmSubForm.ListView1.Items[i - begerBlock].SubItems.Add(Convert.ToString(bLen[i - begerBlock], 16).PadLeft(2, '0') + " " + strData.Substring((i - begerBlock) * blockSize * 2, blockSize * 2));
					}
					frmSubForm.Show();
				}
				AddCmdLog(btnReadMultiBlock.Text, nStatus, para);
			}
		}


		/// <summary>
		/// Setting Handled drops any key other than hex digits and backspace; ToUpper lets
		/// lower-case a–f through.
		/// </summary>
		private void tbReaderAddr_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = ("0123456789ABCDEF\b".IndexOf(char.ToUpper(e.KeyChar)) < 0); 
		}





		/// <summary>
		/// Like tbReaderAddr_KeyPress, but a space is also allowed so the hex bytes can be
		/// separated.
		/// </summary>
		private void tbCmdTramsparentRead_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = ("0123456789ABCDEF\b ".IndexOf(char.ToUpper(e.KeyChar)) < 0); 
		}



		/// <summary>
		/// Turning on fIsTestMode sends scan results to the deduplicated list view, and the timer
		/// starts the rounds.
		/// </summary>
		private void btnStartTestMode_Click(object sender, System.EventArgs e)
		{
			btnStartTestMode.Enabled = false;
			btnStopTestMode.Enabled = true;

			fIsTestMode = true;
			timerTestMode.Enabled = true;
		}

		private void btnStopTestMode_Click(object sender, System.EventArgs e)
		{
			timerTestMode.Enabled = false;

			fIsTestMode = false;
			btnStartTestMode.Enabled = true;
			btnStopTestMode.Enabled = false;
		}

		/// <summary>
		/// The timer is off while the scan runs and is turned back on only if test mode is still
		/// set and the app is not closing, so rounds do not overlap. Each round starts with an
		/// empty record list and count, and DeleteRepeatUID fills them again.
		/// </summary>
		private void timerTestMode_Tick(object sender, System.EventArgs e)
		{
			timerTestMode.Enabled = false;
			DSFIDAndUIDList = "";
			totalCardNumber = 0;
			btnNewInventoryScanNoAFI_Click(btnNewInventoryScanNoAFI, null);
			if (fIsTestMode && fIsAppClose == false)
				timerTestMode.Enabled = true;
		}

		/// <summary>
		/// Changing tabs clears both mode flags, so timerTestMode_Tick does not turn its timer back
		/// on after its next run. The page setup below runs only when GetCurrentUsePort reports a
		/// port in use.
		/// </summary>
		private void tabControl1_Selecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e)
		{
			fIsTestMode = false;
			fIsScanMode = false;
			if (GetCurrentUsePort() == true)
			{
				if (tabControl1.SelectedTab == tpTestMode)
				{
					lvTestMode.Items.Clear();
					btnStartTestMode.Enabled = true;
					btnStopTestMode.Enabled = false;
				}
				if (tabControl1.SelectedTab == tpScanMode)
				{
					label42.Text = "No ScanMode";
					textBox1.Text = "";
					btnDisplayOff.Enabled = false;
					//*****************************2011.12.2 add ******************////////
					btnDisplayOn.Enabled = false;
					//*****************************2011.12.2 add ******************////////
					btnStartScanMode.Enabled = true;
					btnStopScanMode.Enabled = false;
					// Loads the scan settings and user block size from the reader, calling the
					// block-size handler directly with null arguments.
					GetScanModeSetting();
					btnGetUserBlockSize_Click(null, null);

				}
				//*************************2012.2.23 add Custom Function*************
				if (tabControl1.SelectedTab == tpCoustomDataLen)
				{
					// The user block buttons start disabled when this page is shown; they are not
					// enabled here.
					btnUserReadMultiBlock.Enabled = false;
					btnUserReadSingleBlock.Enabled = false;
					btnUserWriteSingleBlock.Enabled = false;
					btnGetUserBlockSize_Click(null, null);
				}
				//*************************2012.2.23 add Custom Function*************
			}

		}

	}
}
