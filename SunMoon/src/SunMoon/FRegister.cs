/*
 * Collects a user name and registration code, checks them against values from the supplied coder,
 * and closes with a DialogResult that the caller reads. Before the dialog is shown, the caller
 * assigns the coder and DaysUsed. On Load the form fills in the serial and the trial-days line,
 * and each later focus gain refreshes the serial again. BOK_Click compares the trimmed inputs and
 * hands off to Success or Error. Error counts failed tries on the coder and plays a matching
 * sound, closing the dialog at the third try. The order button only shows a message naming the
 * order page read from an ini setting, and the evaluate button, which starts hidden, closes the
 * dialog with Retry.
 */
namespace SunMoon
{
	using System;
	using System.Windows.Forms;
    using VCLClasses;

	/// <summary>
	/// This is the registration dialog. The caller reads DialogResult: OK after a successful code,
	/// No after the third failed try, and Retry from Evaluate.
	/// </summary>
	public class FRegister : System.Windows.Forms.Form
	{
        const string OK_wav = "Congratulations.wav";
        /// <summary>
        /// Error picks an entry by Tries - 1, so this list has one entry per allowed failed try
        /// (three).
        /// </summary>
        string[] Error_wav = {"Ted\\Next.wav","Ted\\OopsMissDidWe.wav","Ted\\LetsNotDoThatAgain.wav"};
		private System.Windows.Forms.Button BEvaluate;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Supplies the serial, the expected user name and code, and the running count of failed
        /// tries.
        /// </summary>
        private VCLClasses.Coder fcoder;
        private System.Windows.Forms.TextBox ESerial;
        private System.Windows.Forms.TextBox EUser;
        private System.Windows.Forms.TextBox EPWD;
        private System.Windows.Forms.Button BCancel;
        private System.Windows.Forms.Button BOK;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label LDays;
        private System.Windows.Forms.Label LTry;
        private System.Windows.Forms.Button BOrder;
        Translator LocRM;
        private System.Windows.Forms.Label LSerial;
        private System.Windows.Forms.Label LUsername;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label LTitle;
        private System.Windows.Forms.Label LCode;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private System.Windows.Forms.Label LAppName;
        /// <summary>
        /// Set by the caller and used only to build the LDays text on Load; nothing here compares
        /// it against a limit.
        /// </summary>
        public int DaysUsed;
        /// <summary>
        /// This must be set before the form is shown, because the focus, OK and Error handlers all
        /// use fcoder.
        /// </summary>
        public Coder coder
        {
            set { fcoder = value; }
        }

        public FRegister()
		{
			//
            // Required for Windows Form Designer support
			//
			InitializeComponent();
            // The captions are set after InitializeComponent, so the translated texts replace the
            // designer defaults.
            LocRM = new Translator("Register");

            this.Text = LocRM.GetString("FRegister.Text");
            LTitle.Text = LocRM.GetString("LTitle.Text") ;
            LAppName.Text = LocRM.GetString("LAppName.Text") ;
            LSerial.Text = LocRM.GetString("LSerial.Text") ;
            LUsername.Text = LocRM.GetString("LUsername.Text");
            LCode.Text = LocRM.GetString("LCode.Text" );
            BOK.Text = LocRM.GetString("BOK.Text" );
            BCancel.Text = LocRM.GetString("BCancel.Text" );
            BEvaluate.Text = LocRM.GetString("BEvaluate.Text" );
            BOrder.Text = LocRM.GetString("BOrder.Text" );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
        void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FRegister));
            this.BEvaluate = new System.Windows.Forms.Button();
            this.LAppName = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.panel2 = new System.Windows.Forms.Panel();
            this.LTitle = new System.Windows.Forms.Label();
            this.ESerial = new System.Windows.Forms.TextBox();
            this.LSerial = new System.Windows.Forms.Label();
            this.EUser = new System.Windows.Forms.TextBox();
            this.LUsername = new System.Windows.Forms.Label();
            this.EPWD = new System.Windows.Forms.TextBox();
            this.LCode = new System.Windows.Forms.Label();
            this.LDays = new System.Windows.Forms.Label();
            this.BCancel = new System.Windows.Forms.Button();
            this.BOK = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.LTry = new System.Windows.Forms.Label();
            this.BOrder = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();

            this.BEvaluate.Location = new System.Drawing.Point(8, 224);
            this.BEvaluate.Size = new System.Drawing.Size(104, 24);
            this.BEvaluate.Text = "E&valuate";
            this.BEvaluate.Visible = false;
            this.BEvaluate.Click += new System.EventHandler(this.BEvaluate_Click);
            // 
            // LAppName
            // 
            this.LAppName.Font = new System.Drawing.Font("Arial",12F,System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.LAppName.ForeColor = System.Drawing.Color.Navy;
            this.LAppName.Location = new System.Drawing.Point(115, 8);
            this.LAppName.Size = new System.Drawing.Size(120, 20);
            this.LAppName.Text = "SunMoon";
            this.LAppName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Gray;
            this.panel2.Location = new System.Drawing.Point(0, 32);
            this.panel2.Size = new System.Drawing.Size(240, 2);
            // 
            // LTitle
            // 
            this.LTitle.Font = new System.Drawing.Font("Arial",9.75F,System.Drawing.FontStyle.Bold);
            this.LTitle.ForeColor = System.Drawing.Color.Navy;
            this.LTitle.Location = new System.Drawing.Point(25, 5);
            this.LTitle.Size = new System.Drawing.Size(88, 20);
            this.LTitle.Text = "Register";
            // 
            // ESerial
            // 
            this.ESerial.BackColor = System.Drawing.Color.Silver;
            this.ESerial.Location = new System.Drawing.Point(120, 40);
            this.ESerial.ReadOnly = true;
            this.ESerial.Size = new System.Drawing.Size(104, 20);
            this.ESerial.Text = "";
            // 
            // LSerial
            // 
            this.LSerial.Location = new System.Drawing.Point(8, 40);
            this.LSerial.Text = "Serial Number";
            // 
            // EUser
            // 
            this.EUser.Location = new System.Drawing.Point(120, 64);
            this.EUser.Size = new System.Drawing.Size(104, 20);
            this.EUser.Text = "";
            this.EUser.LostFocus += new System.EventHandler(this.EUser_LostFocus);
            this.EUser.GotFocus += new System.EventHandler(this.EUser_GotFocus);
            // 
            // LUsername
            // 
            this.LUsername.Location = new System.Drawing.Point(8, 64);
            this.LUsername.Text = "User Name";
            // 
            // EPWD
            // 
            this.EPWD.Location = new System.Drawing.Point(120, 88);
            this.EPWD.Size = new System.Drawing.Size(104, 20);
            this.EPWD.Text = "";
            this.EPWD.LostFocus += new System.EventHandler(this.EUser_LostFocus);
            this.EPWD.GotFocus += new System.EventHandler(this.EUser_GotFocus);
            // 
            // LCode
            // 
            this.LCode.Location = new System.Drawing.Point(8, 88);
            this.LCode.Size = new System.Drawing.Size(104, 20);
            this.LCode.Text = "Registration Code";
            // 
            // LDays
            // 
            this.LDays.Font = new System.Drawing.Font("Microsoft Sans Serif",9F,System.Drawing.FontStyle.Bold);
            this.LDays.ForeColor = System.Drawing.Color.Red;
            this.LDays.Location = new System.Drawing.Point(8, 144);
            this.LDays.Size = new System.Drawing.Size(112, 18);
            this.LDays.Text = "LDays";
            // 
            // BCancel
            // 
            this.BCancel.Location = new System.Drawing.Point(8, 112);
            this.BCancel.Size = new System.Drawing.Size(96, 24);
            this.BCancel.Text = "&Cancel";
            this.BCancel.Click += new System.EventHandler(this.BCancel_Click);
            // 
            // BOK
            // 
            this.BOK.Location = new System.Drawing.Point(120, 112);
            this.BOK.Size = new System.Drawing.Size(104, 24);
            this.BOK.Text = "&OK";
            this.BOK.Click += new System.EventHandler(this.BOK_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gray;
            this.panel1.Location = new System.Drawing.Point(0, 168);
            this.panel1.Size = new System.Drawing.Size(240, 2);
            // 
            // LTry
            // 
            this.LTry.Location = new System.Drawing.Point(136, 144);
            this.LTry.Size = new System.Drawing.Size(88, 16);
            this.LTry.Text = "LTry";
            this.LTry.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // BOrder
            // 
            this.BOrder.Location = new System.Drawing.Point(8, 184);
            this.BOrder.Size = new System.Drawing.Size(216, 32);
            this.BOrder.Text = "How to Order";
            this.BOrder.Click += new System.EventHandler(this.BOrder_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 5);
            this.pictureBox1.Size = new System.Drawing.Size(20, 20);
            // 
            // FRegister
            //
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(234, 255);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.BOrder);
            this.Controls.Add(this.LTry);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.LDays);
            this.Controls.Add(this.BCancel);
            this.Controls.Add(this.BOK);
            this.Controls.Add(this.EPWD);
            this.Controls.Add(this.LCode);
            this.Controls.Add(this.EUser);
            this.Controls.Add(this.LUsername);
            this.Controls.Add(this.ESerial);
            this.Controls.Add(this.LSerial);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.LTitle);
            this.Controls.Add(this.LAppName);
            this.Controls.Add(this.BEvaluate);
            this.Font = new System.Drawing.Font("Arial",8.25F,System.Drawing.FontStyle.Regular);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "SunMoon [Register]";
            this.GotFocus += new System.EventHandler(this.FRegister_GotFocus);
            // Mono raises no GotFocus for the form itself, so the serial is also filled on Load.
            this.Load += new System.EventHandler(this.FRegister_GotFocus);
            this.Load += new System.EventHandler(this.FRegister_Load);
        }
		private void BCancel_Click(object sender, System.EventArgs e)
		{
            DialogResult = DialogResult.OK;
            this.Close();
		}
        /// <summary>
        /// Resolves fname against the folder of the running assembly's first module. Backslashes
        /// are swapped for the platform separator, so on a system using '/' the name
        /// "Ted\\Next.wav" becomes Ted/Next.wav beside the program.
        /// </summary>
        void PlaySound(string fname)
        {
            string path;
            string exe =System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            path = System.IO.Path.GetDirectoryName(exe);
            new InTheHand.Media.SoundPlayer(System.IO.Path.Combine(path, fname.Replace('\\', System.IO.Path.DirectorySeparatorChar))).Play();
        }
        void Error()
        {
            // The try count is stored on the coder passed in, not on this form.
            fcoder.Tries++;
            // Shows the count so far, for example "2" followed by the strDotTry text after the
            // second miss.
            LTry.Text = fcoder.Tries.ToString()+LocRM.GetString("strDotTry");
            PlaySound(Error_wav[fcoder.Tries-1]);
            // The dialog closes with No once the count reaches exactly 3.
            if (fcoder.Tries==3) 
            {
                MessageBox.Show(LocRM.GetString("msgMaxTries.Text"), LocRM.GetString("msgMaxTries.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                DialogResult = DialogResult.No;
                this.Close();
            }
        }
        void Success()
        {
            // Registered() decides the outcome. The dialog closes either way, but DialogResult is
            // set to OK only when Registered() is true.
            fcoder.Load(EPWD.Text);
            if (fcoder.Registered())
            {
                PlaySound(OK_wav);
                MessageBox.Show(LocRM.GetString("msgCongratulations.Text"), LocRM.GetString("msgCongratulations.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                DialogResult = DialogResult.OK;
            }
            this.Close();
        }
        private void BOK_Click(object sender, System.EventArgs e)
        {
            // Only trailing spaces are removed. Leading spaces remain and take part in the exact,
            // case-sensitive comparison below.
            EUser.Text = EUser.Text.TrimEnd(' ');
            EPWD.Text = EPWD.Text.TrimEnd(' ');
            // A wrong user name counts as a failed try just like a wrong code, because both must
            // match before Success is reached.
            if ((EUser.Text == fcoder.FullAppName())
                && (EPWD.Text == fcoder.RightPWD()))
                Success();
            else Error();
        }

        private void FRegister_GotFocus(object sender, System.EventArgs e)
        {
            // This runs each time the form regains focus, clearing the try text and refreshing the
            // serial.
            LTry.Text="";
            ESerial.Text = fcoder.FullSerial();
        }
        private void BEvaluate_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Retry;
            this.Close();
        }
        private void FRegister_Load(object sender, System.EventArgs e)
        {
            int MD = 10;
            // The trial length is fixed at 10 for display. For example: "3" + strDotOf + " 10 " +
            // strDays.
            LDays.Text = DaysUsed.ToString()+LocRM.GetString("strDotOf")+" "+MD.ToString()+" "+LocRM.GetString("strDays");
        }

        private void BOrder_Click(object sender, System.EventArgs e)
        {
            TIniFile ini = new TIniFile("INet");
			// The order page comes from the Orderpage key in the Config section of the INet
			// settings.
			string Orderpage = ini.GetSetting("Config","Orderpage","www.vendor.example");
            // The msgOrder text must contain "%s" where the order page goes.
            MessageBox.Show(LocRM.GetString("msgOrder.Text").Replace("%s",Orderpage), LocRM.GetString("msgOrder.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

        private void EUser_GotFocus(object sender, System.EventArgs e)
        {
            // Both text boxes share these handlers, so the input panel is enabled only while one
            // of them has focus.
            inputPanel1.Enabled=true;
        }

        private void EUser_LostFocus(object sender, System.EventArgs e)
        {
            // Turning the input panel off whenever either box loses focus hides the soft keyboard
            // again while the buttons are in use.
            inputPanel1.Enabled=false;
        }
	}
}
