/*
 * A window holding only a details list that fills it, with a narrow Block column and a wide Data
 * column; it adds no rows itself.
 */
using System.Windows.Forms;

namespace HFReaderDemo
{
    //The blocks a multiple block read brings back
    public class frmMultipleBlockDataList : Form
    {
        public ListView ListView1;

        public frmMultipleBlockDataList()
        {
            ListView1 = new ListView();
            ListView1.Dock = DockStyle.Fill;
            ListView1.View = View.Details;
            ListView1.Columns.Add("Block", 60);
            ListView1.Columns.Add("Data", 300);
            ClientSize = new System.Drawing.Size(380, 300);
            Controls.Add(ListView1);
        }
    }
}
