/*
 * Handlers for the reader form's power and antenna controls, plus radio buttons that switch which
 * option groups can be edited. On load, the power combo boxes are filled. Each button sends one
 * command through ReaderA.StaticClassReaderA, using the shared readerAddr and portIndex. It stores
 * the return code in fCmdRet, shows the outputs only when that code is 0, and always passes the
 * code to AddCmdLog.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace HFReaderDemo
{
    /// <summary>
    ///   The main form of the application
    /// </summary>
    public partial class frmHFReaderDemo : Form
    {
        #region Methods

        #region Event handler methods

        /// <summary>
        /// Choosing this option turns one set of group boxes on and the other set off, so only the
        /// controls for the chosen mode can be edited.
        /// </summary>
        private void radioButton7_Click(object sender, EventArgs e)
        {
            groupBox10.Enabled = true;
            groupBox14.Enabled = true;
            groupBox15.Enabled = true;
            groupBox23.Enabled = false;
            groupBox24.Enabled = false;
            groupBox25.Enabled = false;
            groupBox27.Enabled = false;
        }

        private void rbScanModeExcludeSpecifyBlock_Click(object sender, EventArgs e)
        {
            // Turning groupBox26 off also forces rbScanModeNoSecWord on, so no choice made earlier
            // inside the disabled box stays selected.
            groupBox26.Enabled = false;
            rbScanModeNoSecWord.Checked = true;
        }

        private void rbScanModeIncludeSpecifyBlock_Click(object sender, EventArgs e)
        {
            groupBox26.Enabled = true;
        }

        private void frmHFReader000Demo_Load(object sender, EventArgs e)
        {
            // Each item's text pairs its index with 0.25*(index+1) watts. For example, index 0
            // shows "0(0.25W)" and index 39 shows "39(10W)". button4 sends the index, not the
            // text.
            for (int iIndex = 0; iIndex < 40; iIndex++)
                comboBox1.Items.Add(Convert.ToString(iIndex) + "(" + Convert.ToString(0.25*(iIndex + 1)) + "W)");

            for (int iIndex = 0; iIndex < 100; iIndex++)
                comboBox2.Items.Add(Convert.ToString(iIndex));

            // Both boxes start on their last entry, which is the highest value each offers.
            comboBox1.SelectedIndex = 39;
            comboBox2.SelectedIndex = 99;
        }

        private void button6_Click(object sender, EventArgs e)
        {
            byte baud = 0;
            byte pwr = 0;
            // readerAddr is passed by ref, so the call can change the shared address. The text
            // boxes and alarm change only when the return code is 0.
            fCmdRet = ReaderA.StaticClassReaderA.GetPwr(ref readerAddr, ref baud, ref pwr, portIndex);
            if (fCmdRet == 0)
            {
                Label_Alarm.Visible = true;
                // Bit 7 of baud sets the alarm colour, and only the low seven bits are shown. For
                // example, 0x85 gives red and "5".
                if ((baud & 0x80) == 0)
                {
                    Label_Alarm.ForeColor = Color.LawnGreen;
                }
                else
                {
                    Label_Alarm.ForeColor = Color.Red;
                }

                textBox2.Text = Convert.ToString(baud & 0x7F);
                textBox3.Text = Convert.ToString(pwr);
            }

            AddCmdLog("GetPwr", fCmdRet);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // The selected index, 0 to 39, is sent as the power byte.
            byte val = Convert.ToByte(comboBox1.SelectedIndex);
            fCmdRet = ReaderA.StaticClassReaderA.SetPwr(ref readerAddr, ref val, portIndex);
            AddCmdLog("SetPwr", fCmdRet);
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // The selected index, 0 to 99, is sent as the raw power value.
            byte val = Convert.ToByte(comboBox2.SelectedIndex);
            fCmdRet = ReaderA.StaticClassReaderA.SetPwrByValue(ref readerAddr, ref val, portIndex);
            AddCmdLog("SetPwrByValue", fCmdRet);
        }

        private void button7_Click(object sender, EventArgs e)
        {
            byte state = 0;
            fCmdRet = ReaderA.StaticClassReaderA.CheckAntenna(ref readerAddr, ref state, portIndex);
            if (fCmdRet == 0)
            {
                // Bit 7 clear means calibrated. Bit 0 clear means normal. When bit 0 is set, bit 1
                // picks the kind of fault. For example, 0x03 gives "Calibrated" and
                // "Abnormal(Super-threshold)".
                if ((state & 0x80) == 0)
                {
                    textBox4.Text = "Calibrated";
                }
                else
                {
                    textBox4.Text = "Without calibration";
                }

                if ((state & 0x01) == 0)
                {
                    textBox5.Text = "Normal";
                }
                else
                {
                    if ((state & 0x02) == 0) textBox5.Text = "Abnormal(Ultra-cap)";
                    if ((state & 0x02) == 2) textBox5.Text = "Abnormal(Super-threshold)";
                }
            }

            AddCmdLog("CheckAntenna", fCmdRet);
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// These fields are shared by every reader command. fCmdRet keeps only the latest return
        /// code.
        /// </summary>
        private int portIndex;
        private byte readerAddr;
        private int fCmdRet;


        #endregion

        #region Auto generated properties

        private GroupBox groupBox23;
        private GroupBox groupBox27;
        private GroupBox groupBox26;
        private RadioButton rbScanModeNoSecWord;
        private GroupBox groupBox25;
        private GroupBox groupBox24;
        private GroupBox groupBox10;
        private GroupBox groupBox15;
        private GroupBox groupBox14;
        private TextBox textBox3;
        private TextBox textBox2;
        private ComboBox comboBox2;
        private ComboBox comboBox1;
        private TextBox textBox5;
        private TextBox textBox4;
        private Label Label_Alarm;

        #endregion
    }
}
