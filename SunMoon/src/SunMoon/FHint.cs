/*
 * A small message form: the caller fills the title and message labels through write-only
 * properties, shows the form, and OK closes it.
 */
namespace SunMoon
{
    using System.Windows.Forms;
    using System.Drawing;

    public class FHint : Form
    {
        private Panel panel1;
        private Label LTitle;
        private Label LMessage;
        /// <summary>
        /// These setters write straight into the labels, so they work only after the constructor
        /// has created the controls.
        /// </summary>
        public string Title { set { LTitle.Text = value; } }
        public string Message { set { LMessage.Text = value; } }
        private PictureBox pictureBox1;
        private Button BOK;

        public FHint()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FHint));
            this.BOK = new Button();
            this.panel1 = new Panel();
            this.LTitle = new Label();
            this.LMessage = new Label();
            this.pictureBox1 = new PictureBox();
            //
            //BOK
            //
            this.BOK.Location = new Point(160, 5);
            this.BOK.Size = new Size(70, 30);
            this.BOK.Text = "OK";
            this.BOK.Click += new System.EventHandler(this.BOK_Click);
            //
            //panel1
            //
            this.panel1.BackColor = Color.Gray;
            this.panel1.Location = new Point(5, 40);
            this.panel1.Size = new Size(230, 2);
            //
            //LTitle
            //
            this.LTitle.Font = new Font("Arial", 9.75F, FontStyle.Bold);
            this.LTitle.ForeColor = Color.Navy;
            this.LTitle.Location = new Point(30, 5);
            this.LTitle.Size = new Size(125, 35);
            this.LTitle.Text = "Attention";
            //
            //LMessage
            //
            this.LMessage.Font = new Font("Arial", 9F, FontStyle.Bold);
            this.LMessage.Location = new Point(10, 65);
            this.LMessage.Size = new Size(215, 190);
            this.LMessage.Text = "label1";
            //
            //pictureBox1
            //
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(5, 5);
            this.pictureBox1.Size = new Size(15, 15);
            //
            //FHint
            //
            this.ClientSize = new Size(234, 295);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.LMessage);
            this.Controls.Add(this.LTitle);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.BOK);
            this.Font = new Font("Arial", 9F, FontStyle.Regular);
            this.Text = "Sun-Moon [Hint]";
            this.Load += new System.EventHandler(this.FHint_Load);

        }

        private void BOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void FHint_Load(object sender, System.EventArgs e)
        {

        }
    }
}
