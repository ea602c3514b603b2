/*
 * A dialog for choosing a continent, then a Land, then an Ort from three chained drop-down lists
 * read from cnData. It remembers the last Land chosen per continent and the last Ort chosen per
 * Land in the LastCountry and LastOrt tables on cnUser. The caller must assign cnData, cnUser and
 * rsCfg before the form loads. Choosing an item sets the matching property, whose setter reloads
 * the next list and picks its value from the remembered choice or the first row, so one change
 * ripples down the chain. OK writes the three values into rsCfg, and Cancel closes without
 * writing.
 */
namespace SunMoon
{
    using System;
    using System.Windows.Forms;
    using System.Data;
    using System.Drawing;
    using System.Text;
    using InTheHand.Data.Adoce;
    using Microsoft.WindowsCE.Forms;
    using VCLClasses;

    public class FGetLocation : Form
    {
        private PictureBox pictureBox1;
        private Button BOK;
        private Panel PanelRightBorder;
        private Label LContinent;
        private Label LCountry;
        private Label LLocation;
        private ComboBox CBContinent;
        private Label LTitle;
        /// <summary>
        /// Assigned by the caller before showing the form: cnData supplies continents, Laender and
        /// Orte, and cnUser holds the LastCountry and LastOrt tables that this form reads and
        /// writes.
        /// </summary>
        public AdoceConnection cnData;
        public AdoceConnection cnUser;
        /// <summary>
        /// The caller's configuration recordset, already on the row whose continent is preselected
        /// at load and which OK updates.
        /// </summary>
        public Recordset rsCfg;
        private Recordset rsContinent;
        private Recordset rsLand;
        private Recordset rsOrt;
        private ComboBox CBOrt;
        private ComboBox CBLand;
        /// <summary>
        /// Backing fields for the three properties; they start as null, so the first assignment of
        /// any value, even "", passes the equality guard.
        /// </summary>
        private string FContinent;
        private string FLand;
        private string FOrt;
        private Button BCancel;
        private Panel panel1;
        private MainMenu mainMenu1;
        private InputPanel inputPanel1;
        private Panel panel2;
        private Translator LocRM;

        public FGetLocation()
        {
            this.InitializeComponent();
            // These recordsets stay unopened here; Load and the property setters open them, and
            // Dispose releases them.
            this.rsContinent = new Recordset();
            this.rsLand = new Recordset();
            this.rsOrt = new Recordset();
            this.LocRM = new Translator("Dialogs");
            // Replaces the designer's English captions with strings looked up by control name.
            this.Text = this.LocRM.GetString("FGetLocation.Text");
            this.LTitle.Text = this.LocRM.GetString("FGetLocation.LTitle.Text");
            this.LContinent.Text = this.LocRM.GetString("FGetLocation.LContinent.Text");
            this.LCountry.Text = this.LocRM.GetString("FGetLocation.LCountry.Text");
            this.LLocation.Text = this.LocRM.GetString("FGetLocation.LLocation.Text");
            this.BCancel.Text = this.LocRM.GetString("FGetLocation.BCancel.Text");
            this.BOK.Text = this.LocRM.GetString("FGetLocation.BOK.Text");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the three recordsets this form creates are disposed; cnData, cnUser and
                // rsCfg belong to the caller.
                rsContinent.Dispose();
                rsLand.Dispose();
                rsOrt.Dispose();
            }
            base.Dispose(disposing);
        }
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FGetLocation));
            pictureBox1 = new PictureBox();
            BOK = new Button();
            LTitle = new Label();
            PanelRightBorder = new Panel();
            LContinent = new Label();
            LCountry = new Label();
            LLocation = new Label();
            CBContinent = new ComboBox();
            CBLand = new ComboBox();
            CBOrt = new ComboBox();
            BCancel = new Button();
            panel1 = new Panel();
            mainMenu1 = new MainMenu();
            inputPanel1 = new InputPanel();
            panel2 = new Panel();
            //
            //pictureBox1
            //
            pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new Point(5, 8);
            pictureBox1.Size = new Size(16, 16);
            //
            //BOK
            //
            BOK.Font = new Font("Arial", 9F, FontStyle.Regular);
            BOK.Location = new Point(165, 5);
            BOK.Size = new Size(70, 25);
            BOK.Text = "&OK";
            BOK.Click += new EventHandler(BOK_Click);
            //
            //LTitle
            //
            LTitle.Font = new Font("Arial", 9F, FontStyle.Bold);
            LTitle.Location = new Point(25, 8);
            LTitle.Size = new Size(140, 20);
            LTitle.Text = "Select Location";
            //
            //PanelRightBorder
            //
            PanelRightBorder.BackColor = Color.Gray;
            PanelRightBorder.Location = new Point(240, 0);
            PanelRightBorder.Size = new Size(5, 320);
            //
            //LContinent
            //
            LContinent.Font = new Font("Arial", 8.25F, FontStyle.Bold);
            LContinent.Location = new Point(10, 50);
            LContinent.Text = "Continent";
            //
            //LCountry
            //
            LCountry.Font = new Font("Arial", 8.25F, FontStyle.Bold);
            LCountry.Location = new Point(10, 95);
            LCountry.Text = "Country";
            //
            //LLocation
            //
            LLocation.Font = new Font("Arial", 8.25F, FontStyle.Bold);
            LLocation.Location = new Point(10, 140);
            LLocation.Text = "Location";
            //
            //CBContinent
            //
            // DropDownList, the Pocket PC's default, so that the text is always one of the items.
            CBContinent.DropDownStyle = ComboBoxStyle.DropDownList;
            CBContinent.Location = new Point(10, 70);
            CBContinent.Size = new Size(150, 22);
            CBContinent.SelectedIndexChanged += new EventHandler(CBContinent_SelectedIndexChanged);
            //
            //CBLand
            //
            CBLand.DropDownStyle = ComboBoxStyle.DropDownList;
            CBLand.Location = new Point(10, 115);
            CBLand.Size = new Size(150, 22);
            CBLand.SelectedIndexChanged += new EventHandler(CBLand_SelectedIndexChanged);
            //
            //CBOrt
            //
            CBOrt.DropDownStyle = ComboBoxStyle.DropDownList;
            CBOrt.Location = new Point(10, 160);
            CBOrt.Size = new Size(150, 22);
            CBOrt.SelectedIndexChanged += new EventHandler(CBOrt_SelectedIndexChanged);
            //
            //BCancel
            //
            BCancel.Font = new Font("Arial", 9F, FontStyle.Regular);
            BCancel.Location = new Point(165, 158);
            BCancel.Size = new Size(72, 25);
            BCancel.Text = "&Cancel";
            BCancel.Click += new EventHandler(BCancel_Click);
            //
            //panel1
            //
            panel1.BackColor = Color.Gray;
            panel1.Location = new Point(5, 35);
            panel1.Size = new Size(230, 2);
            //
            //panel2
            //
            panel2.BackColor = Color.Gray;
            panel2.Location = new Point(5, 190);
            panel2.Size = new Size(230, 2);
            //
            //FGetLocation
            //
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(309, 325);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Controls.Add(BCancel);
            Controls.Add(CBOrt);
            Controls.Add(CBLand);
            Controls.Add(CBContinent);
            Controls.Add(LLocation);
            Controls.Add(LCountry);
            Controls.Add(LContinent);
            Controls.Add(PanelRightBorder);
            Controls.Add(pictureBox1);
            Controls.Add(BOK);
            Controls.Add(LTitle);
            Font = new System.Drawing.Font("Arial", 8.25F, FontStyle.Regular);
            Menu = mainMenu1;
            Text = "SunMoon [Get Location]";
            Load += new EventHandler(FGetLocation_Load);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Brien
        /// becomes O''Brien; null becomes "".
        /// </summary>
        private static string SqlQuote(string s)
        {
            if (s == null) return "";
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Scans from the first row and stops on the first row whose field text equals keyvalue
        /// exactly, leaving the cursor there so callers can read that row's other fields; with no
        /// match the cursor ends at EOF.
        /// </summary>
        private bool Locate(Recordset rs, string keyfield, string keyvalue)
        {
            bool ok = false;

            if (rs.Count == 0) return false;
            rs.MoveFirst();
            while (!rs.EOF)
            {
                if (rs.Fields[keyfield].ToString()==keyvalue)
                {
                    ok = true;
                    break;
                }
                rs.MoveNext();
            }
            return ok;
        }

        /// <summary>
        /// Adds the result column of every row to the combo; when keyFieldIndex is not -1, the last
        /// row whose key equals keyvalue becomes the combo text. The recordset is left at EOF, so
        /// callers must reposition it before reading fields.
        /// </summary>
        private void FillCombo(ref ComboBox cb,Recordset rs, int ResultFieldIndex, int keyFieldIndex, string keyvalue)
        {
            string keyresult = "";

            cb.Items.Clear();
            rs.MoveFirst();
            while (!rs.EOF)
            {
                cb.Items.Add(rs.Fields[ResultFieldIndex].ToString());
                if ((keyFieldIndex != -1) && (rs.Fields[keyFieldIndex].Value.ToString() == keyvalue))
                    keyresult = rs.Fields[ResultFieldIndex].ToString();
                rs.MoveNext();
            }
            if (keyresult != "")
                cb.Text = keyresult;
        }

        /// <summary>
        /// Returns the remembered Land for a continent from the first matching LastCountry row, or
        /// "" when none is stored.
        /// </summary>
        private string LastCountry(string ofContinent)
        {
            Recordset rs = new Recordset();
            string land = "";

            rs.Open("select land from LastCountry where continent='" + SqlQuote(ofContinent) + "'", cnUser);
            if (rs.Count>0)
                land = rs.Fields[0].ToString();
            rs.Close();
            rs.Dispose();
            return land;
        }

        private string LastOrt(string ofLand)
        {
            Recordset rs = new Recordset();
            string ort = "";

            rs.Open("select ort from LastOrt where land='" + SqlQuote(ofLand) + "'", cnUser);
            if (rs.Count > 0)
                ort = rs.Fields[0].ToString();
            rs.Close();
            rs.Dispose();
            return ort;
        }

        private string Continent
        {
            get { return FContinent; }
            set
            {
                // Repeating the current value does nothing, so re-selecting the same item does not
                // reload the lists or rewrite the memory tables.
                if (value == FContinent) return;
                // Set before Land is assigned below, because the Land setter stores its choice
                // under the current Continent.
                FContinent = value;
                // The combo shows the designation; the caller left rsContinent on its row.
                CBContinent.Text = rsContinent.Fields["designation"].ToString();
                // rsLand is reused for every continent, so it is closed before being reopened with
                // the new filter.
                if (rsLand.State == (int)System.Data.ConnectionState.Open)
                    rsLand.Close();
                rsLand.Open("SELECT Land, Designation FROM Laender WHERE continent=" + value + " ORDER BY Designation", cnData);
                // Shows column 1 (Designation) with no preselection; the Land chosen next sets the
                // combo text.
                FillCombo(ref CBLand, rsLand,1,-1,"");
                // Prefers the Land remembered for this continent and otherwise takes the first
                // Land in Designation order; either assignment continues the chain into Ort.
                string slastcountry = LastCountry(value);
                if (slastcountry != "")
                    Land = slastcountry;
                else
                {
                    rsLand.MoveFirst();
                    Land = rsLand.Fields["land"].ToString();
                }
            }
        }

        private string Land
        {
            get { return FLand; }
            set
            {
                if (value == FLand) return;
                FLand = value;
                // Positions rsLand on the chosen Land so its Designation can be shown; if the Land
                // is not in the list, the combo text stays as it was.
                if (Locate(rsLand, "Land", value))
                {
                    CBLand.Text = rsLand.Fields["Designation"].ToString();
                }

                Recordset rs = new Recordset();
                // Updates the LastCountry row of the current continent in place, or adds one if
                // the continent has none yet.
                rs.Open("LastCountry", cnUser, LockType.Optimistic, System.Data.CommandType.TableDirect);
                if (Locate(rs, "continent", Continent))
                {
                    rs.Fields["land"].Value = value;
                    rs.Update();
                }
                else
                {
                    rs.AddNew();
                    rs.Fields["continent"].Value = Continent;
                    rs.Fields["land"].Value = value;
                    rs.Update();
                }
                rs.Close();
                rs.Dispose();

                if (rsOrt.State == (int)System.Data.ConnectionState.Open)
                    rsOrt.Close();
                // Column 0 (Ort) is both shown and used as the value, so the Ort setter can assign
                // the combo text directly.
                rsOrt.Open("SELECT Ort FROM Orte WHERE Land='" + SqlQuote(value) + "' ORDER BY Ort", cnData);
                FillCombo(ref CBOrt, rsOrt,0,-1,"");
                // Remembered Ort first, then "" for a Land with no Orte, otherwise the first Ort
                // alphabetically.
                string slastort = LastOrt(value);
                if (slastort != "")
                    Ort = slastort;
                else if (rsOrt.Count == 0)
                    Ort = "";
                else
                {
                    rsOrt.MoveFirst();
                    Ort = rsOrt.Fields["ort"].ToString();
                }

            }
        }
        private string Ort
        {
            get { return FOrt; }
            set
            {
                if (value == FOrt) return;
                FOrt = value;
                CBOrt.Text = value;

                Recordset rs = new Recordset();
                // Keyed by Land, which the Land setter has already updated before it assigns Ort,
                // so the row written belongs to the new Land.
                rs.Open("LastOrt", cnUser, LockType.Optimistic, System.Data.CommandType.TableDirect);
                if (Locate(rs, "land", Land))
                {
                    rs.Fields["ort"].Value = value;
                    rs.Update();
                }
                else
                {
                    rs.AddNew();
                    rs.Fields["land"].Value = Land;
                    rs.Fields["ort"].Value = value;
                    rs.Update();
                }
                rs.Close();
                rs.Dispose();
            }
        }
        private void FGetLocation_Load(object sender, EventArgs e)
        {
            // Only continents whose active_ column holds '*' are listed, in order_ order; column 1
            // is shown and column 0 is matched against the configured continent to preselect it.
            rsContinent.Open("SELECT continent,designation FROM continents WHERE active_='*' ORDER BY order_", cnData);
            FillCombo(ref CBContinent, rsContinent, 1,0,rsCfg.Fields["continent"].ToString());
        }

        private void BOK_Click(object sender, EventArgs e)
        {
            // Writes into rsCfg's current row and saves it, so the caller reads the choice from
            // its own recordset.
            rsCfg.Fields[0].Value = Continent;
            rsCfg.Fields["land"].Value = Land;
            rsCfg.Fields["ort"].Value = Ort;
            rsCfg.Update();

            DialogResult = DialogResult.OK;
            Close();
        }

        private void CBContinent_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps the shown designation back to the continent key in column 0 and leaves
            // rsContinent on that row, which the Continent setter relies on to show the
            // designation.
            if (Locate(rsContinent, "designation", CBContinent.Text))
            {
                Continent = rsContinent.Fields[0].ToString();
            }
        }

        private void CBLand_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty text is skipped, so nothing happens while the list is cleared or has no
            // selection.
            if ((CBLand.Text != "") && Locate(rsLand, "Designation", CBLand.Text))
            {
                Land = rsLand.Fields["land"].ToString();
            }
        }

        private void CBOrt_SelectedIndexChanged(object sender, EventArgs e)
        {
            Ort = CBOrt.Text;
        }

        /// <summary>
        /// Closes without touching rsCfg or setting DialogResult.
        /// </summary>
        private void BCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BTranslate_Click(object sender, EventArgs e)
        {

        }

    }
}
