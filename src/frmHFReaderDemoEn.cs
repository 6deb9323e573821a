/*
 * Part of the demo form's code that drives a reader library through static calls on
 * StaticClassReaderA, passing the shared readerAddr and portIndex, and reports results in controls
 * and in the command log through AddCmdLog. Scan mode is set by packing radio buttons, combo boxes
 * and text boxes into an 11-byte array, and read back by unpacking the same byte layout into the
 * same controls. timerScanMode shows scan output by polling ReadScanModeData while fIsScanMode is
 * true and the form is not closing. The transparent command handlers split a typed hex string into
 * fixed-width header fields and a payload before sending it. The user block handlers rely on
 * UserDefineBlockSize, filled in by the get-length handler, to size buffers and check input, while
 * the parse-mode handlers read the current mode byte, change some bits and write it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using ReaderA;

namespace HFReaderDemo
{
    public partial class frmHFReaderDemo : Form
    {
        /// <summary>
        /// Builds the 11-byte scan-mode array from the controls, sends it with SetScanMode and, on
        /// success, updates the buttons, timer and status label. The button that raised the click
        /// decides bit 0 of byte 0: btnStartScanMode sets it, and any other sender wired to this
        /// handler clears it.
        /// </summary>
        private void btnStartScanMode_Click(Object sender, EventArgs e)
        {
            // Layout, also unpacked by GetScanModeSetting: byte 0 holds mode flags, byte 1
            // input-format flags, bytes 2 to 5 block and byte range indexes, bytes 6 and 7 the
            // separator, bytes 8 and 9 the end mark, and byte 10 is zero. Bytes 7 and 9 stay zero
            // unless a custom mark is chosen.
            Byte[] baScanModeData = new Byte[11];

            int FReaderRet = 0x30;
            int byteMode;
            int byteSeparator;
            int byteEndMark;
            int bitSepecifyStartBlock;
            int bitRfOff;
            int bitLedFlicker;
            int bitBuzzer;
            int bitFlag7;

            // With no port in use it returns with a message box before anything is sent, and
            // fIsScanMode is left unchanged.
            if(GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }

            // Convert.ToByte on a bool gives 1 or 0, which becomes bit 0 of byte 0. fIsScanMode is
            // set from it before the command is sent, whatever the command then returns.
            byteMode = Convert.ToByte(sender == btnStartScanMode);
            if (byteMode == 0)
            {
                 fIsScanMode = false; 
            }
            else
            {
                fIsScanMode = true;
            }
            // Each flag is the negation of its radio button, so a checked button gives 0. For
            // example, radioButton8 checked clears bit 1, and GetScanModeSetting maps a clear bit
            // 1 back to radioButton8.
            byteSeparator      = Convert.ToByte(!radioButton8.Checked);    //radioButton8 = NULL
            byteEndMark        = Convert.ToByte(!radioButton10.Checked);   //radioButton10 = NULL,
            bitSepecifyStartBlock  = Convert.ToByte(!radioButton12.Checked);   //radioButton12 = include
            bitRfOff               = Convert.ToByte(!radioButton14.Checked);   //radioButton14 = Switch rf on
            bitLedFlicker          = Convert.ToByte(!radioButton16.Checked);   //radioButton16 = NO Flicke
            bitBuzzer              = Convert.ToByte(!radioButton18.Checked);   //radioButton18 = buzzer Off
            // These become bits 1 to 7 of byte 0 when it is packed below. For example, start
            // pressed with only radioButton14 and radioButton18 unchecked gives 1 + (1 << 4) + (1
            // << 6) = 0x51.
            bitFlag7               = Convert.ToByte(!radioButton20.Checked);
            

            // 전송 데이터 설정
           
            //ScanMode 설정
            baScanModeData[0]  = (Byte)(byteMode 
                                        + (byteSeparator << 1)
                                        + (byteEndMark << 2)
                                        + (bitSepecifyStartBlock << 3)
                                        + (bitRfOff << 4)
                                        + (bitLedFlicker << 5)
                                        + (bitBuzzer << 6)
                                        + (bitFlag7 << 7));

            //입력형식
            baScanModeData[1]  = Convert.ToByte(rbScanModeWithComAddr.Checked ? 0x01: 0x00);
            // Byte 1 starts from bit 0, which comes from the communication-address radio. Each
            // following line sets or clears one more bit, with an OR or an AND mask, in order from
            // 0x02 up to 0x80. With ComAddr, UID and Hex checked and the others not, byte 1 goes
            // 0x01, then 0x03, then 0x13.
            baScanModeData[1]  = Convert.ToByte(rbScanModeWithUID.Checked ? (baScanModeData[1] | 0x02) : (baScanModeData[1] & 0xfd));
            baScanModeData[1]  = Convert.ToByte(rbScanModeIncludeSpecifyBlock.Checked ? (baScanModeData[1] | 0x04) : (baScanModeData[1] & 0xfb));
            baScanModeData[1]  = Convert.ToByte(rbScanModeWithSecWord.Checked ? (baScanModeData[1] | 0x08) : (baScanModeData[1] & 0xf7));
            baScanModeData[1]  = Convert.ToByte(rbScanModeHex.Checked ? (baScanModeData[1] | 0x10) : (baScanModeData[1] & 0xef));
            baScanModeData[1]  = Convert.ToByte(rbScanModeSwitchRF.Checked ? (baScanModeData[1] | 0x20) : (baScanModeData[1] & 0xdf));
            baScanModeData[1]  = Convert.ToByte(rbScanModeBuzzerOn.Checked ? (baScanModeData[1] | 0x40) : (baScanModeData[1] & 0xbf));
            baScanModeData[1]  = Convert.ToByte(rbScanModeLedFlicker.Checked ? (baScanModeData[1] | 0x80) : (baScanModeData[1] & 0x7f));

            //Block范围
            baScanModeData[2]  = Convert.ToByte(cbScanModeStartBlock.SelectedIndex);//起始block号
            // Bytes 2 to 5 are the combo indexes themselves, so index 0 sends 0. With no selection
            // (index -1), Convert.ToByte on the line above throws OverflowException, while the
            // plain casts here wrap to 0xFF.
            baScanModeData[3]  = (Byte)cbScanModeBlockCount.SelectedIndex;//最大block数

            baScanModeData[4]  = (Byte)cbScanModeStartByte.SelectedIndex;
            baScanModeData[5]  = (Byte)cbScanModeByteCount.SelectedIndex;

            //分隔符
            if (checkBScanModeCoustomSpaceMark.Checked == false)
            {
                // Preset separators are one-hot: index 0 gives 0x01 and index 3 gives 0x08.
                // GetScanModeSetting recovers the index from the position of the set bit.
                baScanModeData[6] = (Byte)(0x01<<cbScanModeSpaceMark.SelectedIndex);
            }
            else
            {
                baScanModeData[6] = 0x80;
                // A custom separator flags byte 6 with 0x80 and puts the mark in byte 7, parsed
                // from the text box as a decimal number. Text "44" sends 44, while text that is
                // not a number from 0 to 255 throws, and nothing is sent.
                baScanModeData[7] = Convert.ToByte(tbScanModeCoustomSpaceMark.Text);
            }

            //结束符
            if (checkBScanModeCoustomEndMark.Checked == false)
            {
                // The end mark uses the same one-hot scheme in byte 8, with a custom value in byte
                // 9 under the 0x80 flag.
                baScanModeData[8] = (Byte)(0x01 << cbScanModeEndMark.SelectedIndex);
            }
            else
            {
                baScanModeData[8] = 0x80;
                baScanModeData[9] = Convert.ToByte(tbScanModeCoustomEndMark.Text);
            }
            // Byte 10 is always sent as zero from this handler.
            baScanModeData[10] = 0x00;              //Fram ID时间间隔（10ms）
            // readerAddr is passed by ref, so the call may update the shared address that later
            // commands use.
            FReaderRet = StaticClassReaderA.SetScanMode(ref readerAddr, baScanModeData, portIndex);
            // The command is logged before the result is checked, so failures appear in the log
            // too.
            AddCmdLog(((Button)sender).Text, FReaderRet);
            if (FReaderRet == 0)
            {
                // Bit 4 of byte 0 is set when radioButton14 is unchecked. button2 and button3,
                // which send SyncScan, are enabled only while that bit is set, the same rule
                // GetScanModeSetting applies.
                if ((baScanModeData[0] & 0x10) == 0)
                {
                    radioButton14.Checked = true;
                    button2.Enabled       = false;
                    button3.Enabled       = false;
                }
                else
                {
                    radioButton13.Checked = true;
                    button2.Enabled       = true;
                    button3.Enabled       = true;
                }

                // Starting arms the polling timer and leaves display-off available. Stopping
                // disables polling and both display buttons.
                if (sender == btnStartScanMode)
                {
                    timerScanMode.Enabled  = true;
                    btnStopScanMode.Enabled  = true;
                    btnStartScanMode.Enabled = false;
                    btnDisplayOn.Enabled = false;
                    btnDisplayOff.Enabled = true;
                    label42.Text = "In ScanMode";
                }
                else
                {
                    timerScanMode.Enabled    = false;
                    btnStopScanMode.Enabled   = false;
                    btnStartScanMode.Enabled  = true;
                    btnDisplayOn.Enabled = false;
                    btnDisplayOff.Enabled = false;
                    label42.Text = "No ScanMode";
                }
            }
        }        

        /// <summary>
        /// Called from each timer tick. It reads whatever the reader returns into a 40960-byte
        /// array and appends it to tbScanModeData as hex or ASCII. A return of 1 appends a
        /// timestamped no-data line, and any other nonzero return appends nothing.
        /// </summary>
        private void DisplayScanModeData()
        {
            Byte[] baRecData = new Byte[40960];
            Int32 iRecDataLen = 0;
            int FReaderRet = 0x30;
            String wtStr;

            FReaderRet = StaticClassReaderA.ReadScanModeData(baRecData, ref iRecDataLen, portIndex);
            if (FReaderRet == 0)
            {
                // radioButton8 decides which radio sets the text form: rbScanModeHex in this
                // branch, radioButton5 in the other.
                if (radioButton8.Checked)        //数据格式ComAdr + UID + Data
                {
                    if (rbScanModeHex.Checked)
                    {
                        // ByteArrayToHexString takes the whole array, so the array is first
                        // trimmed to the received length, while the ASCII path passes the length
                        // directly. With 3 bytes received, only those 3 are converted.
                        Array.Resize(ref baRecData, iRecDataLen);
                        wtStr = ByteArrayToHexString(baRecData);
                    }
                    else
                    {
                        // Encoding.ASCII turns bytes above 0x7F into '?'.
                        wtStr = new string(Encoding.ASCII.GetChars(baRecData, 0, iRecDataLen));
                    }

                    // Appending "\r\n" and then Environment.NewLine leaves a blank line after each
                    // record on Windows.
                    tbScanModeData.AppendText(wtStr);
                    tbScanModeData.AppendText("\r\n");
                    tbScanModeData.AppendText(Environment.NewLine);
                }
                else
                {
                    if (radioButton5.Checked)
                    {   
                        Array.Resize(ref baRecData, iRecDataLen);
                        wtStr = ByteArrayToHexString(baRecData);
                    }
                    else
                    {
                        wtStr = new string(Encoding.ASCII.GetChars(baRecData, 0, iRecDataLen));
                    }

                    tbScanModeData.AppendText(wtStr);
                    tbScanModeData.AppendText("\r\n");
                    tbScanModeData.AppendText(Environment.NewLine);
                }
            }
            if (FReaderRet == 1)
            {
                // ToLongTimeString follows the current culture's time format.
                tbScanModeData.AppendText(DateTime.Now.ToLongTimeString() + "  No New Data .\r\n");
            }
        }

        /// <summary>
        /// Reads the reader's 11-byte scan-mode status and sets the related controls from it, using
        /// the same layout btnStartScanMode_Click packs. Polling is stopped first and restarted
        /// only when bit 0 of byte 0 is set.
        /// </summary>
        private void GetScanModeSetting()
        {
            Byte[] baScanModeData = new Byte[11];
            int FReaderRet = 0x30;

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }

            // Both are cleared before the call, so a failed read leaves polling off without
            // changing any other control.
            fIsScanMode = false;
            timerScanMode.Enabled = false;
            FReaderRet = StaticClassReaderA.GetScanModeStatus(ref readerAddr, baScanModeData, portIndex);
            if (FReaderRet == 0)
            {
                //Data format    
                if ((baScanModeData[0] & 0x02) == 0)
                {
                    radioButton8.Checked  = true;
                    groupBox10.Enabled    = false;
                    groupBox14.Enabled    = false;
                    groupBox15.Enabled    = false;
                    groupBox23.Enabled    = true;
                    groupBox24.Enabled    = true;
                    groupBox25.Enabled    = true;
                    groupBox27.Enabled    = true;
                }
                else
                {
                    radioButton7.Checked  = true;
                    groupBox10.Enabled    = true;
                    groupBox14.Enabled    = true;
                    groupBox15.Enabled    = true;
                    groupBox23.Enabled    = false;
                    groupBox24.Enabled    = false;
                    groupBox25.Enabled    = false;
                    groupBox27.Enabled    = false;
                }

                // end mark 
                if ((baScanModeData[0] & 0x04) == 0)
                    radioButton10.Checked = true;
                else
                    radioButton9.Checked  = true;

                // Specify block range or any block
                if ((baScanModeData[0] & 0x08) == 0)
                    radioButton12.Checked = true;
                else
                    radioButton11.Checked = true;

                //RF On
                if ((baScanModeData[0] & 0x10) == 0)
                {
                    radioButton14.Checked = true;
                    button2.Enabled = false;
                    button3.Enabled = false;
                }
                else
                {
                    radioButton13.Checked = true;
                    button2.Enabled = true;
                    button3.Enabled = true;
                }

                //LED
                if ((baScanModeData[0] & 0x20) == 0)
                    radioButton16.Checked = true;
                else
                    radioButton15.Checked = true;

                //Buzzer
                if ((baScanModeData[0] & 0x40) == 0)
                    radioButton18.Checked = true;
                else
                    radioButton17.Checked = true;

                // Bit 7 maps to radioButton20 when clear and radioButton19 when set, matching how
                // bitFlag7 is packed.
                if ((baScanModeData[0] & 0x80) == 0)
                    radioButton20.Checked = true;
                else
                    radioButton19.Checked = true;
                
                //End 

                //Begin data input format
                if ((baScanModeData[1] & 0x01) == 0x01)
                    rbScanModeWithComAddr.Checked = true;
                else
                    rbScanModeNoComAddr.Checked = true;

                // Each bit of byte 1 picks one of a pair of radio buttons. A set bit picks the
                // option that btnStartScanMode_Click turns into that bit.
                if ((baScanModeData[1] & 0x02) == 0x02)
                    rbScanModeWithUID.Checked = true;
                else
                    rbScanModeNoUID.Checked = true;

                // The include-block bit also enables groupBox26, and only while the bit is set.
                if ((baScanModeData[1] & 0x04) == 0x04)
                {
                    rbScanModeIncludeSpecifyBlock.Checked = true;
                    groupBox26.Enabled = true;
                }
                else
                {
                    rbScanModeExcludeSpecifyBlock.Checked = true;
                    groupBox26.Enabled = false;
                }

                if ((baScanModeData[1] & 0x08) == 0x08)
                    rbScanModeWithSecWord.Checked = true;
                else
                    rbScanModeNoSecWord.Checked = true;

                // Bit 4 chooses hex or ASCII, which DisplayScanModeData uses when radioButton8 is
                // checked.
                if ((baScanModeData[1] & 0x10) == 0x10)
                {
                    rbScanModeHex.Checked = true;
                }
                else
                    rbScanModeAscii.Checked = true;


                if ((baScanModeData[1] & 0x20) == 0x20)
                    rbScanModeSwitchRF.Checked = true;
                else
                    rbScanModeNotSwitchRF.Checked = true;

                if ((baScanModeData[1] & 0x40) == 0x40)
                    rbScanModeBuzzerOn.Checked = true;
                else
                    rbScanModeBuzzerOff.Checked = true;

                if ((baScanModeData[1] & 0x80) == 0x80)
                    rbScanModeLedFlicker.Checked = true;
                else
                    rbScanModeLedNoFlicker.Checked = true;

                // Bytes 2 to 5 go straight back into SelectedIndex. A value past the end of a
                // combo's item list makes the setter throw ArgumentOutOfRangeException.
                cbScanModeStartBlock.SelectedIndex = baScanModeData[2];        //起始block
                cbScanModeBlockCount.SelectedIndex = baScanModeData[3];        //block number

                cbScanModeStartByte.SelectedIndex  = baScanModeData[4];        //起始byte
                cbScanModeByteCount.SelectedIndex = baScanModeData[5];         //ByteCount

                
                //Space Mark
                if ((baScanModeData[6] & 0x80) == 0x80)
                {
                    checkBScanModeCoustomSpaceMark.Checked = true;
                    // Custom marks are shown as decimal text, the same form Convert.ToByte parses
                    // when the mode is set.
                    tbScanModeCoustomSpaceMark.Text = Convert.ToString(baScanModeData[7]);
                }
                else
                {
                    // Preset marks are one-hot, so the index is the position of the set bit:
                    // 0x04 gives 2 and 0x40 gives 6.
                    cbScanModeSpaceMark.SelectedIndex = Convert.ToString(baScanModeData[6], 2).Length - 1;
                }

                //End Mark
                if ((baScanModeData[8] & 0x80) == 0x80)
                {
                    checkBScanModeCoustomEndMark.Checked = true;
                    tbScanModeCoustomEndMark.Text = Convert.ToString(baScanModeData[9]);
                }
                else
                {
                    // The binary string's length minus one gives the position of the set bit. For
                    // example, 0x10 is "10000", length 5, so index 4. A zero byte gives "0" and
                    // index 0.
                    cbScanModeEndMark.SelectedIndex = Convert.ToString(baScanModeData[8], 2).Length - 1;
                }

                // Polling restarts only here, after a successful read that reports scan mode on,
                // and display-off becomes available.
                if ((baScanModeData[0] & 0x01) == 0x01)
                {
                    fIsScanMode = true;
                    timerScanMode.Enabled  = true;
                    btnStartScanMode.Enabled = false;
                    btnDisplayOff.Enabled = true;
                    btnDisplayOn.Enabled = false;
                    btnStopScanMode.Enabled  = true;
                    label42.Text = "In scan mode";
                }
                else
                {
                    fIsScanMode = false;
                    timerScanMode.Enabled = false;
                    btnStartScanMode.Enabled = true;
                    btnDisplayOff.Enabled = false;
                    btnDisplayOn.Enabled = false;
                    btnStopScanMode.Enabled = false;
                    label42.Text = "No scan mode";
                }
            }
        }

        /// <summary>
        /// Disables itself while the read runs, so the interval counts from the end of each read.
        /// It re-arms only while fIsScanMode is true and fIsAppClose is false.
        /// </summary>
        private void timerScanMode_Tick(object sender, EventArgs e)
        {
            timerScanMode.Enabled = false;

            DisplayScanModeData();

            // So a timer started by btnDisplayOn keeps running past one tick only if fIsScanMode
            // is also true. Once the form starts closing, the chain ends after the current tick.
            if ((fIsScanMode == true) && (fIsAppClose == false))
                timerScanMode.Enabled = true;
        }

        private void btnCleanScanModeData_Click(object sender, EventArgs e)
        {
            tbScanModeData.Text = "";
        }

        /// <summary>
        /// Resumes polling without sending anything to the reader, and the tick handler keeps it
        /// going only while fIsScanMode is true.
        /// </summary>
        private void btnDisplayOn_Click(object sender, EventArgs e)
        {
            timerScanMode.Enabled = true;
            btnDisplayOn.Enabled = false;
            btnDisplayOff.Enabled = true;
        }

        /// <summary>
        /// Only pauses output: nothing is sent to the reader.
        /// </summary>
        private void btnDisplayOff_Click(object sender, EventArgs e)
        {
            timerScanMode.Enabled = false;
            btnDisplayOn.Enabled = true;
            btnDisplayOff.Enabled = false;
        }

        /// <summary>
        /// Sends a raw command typed as hex. The first two hex digits are passed separately as
        /// cmdDatalen and the rest as the payload. For example, "02 AB CD" gives cmdDatalen 0x02
        /// and payload AB CD.
        /// </summary>
        private void btnTransparentRead_Click(object sender, EventArgs e)
        {
            Byte[] baSendData;
            Byte[] baRecData = new Byte[256];
            int FReaderRet = 0x30;
            String cmd;
            Byte ErrCode = 0;
            Byte byteCMDLen = 0;
            Byte cmdDatalen = 0;

            tbResponeTramsparentRead.Text = "";

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            if (tbCmdTramsparentRead.Text == "")
            {
                MessageBox.Show("Input Command Data");
                return;
            }
            // Spaces are stripped, so bytes may be grouped freely, but at least two hex digits are
            // needed for the leading byte.
            cmd = tbCmdTramsparentRead.Text.Replace(" ", "");
            if (cmd.Length < 2)
            {
                MessageBox.Show("Command Too Short");
                return;
            }
            baSendData = new Byte[cmd.Length / 2];
            // Convert.ToByte with base 16 throws FormatException on non-hex characters.
            cmdDatalen = Convert.ToByte(cmd.Substring(0, 2), 16);
            cmd = cmd.Remove(0, 2);
            baSendData = HexStringToByteArray(cmd);
            FReaderRet = StaticClassReaderA.TransparentRead(ref readerAddr, cmdDatalen, (Byte)baSendData.Length, baSendData, ref byteCMDLen, baRecData, ref ErrCode, portIndex);
            // The array is cut to byteCMDLen, the count the call reports, before the result is
            // checked, and the response box is filled only on success.
            Array.Resize(ref baRecData, byteCMDLen);
            if (FReaderRet == 0)
            {
                tbResponeTramsparentRead.Text = ByteArrayToHexString(baRecData);
            }
            // ErrCode goes to the log together with the return value.
            AddCmdLog(btnTransparentRead.Text, FReaderRet, ErrCode);
        }

        /// <summary>
        /// Works like the read handler with a longer header: 8 hex digits give the 4 mask bytes,
        /// the next 2 the mask bit length, and the rest the payload. For example, "FFFF0000 10
        /// 2201" gives mask FF FF 00 00, maskBitLen 16 and payload 22 01.
        /// </summary>
        private void btnTransparentWrite_Click(object sender, EventArgs e)
        {
            Byte[] baSendData;
            Byte[] baRecData = new Byte[256];
            Byte[] baMask = new Byte[4];
            int FReaderRet = 0x30;
            String cmd;
            Byte errCode = 0;
            Byte maskBitLen;
            Byte cmdDataLen = 0;

            tbResponeTramsparentWrite.Text = "";

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            if (tbCmdTramsparentWrite.Text == "")
            {
                MessageBox.Show("Input Command Data");
                return;
            }
            cmd = tbCmdTramsparentWrite.Text.Replace(" ", "");
            // Ten digits is exactly the header, so a ten-digit command sends an empty payload.
            if (cmd.Length < 10)
            {
                MessageBox.Show("Command Too Short");
                return;
            }
            // Substring offsets count hex digits, two per byte.
            baMask = HexStringToByteArray(cmd.Substring(0, 8));
            maskBitLen = Convert.ToByte(cmd.Substring(8, 2), 16);
            baSendData = HexStringToByteArray(cmd.Substring(10, cmd.Length - 10));
            FReaderRet = StaticClassReaderA.TransparentWrite(ref readerAddr, baMask, maskBitLen, (Byte)baSendData.Length, baSendData, ref cmdDataLen, baRecData, ref errCode, portIndex);
            Array.Resize(ref baRecData, cmdDataLen);
            if (FReaderRet == 0)
            {
                tbResponeTramsparentWrite.Text = ByteArrayToHexString(baRecData);
            }
            AddCmdLog(btnTransparentWrite.Text, FReaderRet, errCode);
        }

        /// <summary>
        /// The header is 4 hex digits for the two response-time bytes and 2 for the flag, followed
        /// by the payload, so at least 6 digits are needed. For example, "0100 01 20" gives
        /// response time 01 00, flag 1 and payload 20.
        /// </summary>
        private void btnTransparentSpecifyResponeTime_Click(object sender, EventArgs e)
        {
            Byte[] baSendData;
            Byte[] baRecData = new Byte[256];
            Byte[] baResponeTime = new Byte[2];
            int FReaderRet = 0x30;
            String cmd;
            Byte errCode = 0;
            Byte byteResponeTimeFlag;
            Byte cmdDataLen = 0;

            tbResponeTransparentSpecifyResponeTime.Text = "";

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            if (tbCmdTransparentSpecifyResponeTime.Text == "")
            {
                MessageBox.Show("Input Command Data");
                return;
            }
            cmd = tbCmdTransparentSpecifyResponeTime.Text.Replace(" ", "");
            if (cmd.Length < 6)
            {
                MessageBox.Show("Command Too Short");
                return;
            }
            baResponeTime = HexStringToByteArray(cmd.Substring(0, 4));
            byteResponeTimeFlag = Convert.ToByte(cmd.Substring(4, 2), 16);
            baSendData = HexStringToByteArray(cmd.Substring(6, cmd.Length - 6));
            FReaderRet = StaticClassReaderA.TransparentCustomizedCmd(ref readerAddr, baResponeTime, byteResponeTimeFlag, (Byte)baSendData.Length, baSendData, ref cmdDataLen, baRecData, ref errCode, portIndex);
            Array.Resize(ref baRecData, cmdDataLen);
            if (FReaderRet == 0)
            {
                tbResponeTransparentSpecifyResponeTime.Text = ByteArrayToHexString(baRecData);
            }
            // Logged under a fixed name instead of the button text.
            AddCmdLog("TransparentCustomizedCmd", FReaderRet, errCode);

        }

        /// <summary>
        /// The combo index is one less than the length sent: index 0 sends 1, and index 7 sends 8.
        /// </summary>
        private void btnSetUserBlockSize_Click(object sender, EventArgs e)
        {
            int FReaderRet = 0x30;
            Byte userBlockSize = 0x00;

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            userBlockSize = (Byte)(cbUserBlockSizeSet.SelectedIndex + 0x01);
            FReaderRet = StaticClassReaderA.SetUserDefinedBlockLength(ref readerAddr, ref userBlockSize, portIndex);

            AddCmdLog("User defined block length", FReaderRet);
        }

        /// <summary>
        /// Reads the user block length and stores it in UserDefineBlockSize, which the user read
        /// and write handlers use to size buffers and check input. Until this succeeds, those
        /// handlers use whatever value the field already holds.
        /// </summary>
        private void btnGetUserBlockSize_Click(object sender, EventArgs e)
        {
            int FReaderRet = 0x30;
            Byte blockReadyToGet = 0;
            
            tbUserBlockSizeGet.Text = "";
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            FReaderRet = StaticClassReaderA.GetUserDefinedBlocklength(ref readerAddr, ref blockReadyToGet, portIndex);
            if (FReaderRet == 0)
            {
                // Shown as two-digit decimal after a leading space, so 4 becomes " 04".
                tbUserBlockSizeGet.Text = " " + Convert.ToString(blockReadyToGet, 10).PadLeft(2, '0');
                textBox1.Text = " " + Convert.ToString(blockReadyToGet, 10).PadLeft(2, '0');
                UserDefineBlockSize = blockReadyToGet;
                // Two hex digits per byte, so a 4-byte block allows 8 characters, the exact length
                // btnUserWriteSingleBlock_Click requires.
                tbUserDataToWrite.MaxLength = UserDefineBlockSize * 2;

            }
            AddCmdLog("Get user defined block length", FReaderRet);
        }

        /// <summary>
        /// Shared by the user-tab inventory buttons. It clears cbUserUidList, swaps in the matching
        /// main-tab button as sender, and calls btnNewInventoryScanNoAFI_Click with it. Any sender
        /// not listed becomes btnNewInventoryScanNoAFI.
        /// </summary>
        private void btnUserNewInventoryScanNoAFI_Click(object sender, EventArgs e)
        {
            cbUserUidList.Items.Clear();

            if (sender == btnUserContinueInventoryScanNoAFI) sender = btnContinueInventoryScanNoAFI;
            else if (sender == btnUserNewInventoryScanWithAFI) sender = btnNewInventoryScanWithAFI;
            else if (sender == btnUserContinueInventoryScanWithAFI) sender = btnContinueInventoryScanWithAFI;
            else sender = btnNewInventoryScanNoAFI;

            btnNewInventoryScanNoAFI_Click(sender, e);
        }

        /// <summary>
        /// Reads one block using the user-defined length. Address mode sends 0xa0 with the selected
        /// UID, and the other mode sends 0xa1 without one.
        /// </summary>
        private void btnUserReadSingleBlock_Click(object sender, EventArgs e)
        {
            Byte inAdrMode = 0;
            Byte errCode = 0; 
            int FReaderRet = 0x30;
            Byte blockAdr = 0;
            Byte[] uid = new Byte[8];
            Byte[] blockData = new Byte[8];

            tbUserDataGetted.Text = "";

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            blockAdr = (Byte)cbUserBlockNumber.SelectedIndex;
            inAdrMode = 0xa0;
            if (rbtnUserAddressMode.Checked == false)
            {
                inAdrMode = 0xa1;
            }
            if (rbtnUserAddressMode.Checked == true)
            {
                // In address mode a UID must be selected, and its text is parsed as hex.
                if ((cbUserUidList.Items.Count == 0) || (cbUserUidList.SelectedItem == null))
                {
                    MessageBox.Show("Select UID");
                    return;
                }
                uid = HexStringToByteArray(cbUserUidList.SelectedItem.ToString());
            }

            FReaderRet = StaticClassReaderA.CustomizedReadSingleBlock(ref readerAddr, ref inAdrMode, uid, blockAdr, blockData, ref errCode, portIndex);
            if (FReaderRet == 0)
            {
                // The output is trimmed to UserDefineBlockSize + 1 bytes, and a space is inserted
                // after the first byte. With size 4 and bytes 00 11 22 33 44, it shows "00
                // 11223344".
                Array.Resize(ref blockData, UserDefineBlockSize + 1);
                tbUserDataGetted.Text = (ByteArrayToHexString(blockData).Replace(" ", "")).Insert(2, " ");
            }
            AddCmdLog(btnUserReadSingleBlock.Text, FReaderRet, errCode);
        }

        /// <summary>
        /// Reads the range from the start block to the end block in one call and shows each block
        /// as a row in a new frmMultipleBlockDataList window.
        /// </summary>
        private void btnUserReadMultiBlock_Click(object sender, EventArgs e)
        {
            Byte inAdrMode = 0;
            Byte errCode = 0;
            int FReaderRet = 0x30;
            Byte firstBlock = 0;
            Byte blockCount = 0;
            Byte singleBlockDateLen = 0;
            Byte[] uid = new Byte[8];
            int i;
            Byte[] blockDataBytes;
            frmMultipleBlockDataList frmBlockDataList;
            String strDataGetted;
            String strDataOneBlock;

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }

            if ((rbtnUserAddressMode.Checked == true) && ((cbUserUidList.Items.Count == 0) || (cbUserUidList.SelectedItem == null)))
            {
                MessageBox.Show("Select UID");
                return;
            }

            firstBlock = (Byte)cbUserStartBlockNumber.SelectedIndex;

            // An end block before the start block is rejected, and equal values give one block.
            if (cbUserEndBlockNumber.SelectedIndex < firstBlock)
            {
                MessageBox.Show("Block Number Error");
                return;
            }

            // For example, start 2, end 4 and size 4 give blockCount 3 and a 15-byte buffer, five
            // bytes per block.
            blockCount = (Byte)(cbUserEndBlockNumber.SelectedIndex - firstBlock + 1);
            singleBlockDateLen = UserDefineBlockSize;

            blockDataBytes = new Byte[(singleBlockDateLen + 1) * blockCount];

            inAdrMode = 0xa0;
            if (rbtnUserAddressMode.Checked == false)
                inAdrMode = 0xa1;

            if (rbtnUserAddressMode.Checked == true)
                uid = HexStringToByteArray(cbUserUidList.SelectedItem.ToString());

            FReaderRet = StaticClassReaderA.CustomizedReadMultipleBlock(ref readerAddr, ref inAdrMode, uid, firstBlock, blockCount, blockDataBytes, ref errCode, portIndex);
            if (FReaderRet == 0)
            {
                frmBlockDataList = new frmMultipleBlockDataList();
                strDataGetted = ByteArrayToHexString(blockDataBytes).Replace(" ", "");
                //16进制格式
                for (i = firstBlock; i < cbUserEndBlockNumber.SelectedIndex + 1; i++)
                {
                    // Each block takes (size + 1) * 2 hex digits. With size 4, block 3 in the
                    // range above starts at (3 - 2) * 10 = 10 and runs 10 digits.
                    strDataOneBlock = strDataGetted.Substring((i - firstBlock) * (singleBlockDateLen + 1) * 2, (singleBlockDateLen + 1) * 2);
                    frmBlockDataList.ListView1.Items.Add(i.ToString());
                    // Rows are added in order, so row i - firstBlock is the row just added.
                    frmBlockDataList.ListView1.Items[i - firstBlock].SubItems.Add(strDataOneBlock.Insert(2, " "));
                }
                frmBlockDataList.Show();
            }
            AddCmdLog(btnReadMultiBlock.Text, FReaderRet, errCode);
        }

        /// <summary>
        /// Writes one block of exactly UserDefineBlockSize bytes typed as hex.
        /// </summary>
        private void btnUserWriteSingleBlock_Click(object sender, EventArgs e)
        {
            Byte inAdrMode = 0;
            Byte errCode = 0;
            int FReaderRet = 0x30;
            Byte blockAdr = 0;
            Byte[] uid = new Byte[8];
            Byte[] writeDataByte;

            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }

            // The length must be exactly twice UserDefineBlockSize, so with size 4 a 7-character
            // entry is rejected.
            if (tbUserDataToWrite.Text.Length != (UserDefineBlockSize * 2))
            {
                MessageBox.Show("Input Correct data");
                return;
            }
            if ((rbtnUserAddressMode.Checked == true) && ((cbUserUidList.Items.Count == 0) || (cbUserUidList.SelectedItem == null)))
            {
                MessageBox.Show("Select UID");
                return;
            }

            writeDataByte = new Byte[UserDefineBlockSize];
            writeDataByte = HexStringToByteArray(tbUserDataToWrite.Text);

            if (rbtnUserAddressMode.Checked == true)
                uid = HexStringToByteArray(cbUserUidList.SelectedItem.ToString());
            blockAdr = (Byte)cbUserBlockNumber.SelectedIndex;

            // Write type 0 uses 0xa0 or 0xa1 like the reads. Any other type adds 0x08, giving 0xa8
            // or 0xa9, and the second value of each pair is for the non-address mode.
            if (cbUserWriteType.SelectedIndex == 0)
            {
                inAdrMode = 0xa0;
                if (rbtnUserAddressMode.Checked == false)
                    inAdrMode = 0xa1;
            }
            else
            {
                inAdrMode = 0xa8;
                if (rbtnUserAddressMode.Checked == false)
                    inAdrMode = 0xa9;
            }
            FReaderRet = StaticClassReaderA.CustomizedWriteSingleBlock(ref readerAddr, ref inAdrMode, uid, blockAdr, writeDataByte, UserDefineBlockSize, ref errCode, portIndex);
            AddCmdLog(btnWriteSingleBlock.Text, FReaderRet, errCode);
        }

        /// <summary>
        /// Refills the three block-number combos with 0 through the chosen maximum index, so index
        /// 3 gives "0" to "3". Clearing first keeps repeated changes from stacking entries, and
        /// each combo is then set to 0.
        /// </summary>
        private void cbUserMaxBlock_SelectedIndexChanged(object sender, EventArgs e)
        {
            int numInit;
            cbUserBlockNumber.Items.Clear();
            cbUserStartBlockNumber.Items.Clear();
            cbUserEndBlockNumber.Items.Clear();
            for (numInit = 0; numInit < (cbUserMaxBlockNum.SelectedIndex + 1); numInit++)
            {
                cbUserBlockNumber.Items.Add(numInit.ToString());
                cbUserStartBlockNumber.Items.Add(numInit.ToString());
                cbUserEndBlockNumber.Items.Add(numInit.ToString());
            }
            cbUserBlockNumber.SelectedIndex = 0;
            cbUserStartBlockNumber.SelectedIndex = 0;
            cbUserEndBlockNumber.SelectedIndex = 0;
        }

        /// <summary>
        /// Each parse-mode radio disables itself and enables its partner, so the current choice
        /// cannot be clicked again, and then calls SetParseMode.
        /// </summary>
        private void rbParseModeWPPM_Click(object sender, EventArgs e)
        {
            rbParseModeDPPM.Enabled = true;
            rbParseModeWPPM.Enabled = false;
            SetParseMode();
        }

        private void rbParseModeDPPM_Click(object sender, EventArgs e)
        {
            rbParseModeDPPM.Enabled = false;
            rbParseModeWPPM.Enabled = true;
            SetParseMode();
        }

        /// <summary>
        /// The modulation pair follows the same pattern.
        /// </summary>
        private void rbModulation100_Click(object sender, EventArgs e)
        {
            rbModulation10.Enabled = true;
            rbModulation100.Enabled = false;
            SetParseMode();
        }

        private void rbModulation10_Click(object sender, EventArgs e)
        {
            rbModulation100.Enabled = true;
            rbModulation10.Enabled = false;
            SetParseMode();
        }

        /// <summary>
        /// Selecting a UID always enables gbpOtherCmd. The AFI, DSFID and system-info controls are
        /// enabled only when tbReaderInfoType holds neither of the two listed type names.
        /// </summary>
        private void cbUIDListforInfo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((tbReaderInfoType.Text != "Mivano_HF_001Lite") && (tbReaderInfoType.Text != "Mivano_HF_201Lite"))
            {
                gbpAFI.Enabled = true;
                gbpDSFID.Enabled = true;
                btnGetSystemInfo.Enabled = true;
            }
            gbpOtherCmd.Enabled = true;
        }

        /// <summary>
        /// Disables btnSelect and btnStayQuite, and leaves the UID list usable only in address
        /// mode.
        /// </summary>
        private void rbSelectMode_Click(object sender, EventArgs e)
        {
            btnSelect.Enabled = false;
            btnStayQuite.Enabled = false;
            cbUIDListforInfo.Enabled = (rbAddressMode.Checked == true);
        }

        /// <summary>
        /// Choosing a start block makes the multi-block read available.
        /// </summary>
        private void cbBeginBlok_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnReadMultiBlock.Enabled = true;
        }

        private void cbBlockNumToOperation_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnReadSingleBlock.Enabled = true;
            btnReadMultiBlock.Enabled = true;
            btnWriteSingleBlock.Enabled = true;
            btnLcokBlock.Enabled = true;
        }

        private void cbUserBlockNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnUserReadMultiBlock.Enabled = true;
            btnUserReadSingleBlock.Enabled = true;
            btnUserWriteSingleBlock.Enabled = true;
        }

        /// <summary>
        /// Sets fIsAppClose so timerScanMode_Tick stops re-arming after its current read.
        /// fIsScanMode and fIsTestMode are also set to true.
        /// </summary>
        private void frmHFReader000Demo_FormClosing(object sender, FormClosingEventArgs e)
        {
            fIsAppClose = true;
            fIsScanMode = true;
            fIsTestMode = true;
        }

        /// <summary>
        /// Entry 0 offers four fixed baud rates, with 115200bps preselected at index 3. Other
        /// entries get a single Auto entry.
        /// </summary>
        private void cbComPortList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox_baud.Items.Clear();
            if(cbComPortList.SelectedIndex == 0)
            {
                ComboBox_baud.Items.Add("19200bps");
                ComboBox_baud.Items.Add("38400bps");
                ComboBox_baud.Items.Add("57600bps");
                ComboBox_baud.Items.Add("115200bps");
                ComboBox_baud.SelectedIndex = 3;
            }
            else
            {
                    ComboBox_baud.Items.Add("Auto");
                    ComboBox_baud.SelectedIndex = 0;
            }
        }
        private void groupBox7_Enter(object sender, EventArgs e)
        {

        }

        //ParseMode
        private void button1_Click(object sender, EventArgs e)
        {
            // Reads the parse mode into Get_ParseMode. Only when radioButton1 is checked does it
            // set 0x08 and rewrite bits 1 and 2 from comboBox_baud2, and the new byte is sent only
            // if the read returned 0.
            Byte temp = 0;
            int ret = ReaderA.StaticClassReaderA.GetParseMode(ref readerAddr, ref Get_ParseMode, portIndex);
            if (radioButton1.Checked)
            {
                Get_ParseMode = Convert.ToByte(Get_ParseMode | 0x08);
                // Index 0 clears both bits (0xf9), index 1 sets 0x02 and clears 0x04, index 2 does
                // the reverse, and index 3 sets both. For example, mode 0x00 with index 2 becomes
                // 0x08, then (0x08 & 0xfd) | 0x04 = 0x0C. With no selection, the default case
                // leaves temp at 0.
                switch (comboBox_baud2.SelectedIndex)
                {
                    case 0:
                        temp = Convert.ToByte(Get_ParseMode & 0xf9);
                        break;
                    case 1:
                        temp = Convert.ToByte((Get_ParseMode & 0xfb) | 0x02);
                        break;
                    case 2:
                        temp = Convert.ToByte((Get_ParseMode & 0xfd) | 0x04);
                        break;
                    case 3:
                        temp = Convert.ToByte((Get_ParseMode) | 0x06);
                        break;
                    default:
                        break;
                }
            }
            else temp = Get_ParseMode;
            if (ret == 0)
            {
                fCmdRet = ReaderA.StaticClassReaderA.SetParseMode(ref readerAddr, ref temp, portIndex);
            }
            AddCmdLog("SetParseMode", fCmdRet);
        }

        private void rbParseModeDPPM_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Turns on bit 0x20 of the parse mode. The radio pair is switched before the call and
        /// switched back when SetParseMode returns nonzero, so the controls keep showing the
        /// previous setting after a failure.
        /// </summary>
        private void radioButton3_Click(object sender, EventArgs e)
        {
            Byte temp = 0;
            int ret = ReaderA.StaticClassReaderA.GetParseMode(ref readerAddr, ref Get_ParseMode, portIndex);
            if (ret == 0)
            {
                if (radioButton3.Checked)
                {
                    radioButton3.Enabled = false;
                    radioButton3.Checked = true;
                    radioButton4.Enabled = true;
                    radioButton4.Checked = false;
                    // For example, mode 0x08 becomes 0x28, and other bits are kept because they
                    // come from the fresh read.
                    temp = Convert.ToByte(Get_ParseMode | 0x20);
                    fCmdRet = ReaderA.StaticClassReaderA.SetParseMode(ref readerAddr, ref temp, portIndex);
                    if (fCmdRet != 0x00)
                    {
                        radioButton3.Checked = false;
                        radioButton3.Enabled = true;
                        radioButton4.Checked = true;
                        radioButton4.Enabled = false;
                    }

                }
            }
            AddCmdLog("Enable Inventory Acceleration ", fCmdRet);
        }

        /// <summary>
        /// The reverse of radioButton3_Click: clears bit 0x20 with mask 0xdf, so 0x28 becomes 0x08,
        /// and restores the radios if the write fails.
        /// </summary>
        private void radioButton4_Click(object sender, EventArgs e)
        {
            Byte temp = 0;
            int ret = ReaderA.StaticClassReaderA.GetParseMode(ref readerAddr, ref Get_ParseMode, portIndex);
            if (ret == 0)
            {
                if (radioButton4.Checked)
                {
                    radioButton3.Enabled = true;
                    radioButton3.Checked = false;
                    radioButton4.Enabled = false;
                    radioButton4.Checked = true;
                    temp = Convert.ToByte(Get_ParseMode & 0xdf);
                    fCmdRet = ReaderA.StaticClassReaderA.SetParseMode(ref readerAddr, ref temp, portIndex);
                    if (fCmdRet != 0x00)
                    {
                        radioButton3.Checked = true;
                        radioButton3.Enabled = false;
                        radioButton4.Checked = false;
                        radioButton4.Enabled = true;
                    }
                }
            }
            AddCmdLog("Disabled Inventory Acceleration ", fCmdRet);
        }


        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {

        }


        //ScanMode

        private void tpScanMode_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends SyncScan with 1, and button3 sends 0. Both buttons are enabled only while bit 4 of
        /// scan-mode byte 0 was set by the last set or read.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Byte ScanStatus = 1;
            fCmdRet = ReaderA.StaticClassReaderA.SyncScan(ref readerAddr, ScanStatus, portIndex);
            AddCmdLog("Activate Scanning", fCmdRet);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            Byte ScanStatus = 0;
            fCmdRet = ReaderA.StaticClassReaderA.SyncScan(ref readerAddr, ScanStatus, portIndex);
            AddCmdLog("Deactivate Scanning", fCmdRet);
        }

        private void radioButton7_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Repeats the group-box switch GetScanModeSetting uses when bit 1 is clear. It also checks
        /// radioButton17 and radioButton19, the buttons GetScanModeSetting checks when bits 6 and 7
        /// of byte 0 are set.
        /// </summary>
        private void radioButton8_Click(object sender, EventArgs e)
        {
            groupBox10.Enabled = false;
            groupBox14.Enabled = false;
            groupBox15.Enabled = false;
            groupBox23.Enabled = true;
            groupBox24.Enabled = true;
            groupBox25.Enabled = true;
            groupBox27.Enabled = true;

            radioButton17.Checked = true;
            radioButton19.Checked = true;
        }

    }

}
