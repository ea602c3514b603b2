/*
 * A list form showing pairs of values in two columns under a title; the caller sets Header, calls
 * ClearInfo and AddInfo for each row, and then shows the form.
 */
namespace SunMoon
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    public class FLegend : Form
    {
        private PictureBox pictureBox1;
        private Label LTitle;
        private Panel panel1;
        private ListView LV;
        private ColumnHeader ch1;
        private ColumnHeader ch2;
        private ColumnHeader ch0;
        private Button BOK;


        public string Title{ set { LTitle.Text = value; } }

        /// <summary>
        /// Expects "caption1,caption2" and puts the parts on columns 1 and 2, because column 0 is
        /// only 1 pixel wide.
        /// </summary>
        public string Header
        {
            set
            {
                string[] sxy = value.Split(',');
                LV.Columns[1].Text = sxy[0];
                LV.Columns[2].Text = sxy[1];
            }
        }

        public void ClearInfo()
        {
            LV.Items.Clear();
        }

        /// <summary>
        /// Each row gets an empty first cell for the hidden column 0, and the first two
        /// comma-separated parts go into the visible columns; any further parts are ignored.
        /// </summary>
        public void AddInfo(string sInfo)
        {
            string[] x = sInfo.Split(',');
            ListViewItem lvi = new ListViewItem("");
            lvi.SubItems.Add(x[0]);
            lvi.SubItems.Add(x[1]);
            LV.Items.Add(lvi);
        }

        public FLegend()
        {
            InitializeComponent();
            LV.Font = new Font("Arial",9,FontStyle.Regular);
            Rectangle work = Screen.PrimaryScreen.WorkingArea;
            // Stretches the list to 2 pixels above the bottom of the screen's working area, e.g. a
            // height of 294 with Top 45 gives 247.
            LV.Height = work.Height - LV.Top - 2;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FLegend));
            pictureBox1 = new PictureBox();
            LTitle = new Label();
            panel1 = new Panel();
            BOK = new Button();
            LV = new ListView();
            ch1 = new ColumnHeader();
            ch2 = new ColumnHeader();
            ch0 = new ColumnHeader();
            //
            //pictureBox1
            //
            pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new Point(5, 5);
            pictureBox1.Size = new Size(15, 15);
            //
            //LTitle
            //
            LTitle.Font = new Font("Arial", 9.75F, FontStyle.Bold);
            LTitle.ForeColor = Color.Navy;
            LTitle.Location = new Point(30, 5);
            LTitle.Size = new Size(125, 25);
            LTitle.Text = "Attention";
            //
            //panel1
            //
            panel1.BackColor = Color.Gray;
            panel1.Location = new Point(5, 35);
            panel1.Size = new Size(230, 2);
            //
            //BOK
            //
            BOK.Location = new Point(160, 5);
            BOK.Size = new Size(70, 25);
            BOK.Text = "OK";
            BOK.Click += new EventHandler(BOK_Click);
            //
            //LV
            //
            LV.Columns.Add(ch0);
            LV.Columns.Add(ch1);
            LV.Columns.Add(ch2);
            LV.FullRowSelect = true;
            LV.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            LV.Location = new Point(5, 45);
            LV.Size = new Size(225, 210);
            LV.View = View.Details;
            //
            //ch1
            //
            ch1.Text = "Stufe";
            ch1.Width = 50;
            //
            //ch2
            //
            ch2.Text = "Beschreibung";
            ch2.Width = 170;
            //
            //ch0
            //
            ch0.Text = "ColumnHeader";
            ch0.Width = 1;
            //
            //FLegend
            //
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(234, 288);
            Controls.Add(LV);
            Controls.Add(pictureBox1);
            Controls.Add(LTitle);
            Controls.Add(panel1);
            Controls.Add(BOK);
            Font = new System.Drawing.Font("Arial", 9F, FontStyle.Regular);
            Text = "Sun-Moon [Hint]";
            Load += new EventHandler(FLegend_Load);
        }

        private void BOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FLegend_Load(object sender, EventArgs e)
        {
            ch1.TextAlign = HorizontalAlignment.Center;
        }

    }
}
