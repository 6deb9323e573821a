/*
 * Runs a Windows Forms panel that drives a serial HF tag reader through the static
 * StaticClassReaderA calls, using the fields readerAddr and portIndex as the target of every
 * command. Opening a port enables the general groups, and a reader-information query then names
 * the model, restores the extra tab pages and turns on the parameter groups that model supports.
 * GetCurrentUsePort must run before each command, because it copies the port number out of the
 * selected "COMn" entry into portIndex. Every command result is passed to AddCmdLog, which writes
 * a timestamped text line to the first status-bar panel.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using ReaderA;

namespace HFReaderDemo
{
	public partial class frmHFReaderDemo : System.Windows.Forms.Form
	{
        /// <summary>
        /// Mode byte last read by btnGetReaderInfo_Click or SetParseMode. Bit 0x80 picks the
        /// modulation and bit 0x01 picks the parse mode, and SetParseMode keeps the other bits when
        /// it writes.
        /// </summary>
        private byte Get_ParseMode = 0x00;
        /// <summary>
        /// While true, both AddCmdLog overloads write nothing to the status bar.
        /// </summary>
        private bool fIsAppClose = false;
        private bool fIsTestMode = false;
        private bool fIsScanMode = false;
        //Port numbers of the open ports
        private System.Collections.Generic.List<int> AlreadyOpenPortList = new System.Collections.Generic.List<int>();
        private string DSFIDAndUIDList = "";
        private byte totalCardNumber = 0;
        private byte UserDefineBlockSize = 0;
        //No port open: the reader pages out and the reader commands disabled
        private void InitializeBtnEnable()
        {
            tabControl1.TabPages.Remove(tpTestMode);
            tabControl1.TabPages.Remove(tpScanMode);
            tabControl1.TabPages.Remove(tpCoustomDataLen);
            tabControl1.TabPages.Remove(tpTransparent);
            gbpsetbaud.Enabled = false;
            gbpebpsetting.Enabled = false;
            groupBox9.Enabled = false;
            groupBox16.Enabled = false;
            gbpacc.Enabled = false;
            gbpAFI.Enabled = false;
            gbpDSFID.Enabled = false;
            gbpOtherCmd.Enabled = false;
            gbpRelay.Enabled = false;
            gbpOutput.Enabled = false;
            gbpWriteAddr.Enabled = false;
            gbpANT.Enabled = false;
            gbpScanTime.Enabled = false;
            gbpReceiveChannel.Enabled = false;
        }
        /// <summary>
        /// Reads the reader's address, version, type and scan time, and then sets up the form for
        /// that model. Other handlers call it with a null sender so it queries the current
        /// readerAddr instead of the address box. For example, the port-list handler sets 0xFF
        /// first, and btnWriteAddress_Click passes the newly written address.
        /// </summary>
        private void btnGetReaderInfo_Click(object sender, System.EventArgs e)
        {
            byte[] VersionInfo = new byte[2];
            byte[] VersionInfo1 = new byte[2];
            byte ReaderType = 0x00;
            byte InventoryScanTime = 0x00;
            int CmdRet = 0x30;
            int CmdRet1 = 0x30;

            // The old values are cleared first, so a failed query leaves the info boxes empty and
            // does not show the previous reader's values.
            ClearReaderInformation();
            // With no port in the opened list, the form is put back into its closed state before
            // the query runs.
            if (cbAlreadyOpenedPortList.Items.Count == 0)
                InitializeBtnEnable();
            // Only a real button click reads the address box. When a blank box is found, the
            // method returns before any reader call.
            if (sender == btnGetReaderInfo)
            {
                if (tbReaderAddr.Text != "")
                    readerAddr = Convert.ToByte(tbReaderAddr.Text, 16);
                else
                {
                    MessageBox.Show("Input reader address");
                    return;
                }
            }
            textBox6.Text = "";
            // Sends the query on the port selected by portIndex. CmdRet stays 0x30, which is
            // "Communication error" in the return-code table, until the call replaces it.
            CmdRet = StaticClassReaderA.GetReaderInformation(ref readerAddr, VersionInfo, ref ReaderType, VersionInfo1, ref InventoryScanTime, portIndex);
            // All tab, group and label setup below depends on this single success check. On
            // failure the form keeps its current enabled state and only the parse-mode query and
            // the log still run.
            if (CmdRet == 0x00)
            {
                textBox6.Text = "Mivano HF";
                tbReadInfoAddr.Text = Convert.ToString(readerAddr, 16).PadLeft(2, '0').ToUpper();
                // Both numbers are left-padded to two digits, so a minor of 5 shows as "05". The
                // text built here feeds the version compare further down.
                tbReaderInfoVersion.Text = Convert.ToString(VersionInfo[0], 10).PadLeft(2, '0') +
                    "." + Convert.ToString(VersionInfo[1], 10).PadLeft(2, '0');
                tbReaderInfoType.Text = GetReaderType(ReaderType);
                // The protocol text is set only when bit 0x08 of the second byte is set. Otherwise
                // the box stays empty after ClearReaderInformation.
                if ((VersionInfo1[1] & 0x08) == 0x08)
                {
                    tbReaderInfoProtocol.Text = "ISO/IEC 15693";
                }
                tbReaderInfoInventoryScanTime.Text = InventoryScanTime.ToString().ToUpper();
                // The pages are reinserted at indexes 1 to 4 in this order. Each index assumes the
                // pages before it are already present, so changing the order changes where the
                // pages land.
                if (tabControl1.TabPages.IndexOf(tpTestMode) < 0)
                    tabControl1.TabPages.Insert(1, tpTestMode);
                if (tabControl1.TabPages.IndexOf(tpScanMode) < 0)
                    tabControl1.TabPages.Insert(2, tpScanMode);
                if (tabControl1.TabPages.IndexOf(tpCoustomDataLen) < 0)
                    tabControl1.TabPages.Insert(3, tpCoustomDataLen);
                if (tabControl1.TabPages.IndexOf(tpTransparent) < 0)
                    tabControl1.TabPages.Insert(4, tpTransparent);
                // Picks the group-enabling method from the model name that GetReaderType produced.
                // A name with no case here, such as an empty one from an unknown type byte, leaves
                // the parameter groups disabled.
                switch (tbReaderInfoType.Text)
                {
                    case "Mivano_HF_037": HFReader037SREnable(); break;
                    case "Mivano_HF_036": HFReader036SREnable(); break;
                    case "Mivano_HF_036SC": HFReader036SREnable(); break;
                    case "Mivano_HF_036CF": HFReader036SREnable(); break;
                    case "Mivano_HF_296A": HFReader296AEnable(); break;
                    case "Mivano_HF_296": HFReader296AEnable(); break;
                    case "Mivano_HF_293T": HFReader293TEnanle(); break;
                    case "Mivano_HF_093T": HFReader293TEnanle(); break;
                    case "Mivano_HF_292T": HFReader292TEnanle(); break;
                    case "Mivano_HF_092T": HFReader292TEnanle(); break;
                    case "Mivano_HF_291T": HFReader291TEnanle(); break;
                    case "Mivano_HF_091T": HFReader291TEnanle(); break;
                    case "Mivano_HF_293A": HFReader293AEnable(); break;
                    case "Mivano_HF_093A": HFReader293AEnable(); break;
                    case "Mivano_HF_292A": HFReader292AEnable(); break;
                    case "Mivano_HF_092A": HFReader292AEnable(); break;
                    case "Mivano_HF_291F": HFReader291FEnable(); break;
                    case "Mivano_HF_091F": HFReader291FEnable(); break;
                    case "Mivano_HF_291": HFReader291Enable(); break;
                    case "Mivano_HF_091": HFReader291Enable(); break;
                    case "Mivano_HF_203T": HFReader203TEnable(); break;
                    case "Mivano_HF_003T": HFReader203TEnable(); break;
                    case "Mivano_HF_202T": HFReader202TEnable(); break;
                    case "Mivano_HF_002T": HFReader202TEnable(); break;
                    case "Mivano_HF_201T": HFReader201TEnable(); break;
                    case "Mivano_HF_001T": HFReader201TEnable(); break;
                    case "Mivano_HF_203A": HFReader203AEnable(); break;
                    case "Mivano_HF_003A": HFReader203AEnable(); break;
                    case "Mivano_HF_202A": HFReader202AEnable(); break;
                    case "Mivano_HF_002A": HFReader202AEnable(); break;
                    case "Mivano_HF_201Lite":
                    case "Mivano_HF_001Lite": HFReader201LiteEnable(); break;
                    case "Mivano_HF_201":
                    case "Mivano_HF_001": HFReader201Enable(); break;
                    default: break;
                }
                // This is an ordinal-style compare of the padded version text. For example "06.01"
                // or "10.02" sorts after "06.00" because of the first differing digit, so those
                // readers run GetParseMode, while "06.00" itself or "05.09" do so only when the
                // type is one of the listed names.
                if (string.Compare(tbReaderInfoVersion.Text, "06.00") > 0
                    || tbReaderInfoType.Text == "Mivano_HF_001T"
                    || tbReaderInfoType.Text == "Mivano_HF_002T"
                    || tbReaderInfoType.Text == "Mivano_HF_003T"
                    || tbReaderInfoType.Text == "Mivano_HF_091T"
                    || tbReaderInfoType.Text == "Mivano_HF_093T"
                    || tbReaderInfoType.Text == "Mivano_HF_293T"
                    || tbReaderInfoType.Text == "Mivano_HF_092T"
                    || tbReaderInfoType.Text == "Mivano_HF_201T"
                    || tbReaderInfoType.Text == "Mivano_HF_202T"
                    || tbReaderInfoType.Text == "Mivano_HF_203T"
                    || tbReaderInfoType.Text == "Mivano_HF_291T"
                    || tbReaderInfoType.Text == "Mivano_HF_292T"
                    || tbReaderInfoType.Text == "Mivano_HF_293T"
                    || tbReaderInfoType.Text == "Mivano_HF_296"
                    || tbReaderInfoType.Text == "Mivano_HF_296A"
                    || tbReaderInfoType.Text == "Mivano_HF_001TSC"
                    || tbReaderInfoType.Text == "Mivano_HF_091TSC")
                {
                    GetParseMode();
                }
                // For this model the receive channel is read at once. When it reports RX only, the
                // transparent page that was just inserted above is taken away again.
                if (tbReaderInfoType.Text == "Mivano_HF_296A")
                {
                    btnGetReceiveChannelStatus_Click(null, null);
                    if (tbReceiveChannelStatus.Text == "RXOnly")
                        if (tabControl1.TabPages.IndexOf(tpTransparent) >= 0)
                        {
                            tabControl1.TabPages.Remove(tpTransparent);
                        }
                }
                // These models get LED and buzzer wording for the two outputs. All others get
                // Output1/Output2 with two levels. In both cases the item order feeds the index
                // sum in btnSetOutputStatus_Click.
                if (tbReaderInfoType.Text == "Mivano_HF_037"
                    || tbReaderInfoType.Text == "Mivano_HF_037SC"
                    || tbReaderInfoType.Text == "Mivano_HF_036"
                    || tbReaderInfoType.Text == "Mivano_HF_036SC"
                    || tbReaderInfoType.Text == "Mivano_HF_036CF")
                {
                    label16.Text = "LED";
                    label15.Text = "Buzzer";

                    cbOutput1Status.Items.Clear();
                    cbOutput1Status.Items.Add("Active");
                    cbOutput1Status.Items.Add("Quiet");
                    cbOutput1Status.SelectedIndex = 0;

                    cbOutput2Status.Items.Clear();
                    cbOutput2Status.Items.Add("Green");
                    cbOutput2Status.Items.Add("Red");
                    cbOutput2Status.SelectedIndex = 0;
                }
                else
                {
                    label16.Text = "Output2";
                    label15.Text = "Output1";

                    cbOutput1Status.Items.Clear();
                    cbOutput1Status.Items.Add("Low");
                    cbOutput1Status.Items.Add("Hight");
                    cbOutput1Status.SelectedIndex = 0;

                    cbOutput2Status.Items.Clear();
                    cbOutput2Status.Items.Add("Low");
                    cbOutput2Status.Items.Add("Hight");
                    cbOutput2Status.SelectedIndex = 0;
                }
                StatusBar1.Panels[1].Text = cbAlreadyOpenedPortList.SelectedItem.ToString();
            }
            // This query runs whether or not the information query succeeded. It stores the mode
            // byte in the Get_ParseMode field.
            CmdRet1 = StaticClassReaderA.GetParseMode(ref readerAddr, ref Get_ParseMode, portIndex);
            if (CmdRet1 == 0x00)
            {
                // The same pattern is used for each bit below. The option matching the reader's
                // current state is checked and disabled, and the other one is enabled, so the user
                // can only pick the alternative.
                if ((Get_ParseMode & 0x80) == 0)
                {
                    rbModulation10.Checked = true;
                    rbModulation10.Enabled = false;
                    rbModulation100.Enabled = true;
                }
                else
                {
                    rbModulation100.Checked = true;
                    rbModulation100.Enabled = false;
                    rbModulation10.Enabled = true;
                }
                // Bit 0x01 clear maps to WPPM and set maps to DPPM. For example, a mode byte of
                // 0x81 checks DPPM and 100% modulation.
                if ((Get_ParseMode & 0x01) == 0)
                {
                    rbParseModeWPPM.Checked = true;
                    rbParseModeWPPM.Enabled = false;
                    rbParseModeDPPM.Enabled = true;
                }
                else
                {
                    rbParseModeDPPM.Checked = true;
                    rbParseModeDPPM.Enabled = false;
                    rbParseModeWPPM.Enabled = true;
                }
                // Bit 0x20 picks between radioButton4 (clear) and radioButton3 (set), which
                // SetParseMode does not read.
                if ((Get_ParseMode & 0x20) == 0)
                {
                    radioButton4.Checked = true;
                    radioButton4.Enabled = false;
                    radioButton3.Enabled = true;
                }
                else
                {
                    radioButton3.Checked = true;
                    radioButton3.Enabled = false;
                    radioButton4.Enabled = true;
                }

            }
            AddCmdLog(btnGetReaderInfo.Text, CmdRet);
        }
        /// <summary>
        /// Reads the mode into a local that hides the field of the same name, so the field is not
        /// updated here. Only the four exact values below change the form. A byte with other bits
        /// set, for example 0x21, matches none of them and changes nothing.
        /// </summary>
        private void GetParseMode()
        {
            int CmdRet = 0x30;
            byte Get_ParseMode = 0x00;
            CmdRet = StaticClassReaderA.GetParseMode(ref readerAddr, ref Get_ParseMode, portIndex);
            if (CmdRet == 0x00)
            {

                // This branch only checks and disables the current options. It does not re-enable
                // the opposite ones, unlike the bit-by-bit code in btnGetReaderInfo_Click.
                if (Get_ParseMode == 0x01)//DPPM + 10%ASK
                {
                    rbParseModeDPPM.Checked = true;
                    rbParseModeDPPM.Enabled = false;
                    rbModulation10.Checked = true;
                    rbModulation10.Enabled = false;
                }
                if (Get_ParseMode == 0x81)//DPPM + 100%ASK
                {
                    rbParseModeDPPM.Checked = true;
                    rbParseModeDPPM.Enabled = false;
                    rbModulation100.Checked = true;
                    rbModulation100.Enabled = false;
                }
                if (Get_ParseMode == 0x00)//WPPM + 10%ASK
                {
                    rbParseModeWPPM.Checked = true;
                    rbParseModeWPPM.Enabled = false;
                    rbModulation10.Checked = true;
                    rbModulation10.Enabled = false;
                }
                if (Get_ParseMode == 0x80)//WPPM + 100%ASK
                {
                    rbParseModeWPPM.Checked = true;
                    rbParseModeWPPM.Enabled = false;
                    rbModulation100.Checked = true;
                    rbModulation100.Enabled = false;
                }
            }
            AddCmdLog("Get Parse Mode", CmdRet);
        }
        /// <summary>
        /// Builds the new mode byte from the current reader value so that bits other than 0x80 and
        /// 0x01 are written back unchanged.
        /// </summary>
        private void SetParseMode()
        {
            int CmdRet = 0x30;
            byte Parse_Style = 0x00;

            // The result of this read is overwritten by the set call below. If the read fails, the
            // field keeps whatever value it held before.
            CmdRet = StaticClassReaderA.GetParseMode(ref readerAddr, ref Get_ParseMode, portIndex);

            // Worked example with a current value of 0x21: DPPM+10% gives (0x21 & 0x7F) | 0x01 =
            // 0x21, DPPM+100% gives 0xA1, WPPM+10% gives 0x20, and WPPM+100% gives 0xA0. If no
            // pair is checked, Parse_Style stays 0x00.
            if (rbParseModeDPPM.Checked && rbModulation10.Checked)
            {
                Parse_Style = System.Convert.ToByte((Get_ParseMode & 0x7F) | 0x01);
            }
            if (rbParseModeDPPM.Checked && rbModulation100.Checked)
            {
                Parse_Style = System.Convert.ToByte(Get_ParseMode | 0x81);
            }
            if (rbParseModeWPPM.Checked && rbModulation10.Checked)
            {
                Parse_Style = System.Convert.ToByte(Get_ParseMode & 0x7E);
            }
            if (rbParseModeWPPM.Checked && rbModulation100.Checked)
            {
                Parse_Style = System.Convert.ToByte((Get_ParseMode & 0xFE) | 0x80);
            }
            // Only the result of the set call reaches the log.
            CmdRet = StaticClassReaderA.SetParseMode(ref readerAddr, ref Parse_Style, portIndex);
            AddCmdLog("Set Parse Mode", CmdRet);
        }
        //The reader-parameter groups of the commands each model offers
        private void HFReader201Enable()
        {
            gbpRelay.Enabled = true;
            gbpOutput.Enabled = true;
            gbpWriteAddr.Enabled = true;
            gbpANT.Enabled = true;
            gbpScanTime.Enabled = true;
        }
        /// <summary>
        /// Gets the common parameter groups plus the receive-channel group. The other model methods
        /// below add nothing beyond HFReader201Enable.
        /// </summary>
        private void HFReader296AEnable()
        {
            HFReader201Enable();
            gbpReceiveChannel.Enabled = true;
        }
        private void HFReader036SREnable()
        {
            HFReader201Enable();
        }
        private void HFReader037SREnable()
        {
            HFReader201Enable();
        }
        private void HFReader201LiteEnable()
        {
            HFReader201Enable();
        }
        private void HFReader201TEnable()
        {
            HFReader201Enable();
        }
        private void HFReader202AEnable()
        {
            HFReader201Enable();
        }
        private void HFReader202TEnable()
        {
            HFReader201Enable();
        }
        private void HFReader203AEnable()
        {
            HFReader201Enable();
        }
        private void HFReader203TEnable()
        {
            HFReader201Enable();
        }
        private void HFReader291Enable()
        {
            HFReader201Enable();
        }
        private void HFReader291FEnable()
        {
            HFReader201Enable();
        }
        private void HFReader291TEnanle()
        {
            HFReader201Enable();
        }
        private void HFReader292AEnable()
        {
            HFReader201Enable();
        }
        private void HFReader292TEnanle()
        {
            HFReader201Enable();
        }
        private void HFReader293AEnable()
        {
            HFReader201Enable();
        }
        private void HFReader293TEnanle()
        {
            HFReader201Enable();
        }
        private void ClearReaderInformation()
        {
            tbReadInfoAddr.Text = "";
            tbReaderInfoVersion.Text = "";
            tbReaderInfoType.Text = "";
            tbReaderInfoInventoryScanTime.Text = "";
            tbReaderInfoProtocol.Text = "";
        }
        /// <summary>
        /// Maps the reader's type byte to a model name. Any byte without a case returns an empty
        /// string, which matches no case in the enabling switch or the version checks. Some names
        /// returned here also have no enabling case, so their groups stay disabled.
        /// </summary>
        private string GetReaderType(byte version)
        {
            switch (version)
            {
                case 0x30:
                    return "Mivano_HF_091F";
                case 0x3A:
                    return "Mivano_HF_296";
                case 0x3B:
                    return "Mivano_HF_296A";
                case 0x45:
                    return "Mivano_HF_001";
                case 0x55:
                    return "Mivano_HF_036";
                case 0x58:
                    return "Mivano_HF_038";
                case 0x5C:
                    return "Mivano_HF_036SC";
                case 0x46:
                    return "Mivano_HF_001Lite";
                case 0x47:
                    return "Mivano_HF_003A";
                case 0x71:
                    return "Mivano_HF_003AD";
                case 0x48:
                    return "Mivano_HF_036CF";
                case 0xA1:
                    return "Mivano_HF_201";
                case 0xA2:
                    return "Mivano_HF_203A";
                case 0xA6:
                    return "Mivano_HF_201Lite";
                case 0x80:
                    return "Mivano_HF_091D";
                case 0x5B:
                    return "Mivano_HF_037";
                case 0x5D:
                    return "Mivano_HF_037SC";
                case 0x90:
                    return "Mivano_HF_291";
                case 0xA7:
                    return "Mivano_HF_201D";
                case 0x4B:
                    return "Mivano_HF_002AD";
                case 0xA3:
                    return "Mivano_HF_202AD";
                case 0x81:
                    return "Mivano_HF_092A";
                case 0x82:
                    return "Mivano_HF_093A";
                case 0x93:
                    return "Mivano_HF_291F";
                case 0x91:
                    return "Mivano_HF_292A";
                case 0x92:
                    return "Mivano_HF_293A";
                case 0x70:
                    return "Mivano_HF_001D";
                case 0x8B:
                    return "Mivano_HF_203AGD";
                case 0x72:
                    return "Mivano_HF_203AD";
                case 0x97:
                    return "Mivano_HF_291D";
                case 0x7E:
                    return "Mivano_HF_001T";
                case 0x7F:
                    return "Mivano_HF_201T";
                case 0x8E:
                    return "Mivano_HF_091T";
                case 0x8F:
                    return "Mivano_HF_291T";
                case 0x83:
                    return "Mivano_HF_092T";
                case 0x84:
                    return "Mivano_HF_093T";
                case 0x74:
                    return "Mivano_HF_002T";
                case 0x73:
                    return "Mivano_HF_003T";
                case 0x98:
                    return "Mivano_HF_202T";
                case 0x99:
                    return "Mivano_HF_203T";
                case 0x9A:
                    return "Mivano_HF_292T";
                case 0x9B:
                    return "Mivano_HF_293T";
                case 0x8A:
                    return "Mivano_HF_003AGD";
                case 0x50:
                    return "Mivano_HF_001TSC";
                case 0x51:
                    return "Mivano_HF_191T";
            }
            return "";
        }
		/// <summary>
		/// Opens a serial port to the reader either by automatic scan or by the selected port. On
		/// success it records the port as "COMn" in the opened list and enables the general command
		/// groups.
		/// </summary>
		private void btnOpenComPort_Click(object sender, System.EventArgs e)
		{
            int ScanedPort = -1;
            int ret = 0x30;	//not open
            byte Baud = 0xFF;
            // The finally block restores the cursor and the close button even on the early returns
            // for a blank address or an already-open port.
            try
            {
                this.Cursor = Cursors.WaitCursor;
                btnCloseComPort.Enabled = false;
                if (tbReaderAddr.Text == "")
                {
                    MessageBox.Show("Input Reader Address");
                    return;
                }
                else readerAddr = Convert.ToByte(tbReaderAddr.Text, 16);
                ClearReaderInformation();
                // "Auto" lets the library find the port. ScanedPort receives the port number it
                // found, and portIndex receives its handle.
                if (cbComPortList.SelectedItem.ToString() == "Auto")
                {
                    // The baud combo's index is sent as the baud code. The same code then selects
                    // the matching entry in comboBox_baud2.
                    Baud = Convert.ToByte(ComboBox_baud.SelectedIndex);
                    ret = StaticClassReaderA.AutoOpenComPort(ref ScanedPort, ref readerAddr, Baud, ref portIndex);
                    if (ret == 0x00)
                    {
                        comboBox_baud2.SelectedIndex = Baud;
                        AlreadyOpenPortList.Add(ScanedPort);
                    }
                }
                else
                {
                    // A chosen port is identified by its list index, which is treated as the port
                    // number.
                    ScanedPort = cbComPortList.SelectedIndex;
                    if (cbAlreadyOpenedPortList.Items.Count != 0)
                    {
                        foreach (int i in AlreadyOpenPortList)
                        if (ScanedPort == i)
                        {
                            MessageBox.Show("Port Opened !");
                            return;
                        }
                    }
                    // Tries baud codes 3, 2, 1 and 0 in that order and stops at the first one that
                    // opens. If none succeeds, ret keeps the last failure code.
                    for (int i = 3; i >= 0;i-- )
                    {
                        Baud = Convert.ToByte(i);
                        ret = StaticClassReaderA.OpenComPort(ScanedPort, ref readerAddr, Baud, ref portIndex);
                        if (ret == 0x00)
                        {
                            comboBox_baud2.SelectedIndex = i;
                            break;
                        }
                    }
                }
                AddCmdLog(btnOpenComPort.Text, ret);
                // The opened-list entry, the status-bar port and the enabled groups are updated
                // only on success. Any failure shows a message box.
                if (ret == 0x00)
                {
                    cbAlreadyOpenedPortList.Items.Add("COM" + ScanedPort.ToString());
                    // With an empty list the index goes from -1 to 0 and selects the new entry. A
                    // change of selection raises cbAlreadyOpenedPortList_SelectedValueChanged,
                    // which re-reads the reader information.
                    cbAlreadyOpenedPortList.SelectedIndex = cbAlreadyOpenedPortList.SelectedIndex + 1;
                    StatusBar1.Panels[1].Text = "COM" + ScanedPort.ToString();
                    gbpsetbaud.Enabled = true;
                    gbpebpsetting.Enabled = true;
                    groupBox9.Enabled = true;
                    groupBox16.Enabled = true;
                    gbpacc.Enabled = true;
                }
                else
                {
                    MessageBox.Show("Communication error", "Communication");
                }
            }
            finally 
            {
                this.Cursor = Cursors.Arrow;
                btnCloseComPort.Enabled = true;
            }		
		}
        /// <summary>
        /// Turns a library or reader return code into text for the status bar. Codes from 0x30 up
        /// describe the serial link, and the lower ones describe the reader's reply. An unlisted
        /// code gives an empty string.
        /// </summary>
        private string HFReader000GetReturnCodeDesc(int cmdRet)
        {
            switch (cmdRet)
            {
                case 0x00: return "Success";
                case 0x01: return "Command length wrong";
                case 0x02: return "Command not supported";
                case 0x03: return "Parameter out of range";
                case 0x04: return "Command can't be executed now";
                case 0x05: return "RF field is off";
                case 0x06: return "EEPROM error";
                case 0x0A: return "Inventory scan time overflowed";
                case 0x0B: return "More tags than one inventory scan time could read";
                case 0x0C: return "ISO error";
                case 0x0E: return "No tag to operate";
                case 0x0F: return "The tag reported an error:";
                case 0x30: return "Communication error";
                case 0x31: return "CRC error";
                case 0x32: return "Reply length wrong";
                case 0x33: return "Communication busy";
                case 0x34: return "Busy executing a command";
                case 0x35: return "Port already open";
                case 0x36: return "Port closed";
                case 0x37: return "Invalid handle";
                case 0x38: return "Invalid port";
                default: return "";
            }
        }
        /// <summary>
        /// Turns the tag's own error byte into text. It is appended after the return-code text, so
        /// a 0x0F reply reads as "The tag reported an error:" followed by this description. Zero
        /// and unlisted bytes give an empty string.
        /// </summary>
        private string HFReader000GetErrorCodeDesc(byte errorCode)
        {
            switch (errorCode)
            {
                case 0x01: return "Command not supported";
                case 0x02: return "Command not recognised";
                case 0x03: return "Option not supported";
                case 0x0F: return "Unknown error";
                case 0x10: return "Block not available";
                case 0x11: return "Block already locked, can't be locked again";
                case 0x12: return "Block locked, its content can't be changed";
                case 0x13: return "Block not programmed";
                case 0x14: return "Block not locked";
                default: return "";
            }
        }
        //Add log to Command Log TextBox
        private void AddCmdLog(string cmdStr, int cmdRet, byte errorCode)
        {
            try
            {
                // The check keeps log writes from reaching the status bar while the form is
                // closing.
                if (!fIsAppClose)
                {
                    StatusBar1.Panels[0].Text = "";
                    // The error text is appended even when the command succeeded. A zero error
                    // byte adds only a trailing space.
                    StatusBar1.Panels[0].Text = DateTime.Now.ToLongTimeString() + " "
                        + cmdStr + ": " + HFReader000GetReturnCodeDesc(cmdRet) + " "
                        + HFReader000GetErrorCodeDesc(errorCode);
                }
            }
            finally
            {
            }
        }
        //Add log to Command Log TextBox
        private void AddCmdLog(string cmdStr, int cmdRet)
        {
            try
            {
                if (!fIsAppClose)
                {
                    StatusBar1.Panels[0].Text = "";
                    StatusBar1.Panels[0].Text = DateTime.Now.ToLongTimeString() + " " 
                        + cmdStr + ": " + HFReader000GetReturnCodeDesc(cmdRet);
                }
            }
            finally
            {
            }
        }
        /// <summary>
        /// Closes the selected port and then either switches to another open port or, when none is
        /// left, returns the form to its closed state.
        /// </summary>
        private void btnCloseComPort_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            // GetCurrentUsePort in the next branch also sets portIndex from the selection, and
            // that value is the port that gets closed.
            if (cbAlreadyOpenedPortList.Items.Count == 0 || cbAlreadyOpenedPortList.SelectedItem == null)
            {
                MessageBox.Show("Select Port");
            }
            else if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Port Closed");
            }
            else
            {
                ret = StaticClassReaderA.CloseSpecComPort(portIndex);
                AddCmdLog(btnCloseComPort.Text, ret);
                if (ret == 0x00)
                {
                    Label_Alarm.Visible = false;
                    // Removal goes by the "COMn" text rebuilt from portIndex, so it depends on
                    // portIndex still holding the number parsed from the selected entry.
                    cbAlreadyOpenedPortList.Items.Remove("COM" + portIndex.ToString());
                    AlreadyOpenPortList.Remove(portIndex);
                    // When other ports remain, the first one is selected and its number is parsed
                    // back into portIndex. The text after "COM" gives the number, so "COM12"
                    // yields 12.
                    if (cbAlreadyOpenedPortList.Items.Count != 0)
                    {
                        cbAlreadyOpenedPortList.SelectedIndex = 0;
                        cbAlreadyOpenedPortList.Refresh();
                        string s = cbAlreadyOpenedPortList.SelectedItem.ToString();
                        portIndex = Convert.ToInt16(s.Substring(3, s.Length - 3));
                    }
                    else
                    {
                        InitializeBtnEnable();
                        // Clears the text boxes inside group boxes on each tab page of the form's
                        // second control, but keeps the reader-address box so a port can be
                        // reopened without retyping it. Boxes nested deeper than one group box are
                        // not reached.
                        foreach (Control c in Controls[1].Controls)
                        {
                            if (c is TabPage)
                            {
                                foreach (Control c1 in c.Controls)
                                {
                                    if (c1 is GroupBox)
                                    {
                                        foreach (Control c2 in c1.Controls)
                                        {
                                            if (c2 is TextBox)
                                            {
                                                if (c2.Name != "tbReaderAddr")
                                                    (c2 as TextBox).Text = "";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    lbUIDList.Items.Clear();
                    cbUIDListforInfo.Items.Clear();
                    cbUserUidList.Items.Clear();
                    textBox6.Text = "";
                }
            }
        }
        //Get port index that is choosed 
        private bool GetCurrentUsePort()
        {
            // Returns false when nothing is selected. Otherwise it sets portIndex as a side
            // effect, which every command handler relies on.
            if (cbAlreadyOpenedPortList.Items.Count == 0 || cbAlreadyOpenedPortList.SelectedItem == null)
                return false;
            else
            {
                string s = cbAlreadyOpenedPortList.SelectedItem.ToString();
                // Drops the three-character "COM" prefix and parses the rest as decimal, for
                // example "COM3" becomes 3.
                portIndex = Convert.ToInt32(s.Substring(3, s.Length - 3), 10);
                return true;
            }
        }
        private void cbAlreadyOpenedPortList_SelectedValueChanged(object sender, System.EventArgs e)
        {
            // Switching ports resets the target address to 0xFF before the reader information is
            // re-read through a null-sender call.
            GetCurrentUsePort();
            readerAddr = 0xFF;
            btnGetReaderInfo_Click(null, null);
        }
        //Set Relay
        private void btnSetRelay_Click(object sender, System.EventArgs e) 
        {
            int ret = 0x30;
            // The relay combo's index is sent as the control byte. This is read before the port
            // check.
            byte ctrl = (byte)cbRelayControl.SelectedIndex;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.SetRelay(ref readerAddr, ref ctrl, portIndex);
            AddCmdLog("Set Realy", ret);
        }
        //Set General Output status that included Output1 and Output2
        private void btnSetOutputStatus_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            // Packs the two outputs into one byte, with Output1 in bit 0 and Output2 in bit 1. For
            // example, indexes 1 and 0 give 1, and 1 and 1 give 3.
            byte val = (byte)(cbOutput1Status.SelectedIndex + cbOutput2Status.SelectedIndex * 2);
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.SetGeneralOutput(ref readerAddr, ref val, portIndex);
            AddCmdLog("Set General Output", ret);
        }
        //Get General input status
        private void btnGetInoutStatus_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte val = 0xFF;
            tbInputStatus.Text = "";
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.GetGeneralInput(ref readerAddr, ref val, portIndex);
            if (ret == 0x00)
            {
                // Any non-zero input value is shown as the high state.
                if (val == 0x00)
                    tbInputStatus.Text = "Low";
                else
                    tbInputStatus.Text = "Hight";
            }
            AddCmdLog("Get General Input Status", ret);
        }
        //Write Address
        private void btnWriteAddress_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte WriteReaderAddr = 0x00;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            if (tbAddressToWrite.Text == "")
            {
                MessageBox.Show("Input Reader Address");
                return;
            }
            // Only the first two characters are parsed as hex. A one-character entry is read with
            // a leading zero.
            WriteReaderAddr = System.Convert.ToByte(tbAddressToWrite.Text.PadLeft(2, '0').Substring(0, 2), 16);
            // The write is addressed to the current readerAddr, and the new address goes in the
            // second argument.
            ret = StaticClassReaderA.WriteComAdr(ref readerAddr, ref WriteReaderAddr, portIndex);
            if (ret == 0x00)
            {
                // readerAddr is switched to the new address before the refresh, so the information
                // query reaches the reader at its new address.
                readerAddr = WriteReaderAddr;
                btnGetReaderInfo_Click(null, null);
            }
            AddCmdLog("Write Reader Address", ret);
        }
        //Get current antenna
        private void btnGetCurrentANT_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte val = 0x00;
            tbANTCurrentUsed.Text = "";
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.GetANTStatus(ref readerAddr, ref val, portIndex);
            if (ret == 0x00)
            {
                // Only the four single-bit values 0x01, 0x02, 0x04 and 0x08 are shown as ANT1 to
                // ANT4. Any other value leaves the box empty.
                if (val == 0x01)
                {
                    tbANTCurrentUsed.Text = "ANT1";
                }
                else if (val == 0x02)
                {
                    tbANTCurrentUsed.Text = "ANT2";
                }
                else if (val == 0x04)
                {
                    tbANTCurrentUsed.Text = "ANT3";
                }
                else if (val == 0x08)
                {
                    tbANTCurrentUsed.Text = "ANT4";
                }
            }
            AddCmdLog("Get Active Antenna", ret);
        }
        //SetActiveANT
        private void bntSetActiveANT_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte ant = 0x00;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            // Sends the one-bit code of the checked antenna radio. If no antenna radio is checked,
            // 0x00 is sent.
            if (rbANT1.Checked)
            {
                ant = 0x01;
            }
            else if (rbANT2.Checked)
            {
                ant = 0x02;
            }
            else if (rbANT3.Checked)
            {
                ant = 0x04;
            }
            else if (rbANT4.Checked)
            {
                ant = 0x08;
            }
            ret = StaticClassReaderA.SetActiveANT(ref readerAddr, ref ant, portIndex);
            AddCmdLog("Set Active Antenna", ret);
        }
        //Write Inventory scan time
        private void btnWriteInventoryScanTime_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte scanTime = 30;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            // The combo's first item maps to a scan time of 3, so index n sends n + 3. A success
            // refreshes the reader information to show the stored value.
            scanTime = Convert.ToByte(cbInventoryScanTimeToWrite.SelectedIndex + 3);
            ret = StaticClassReaderA.WriteInventoryScanTime(ref readerAddr, ref scanTime, portIndex);
            if (ret == 0x00)
            {
                btnGetReaderInfo_Click(null, null);
            }
            AddCmdLog("Write InventoryScanTime ", ret);

        }
        //Set access time
        private void btnSetAccessTime_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte val = 0x00;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            // The access-time combo's index is sent unchanged as the value.
            val = (byte)cbAccessTimeToSet.SelectedIndex;
            ret = StaticClassReaderA.SetAccessTime(ref readerAddr, ref val, portIndex);
            AddCmdLog("Set Access Time", ret);
        }
        //Get access time
        private void btnGetAccessTime_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte AccessTime = 0x00;

            tbAccessTimeGetted.Text = "";
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.GetAccessTime(ref readerAddr, ref AccessTime, portIndex);
            if (ret == 0x00)
            {
                tbAccessTimeGetted.Text = AccessTime.ToString();
            }
            AddCmdLog("Get Access Time", ret);
        }
        //Set Receive channel
        private void btnSetReceiveChannel_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte ChannelVal = 0x00;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            // Packs the two check boxes into one byte, with TX/RX in bit 1 and RX-only in bit 0.
            // For example, only RX-only gives 1, and both give 3.
            ChannelVal = (byte)((checkBSetRTXChannel.Checked ? 1 : 0) * 2 + (checkBSetRXChannel.Checked ? 1 : 0));
            ret = StaticClassReaderA.SetReceiveChannel(ref readerAddr, ref ChannelVal, portIndex);
            AddCmdLog("Set Receive Channel", ret);
        }
        //Get Receive channel
        private void btnGetReceiveChannelStatus_Click(object sender, System.EventArgs e)
        {
            int ret = 0x30;
            byte ChannelVal = 0x00;
            tbReceiveChannelStatus.Text = "";
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open COMPort, Please");
                return;
            }
            ret = StaticClassReaderA.GetReceiveChannelStatus(ref readerAddr, ref ChannelVal, portIndex);
            if (ret == 0x00)
            {
                // The values are read as btnSetReceiveChannel_Click builds them: 1 = RX only,
                // 2 = TX/RX, and 3 = TX/RX plus RX only. A 0 leaves the box empty.
                if (ChannelVal == 0x01)
                {
                    tbReceiveChannelStatus.Text = "RXOnly";
                }
                else if (ChannelVal == 0x02)
                {
                    tbReceiveChannelStatus.Text = "TX/RX";
                }
                else if (ChannelVal == 0x03)
                {
                    tbReceiveChannelStatus.Text = "TX/RX + RXOnly";
                }
            }
            AddCmdLog("Current Receive Channel", ret);
        }
        private void btnOpenRF_Click(object sender, System.EventArgs e) 
        {
            int ret = 0x30;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.OpenRf(ref readerAddr, portIndex);
            AddCmdLog(btnOpenRF.Text, ret);
        }
        private void btnCloseRF_Click(object sender, System.EventArgs e) 
        {
            int ret = 0x30;
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            ret = StaticClassReaderA.CloseRf(ref readerAddr, portIndex);
            AddCmdLog(btnCloseRF.Text, ret);
        }
        byte[] HexStringToByteArray(String s)
        {
            // Spaces are removed first so that text from ByteArrayToHexString parses back. The
            // rest must be an even count of hex digits, with each pair giving one byte, so "E0 04
            // 01" becomes {0xE0, 0x04, 0x01}.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }
        String ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }
        /// <summary>
        /// Sends the quiet command to the tag whose UID is selected in the info list. The reader's
        /// error byte is logged together with the return code.
        /// </summary>
        private void btnStayQuite_Click(object sender, System.EventArgs e)
        {
            int CmdRet = 0x30;
            byte ErrorCode = 0x00;
            byte[] UID = new byte[8];
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            // The UID is sent in either mode, so it is required in both.
            if (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null)
            {
                MessageBox.Show("Select UID");
                return;
            }
            // The selected entry's hex text becomes the UID bytes and replaces the preallocated
            // 8-byte array.
            UID = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());
            CmdRet = StaticClassReaderA.StayQuiet(ref readerAddr, UID, ref ErrorCode, portIndex);
            AddCmdLog(btnStayQuite.Text, CmdRet, ErrorCode);
        }
        /// <summary>
        /// Sends the select command to the tag chosen in the info list, using the same UID lookup
        /// and logging as btnStayQuite_Click.
        /// </summary>
        private void btnSelect_Click(object sender, System.EventArgs e)
        {
            int CmdRet = 0x30;
            byte ErrorCode = 0x00;
            byte[] UID = new byte[8];
            if (GetCurrentUsePort() == false)
            {
                MessageBox.Show("Open ComPort, Please");
                return;
            }
            if (cbUIDListforInfo.Items.Count == 0 || cbUIDListforInfo.SelectedItem == null)
            {
                MessageBox.Show("Select UID");
                return;
            }
            UID = HexStringToByteArray(cbUIDListforInfo.SelectedItem.ToString());
            CmdRet = StaticClassReaderA.Select(ref readerAddr, UID, ref ErrorCode, portIndex);
            AddCmdLog(btnSelect.Text, CmdRet, ErrorCode);
        }
        /// <summary>
        /// Returns 0x00 when address mode is checked and 0x01 otherwise.
        /// </summary>
        byte GetState()
        {
            return (rbAddressMode.Checked) ? (byte)0x00 : (byte)0x01;
        }
        /// <summary>
        /// When writeType contains "A", the result is the same as GetState(). Otherwise bit 0x08 is
        /// added, giving 0x08 or 0x09.
        /// </summary>
        byte GetState(String writeType)
        {
            if (writeType.IndexOf("A") >= 0)
            {
                return (rbAddressMode.Checked) ? (byte)0x00 : (byte)0x01;
            }
            else
            {
                return (rbAddressMode.Checked) ? (byte)0x08 : (byte)0x09;
            }
        }
    }
}
