/*
 * Shows the chosen town's local time on a clock control and opens the views for the date picked
 * below it. Start must run after construction and before the form is shown. It opens the Geo and
 * User databases beside the program, keeps the User config row in rsCfg, loads the town into Loc
 * and tz, and checks the licence. rsCfg is handed to the location dialog, and an OK there makes
 * LoadTown read the town again. The view handlers pass tz, Loc and the picker's date to each view,
 * and ShowView shows it full screen and then disposes it.
 */
namespace SunMoon
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Astro;
    using InTheHand.Data.Adoce;
    using VCLClasses;

    /// <summary>
    /// Main form: the clock at the chosen town's local time, the town, and the menu that opens the
    /// location dialog and the views for the chosen date.
    /// </summary>
    public class FMain : Form
    {
        private Clock clock;
        private Label LLocationName;
        private Label LGMT;
        private DateTimePicker DTDate;
        private Timer timer1;
        private MainMenu mainMenu1;
        private MenuItem miMenu;
        private MenuItem miLocation;
        private MenuItem miExit;
        private MenuItem miViews;
        private MenuItem miMList;
        private MenuItem miMH;
        private MenuItem miYearList;
        private MenuItem miYearDays;
        private MenuItem miZodiac;

        /// <summary>
        /// Read for the Orte and Laender tables, and passed on to the location dialog.
        /// </summary>
        private AdoceConnection cnData;
        private AdoceConnection cnUser;
        /// <summary>
        /// The config row that land, ort and firststart are read from. The location dialog gets
        /// this same recordset, so whatever it leaves in the row is what LoadTown reads next.
        /// </summary>
        public Recordset rsCfg;
        /// <summary>
        /// Null until LoadTown first finds a town. Views stays disabled until then, so no view
        /// opens without it.
        /// </summary>
        public Calc.GeoLocation Loc;
        /// <summary>
        /// While this is null, the timer leaves the clock untouched.
        /// </summary>
        public TTimeZone tz;
        public Config Cfg = new Config();
        private Coder coder = new Coder();
        private Translator LocRM;
        /// <summary>
        /// Folder of the program's assembly, where the .cdb databases and their .sql scripts are
        /// looked up.
        /// </summary>
        private string Dir = Path.GetDirectoryName(typeof(FMain).Assembly.Location);

        public FMain()
        {
            InitializeComponent();
            LocRM = new Translator("Dialogs");
        }

        private void InitializeComponent()
        {
            this.clock = new Astro.Clock();
            this.LLocationName = new System.Windows.Forms.Label();
            this.LGMT = new System.Windows.Forms.Label();
            this.DTDate = new System.Windows.Forms.DateTimePicker();
            this.timer1 = new System.Windows.Forms.Timer();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miMenu = new System.Windows.Forms.MenuItem();
            this.miLocation = new System.Windows.Forms.MenuItem();
            this.miExit = new System.Windows.Forms.MenuItem();
            this.miViews = new System.Windows.Forms.MenuItem();
            this.miMList = new System.Windows.Forms.MenuItem();
            this.miMH = new System.Windows.Forms.MenuItem();
            this.miYearList = new System.Windows.Forms.MenuItem();
            this.miYearDays = new System.Windows.Forms.MenuItem();
            this.miZodiac = new System.Windows.Forms.MenuItem();
            // 
            // LLocationName
            // 
            this.LLocationName.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.LLocationName.ForeColor = System.Drawing.Color.Navy;
            this.LLocationName.Location = new System.Drawing.Point(5, 5);
            this.LLocationName.Size = new System.Drawing.Size(230, 22);
            this.LLocationName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // LGMT
            // 
            this.LGMT.Location = new System.Drawing.Point(5, 28);
            this.LGMT.Size = new System.Drawing.Size(230, 18);
            this.LGMT.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // clock
            // 
            this.clock.BackColor = System.Drawing.Color.White;
            this.clock.Location = new System.Drawing.Point(45, 50);
            this.clock.Size = new System.Drawing.Size(150, 150);
            // 
            // DTDate
            // 
            this.DTDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.DTDate.Location = new System.Drawing.Point(45, 210);
            this.DTDate.Size = new System.Drawing.Size(150, 22);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miMenu);
            this.mainMenu1.MenuItems.Add(this.miViews);
            this.miMenu.MenuItems.Add(this.miLocation);
            this.miMenu.MenuItems.Add(this.miExit);
            this.miMenu.Text = "Menu";
            this.miLocation.Text = "Location...";
            this.miLocation.Click += new System.EventHandler(this.miLocation_Click);
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            this.miViews.MenuItems.Add(this.miMList);
            this.miViews.MenuItems.Add(this.miMH);
            this.miViews.MenuItems.Add(this.miYearList);
            this.miViews.MenuItems.Add(this.miYearDays);
            this.miViews.MenuItems.Add(this.miZodiac);
            this.miViews.Enabled = false;
            this.miViews.Text = "Views";
            this.miMList.Text = "Monthly List";
            this.miMList.Click += new System.EventHandler(this.miMList_Click);
            this.miMH.Text = "Moon Brightness";
            this.miMH.Click += new System.EventHandler(this.miMH_Click);
            this.miYearList.Text = "Moon Phases by Week";
            this.miYearList.Click += new System.EventHandler(this.miYearList_Click);
            this.miYearDays.Text = "Moon Phases by Day";
            this.miYearDays.Click += new System.EventHandler(this.miYearList_Click);
            this.miZodiac.Text = "Zodiac";
            this.miZodiac.Click += new System.EventHandler(this.miZodiac_Click);
            // 
            // FMain
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.LLocationName);
            this.Controls.Add(this.LGMT);
            this.Controls.Add(this.clock);
            this.Controls.Add(this.DTDate);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
            this.Menu = this.mainMenu1;
            this.Text = "SunMoon";
        }

        /// <summary>
        /// Opens the databases, loads the chosen town (asking for one where none is chosen yet)
        /// and checks the licence. False means the program ends.
        /// </summary>
        public bool Start()
        {
            cnData = OpenDatabase("Geo");
            cnUser = OpenDatabase("User");
            rsCfg = new Recordset();
            rsCfg.Open("config", cnUser, LockType.Optimistic, CommandType.TableDirect);
            // Without a town the hint comes first, then the location dialog. If that dialog is
            // cancelled, tz stays null, so the clock is never set and Views stays disabled.
            if (!LoadTown())
            {
                FHint hint = new FHint();
                hint.Title = LocRM.GetString("FMain.szHintTitle");
                hint.Message = LocRM.GetString("FMain.szNoLocation");
                ShowView(hint);
                ChooseLocation();
            }
            // The licence is checked after the town, so a first start shows the location dialog
            // before the Register screen.
            if (!CheckLicence()) return false;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.WorkingArea;
            // One call by hand, so the clock shows the time at once rather than after the first
            // 1000 ms interval.
            timer1_Tick(this, EventArgs.Empty);
            timer1.Enabled = true;
            return true;
        }

        /// <summary>
        /// The database file beside the program; at the first start it is made from its SQL text.
        /// </summary>
        private AdoceConnection OpenDatabase(string name)
        {
            string file = Path.Combine(Dir, name + ".cdb");
            // Existence is tested before opening, so the script runs only for a file that was
            // absent. An existing .cdb is used as it stands, and later changes to the .sql don't
            // reach it.
            bool create = !File.Exists(file);
            AdoceConnection cn = new AdoceConnection();
            cn.Open(file);
            if (create) cn.Execute(File.ReadAllText(Path.Combine(Dir, name + ".sql")));
            return cn;
        }

        /// <summary>
        /// The config's land and ort give the location and the time zone. False where no town is
        /// chosen or it is not found.
        /// </summary>
        private bool LoadTown()
        {
            string land = rsCfg.Fields["land"].ToString();
            string ort = rsCfg.Fields["ort"].ToString();
            Recordset rs = new Recordset();
            rs.Open("Orte", cnData, LockType.ReadOnly, CommandType.TableDirect);
            // Linear scan of Orte for the row whose land and ort both match; reaching EOF means no
            // such town.
            for (; !rs.EOF; rs.MoveNext())
                if (rs.Fields["land"].ToString() == land && rs.Fields["ort"].ToString() == ort) break;
            if (rs.EOF) return false;
            Loc = new Calc.GeoLocation(ort, Convert.ToDouble(rs.Fields["latitude"].Value), Convert.ToDouble(rs.Fields["longitude"].Value));
            tz = new TTimeZone();
            // The table gives hours and TTimeZone takes days, so an offset of 1 becomes 1/24,
            // about 0.0417.
            tz.UTCOffset = Convert.ToDouble(rs.Fields["UTCOffset"].Value) / 24.0;
            rs.Open("Laender", cnData, LockType.ReadOnly, CommandType.TableDirect);
            // There is no break, so when several rows share the land the last one's rules stay.
            // With no matching row, tz.Rule keeps the rules a new TTimeZone has.
            for (; !rs.EOF; rs.MoveNext())
                if (rs.Fields["land"].ToString() == land)
                {
                    tz.Rule.StartRule = rs.Fields["DSTStart"].ToString();
                    tz.Rule.EndRule = rs.Fields["DSTEnd"].ToString();
                }
            rs.Close();
            LLocationName.Text = Loc.name;
            LGMT.Text = "GMT " + tz.GMTInfo();
            miViews.Enabled = true;
            return true;
        }

        private void ChooseLocation()
        {
            FGetLocation dlg = new FGetLocation();
            dlg.cnData = cnData;
            dlg.cnUser = cnUser;
            dlg.rsCfg = rsCfg;
            // Only OK reloads the town. FGetLocation was given rsCfg itself, so LoadTown reads the
            // row the dialog left.
            if (ShowView(dlg) == DialogResult.OK)
                LoadTown();
        }

        /// <summary>
        /// Days since the first start.
        /// </summary>
        public int DaysUsed
        {
            // Whole days between today and the stored date, which is parsed with the current
            // culture. A value DateTime.Parse can't read throws FormatException.
            get { return (DateTime.Today - DateTime.Parse(rsCfg.Fields["firststart"].ToString())).Days; }
        }

        /// <summary>
        /// Unregistered, the Register screen opens. Three wrong codes end the program, and so does
        /// closing it past the 10 trial days without an accepted code.
        /// </summary>
        private bool CheckLicence()
        {
            if (coder.Registered()) return true;
            FRegister reg = new FRegister();
            reg.coder = coder;
            reg.DaysUsed = DaysUsed;
            if (ShowView(reg) == DialogResult.No) return false;
            // After a dialog that didn't return No, a copy that is still unregistered passes up to
            // day 10: DaysUsed 10 gives true, 11 gives false.
            return coder.Registered() || DaysUsed <= 10;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // UTC is converted every second, so a summer time switch shows without a restart.
            if (tz != null) clock.Time = tz.LocalTime(DateTime.UtcNow);
        }

        /// <summary>
        /// Shows a dialog or view filling the screen's working area, as the device shows every form.
        /// </summary>
        private DialogResult ShowView(Form f)
        {
            f.StartPosition = FormStartPosition.Manual;
            f.Location = Screen.PrimaryScreen.WorkingArea.Location;
            f.ClientSize = Screen.PrimaryScreen.WorkingArea.Size;
            DialogResult result = f.ShowDialog();
            // The form is disposed before returning, so callers use only the result, or what the
            // form wrote into shared objects such as rsCfg.
            f.Dispose();
            return result;
        }

        private void miLocation_Click(object sender, EventArgs e)
        {
            ChooseLocation();
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void miMList_Click(object sender, EventArgs e)
        {
            FMList f = new FMList();
            f.tz = tz;
            f.Loc = Loc;
            // Views get the picker's date part, not the clock's time.
            f.current = DTDate.Value.Date;
            ShowView(f);
        }

        private void miMH_Click(object sender, EventArgs e)
        {
            FMH f = new FMH();
            f.tz = tz;
            f.Cfg = Cfg;
            f.Loc = Loc;
            f.current = DTDate.Value.Date;
            ShowView(f);
        }

        private void miYearList_Click(object sender, EventArgs e)
        {
            FYearList f = new FYearList();
            f.Loc = Loc;
            f.CurrentYear = DTDate.Value.Year;
            // Both year items share this handler, and Decades is true only for Moon Phases by Day.
            f.Decades = (sender == miYearDays);
            ShowView(f);
        }

        private void miZodiac_Click(object sender, EventArgs e)
        {
            FZodiac f = new FZodiac();
            f.tz = tz;
            f.current = DTDate.Value.Date;
            ShowView(f);
        }
    }
}
