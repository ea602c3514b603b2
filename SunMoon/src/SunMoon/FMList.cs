/*
 * Builds a month table of sun and moon rise and set times for one place, with a small drawn
 * picture for each day. A caller sets tz, Loc and current before the form loads. The Load handler
 * runs one loop per day of the month. Each pass asks Astro.Calc for four times and formats them
 * through TimeToItem. It then draws a picture into the shared ImageList and adds a row whose image
 * index points at that picture.
 */
namespace SunMoon
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Data;
    using Astro;
    using VCLClasses;

    /// <summary>
    /// Monthly list of sun and moon rise and set times.
    /// </summary>
    public class FMList : System.Windows.Forms.Form
    {
        bool HasAMPM=false;
        private System.Windows.Forms.Panel panel1;

        private System.Windows.Forms.ListView LV;
        private System.Windows.Forms.ImageList IML;
        private System.Windows.Forms.ColumnHeader chSU;
        private System.Windows.Forms.ColumnHeader chMDeg;
        private System.Windows.Forms.ColumnHeader chDay;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label LTitle;
        private System.Windows.Forms.ColumnHeader chSA;
        private System.Windows.Forms.ColumnHeader chMA;
        private System.Windows.Forms.ColumnHeader chMU;
        public  TTimeZone tz;
        private System.Windows.Forms.Panel PanelBottom;

        string[] WTAbk;
        string[] MAbk;

        private System.Windows.Forms.Label LMonth;
        /// <summary>
        /// Month being listed; only its Year and Month are used, to build each day from 1 to
        /// DaysInMonth.
        /// </summary>
        DateTime  FCurrent;
        public DateTime current
        {
            get { return FCurrent; }
            set { 
                FCurrent = value;
                // Indexes MAbk by Month (1 to 12) directly, so slot 0 of the localized list is not
                // read here.
                LMonth.Text = MAbk[value.Month]+" "+value.Year.ToString();
            }
        }
        private System.Windows.Forms.Label LLocationName;
        private System.Windows.Forms.ProgressBar PB;
        Translator LocRM;
        Astro.Calc.GeoLocation FLoc;
        private System.Windows.Forms.Button BLegend;
        public Astro.Calc.GeoLocation Loc
        {
            set { 
                FLoc=value;
                LLocationName.Text = value.name;
            }
        }

        public FMList()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            LocRM = new Translator("Dialogs");

            this.Text = LocRM.GetString("FMList.Text");
            LTitle.Text = LocRM.GetString("FMList.LTitle.Text");
            BLegend.Text = LocRM.GetString("FMList.BLegend.Text");

            string M_abbrev = LocRM.GetString("szMonthAbbrev");
            string WT_abbrev = LocRM.GetString("szWTAbbrev");
            string Columns = LocRM.GetString("FMList.LVColumns");
            string[] sColumns = Columns.Split(new Char[] { ',' });
            // Each of the six columns takes the text at its position, so the comma list must have
            // at least six entries.
            for (int i=0; i<LV.Columns.Count; i++)
                LV.Columns[i].Text = sColumns[i];
            // A zero width hides the moon-degree column, though its value is still filled in for
            // each row.
            chMDeg.Width=0;

            WTAbk = WT_abbrev.Split(new Char[] { ',' });
            MAbk = M_abbrev.Split(new Char[] { ',' });

            LV.Font = new Font("Arial",8.25f);
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // Stretches the list to fill the screen's working area above the bottom panel.
            PanelBottom.Top = workingArea.Height - PanelBottom.Height;
            LV.Height = workingArea.Height - LV.Top - PanelBottom.Height;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FMList));
            this.panel1 = new System.Windows.Forms.Panel();
            this.LV = new System.Windows.Forms.ListView();
            this.chDay = new System.Windows.Forms.ColumnHeader();
            this.chSA = new System.Windows.Forms.ColumnHeader();
            this.chSU = new System.Windows.Forms.ColumnHeader();
            this.chMA = new System.Windows.Forms.ColumnHeader();
            this.chMU = new System.Windows.Forms.ColumnHeader();
            this.chMDeg = new System.Windows.Forms.ColumnHeader();
            this.IML = new System.Windows.Forms.ImageList();
            this.LMonth = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.LTitle = new System.Windows.Forms.Label();
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.PB = new System.Windows.Forms.ProgressBar();
            this.LLocationName = new System.Windows.Forms.Label();
            this.BLegend = new System.Windows.Forms.Button();
            this.panel1.BackColor = System.Drawing.Color.Gray;
            this.panel1.Location = new System.Drawing.Point(240, 0);
            this.panel1.Size = new System.Drawing.Size(6, 320);
            // 
            // LV
            // 
            this.LV.Columns.Add(this.chDay);
            this.LV.Columns.Add(this.chSA);
            this.LV.Columns.Add(this.chSU);
            this.LV.Columns.Add(this.chMA);
            this.LV.Columns.Add(this.chMU);
            this.LV.Columns.Add(this.chMDeg);
            this.LV.FullRowSelect = true;
            this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.LV.LargeImageList = this.IML;
            this.LV.Location = new System.Drawing.Point(0, 30);
            this.LV.Size = new System.Drawing.Size(240, 250);
            this.LV.SmallImageList = this.IML;
            this.LV.View = System.Windows.Forms.View.Details;
            // 
            // chDay
            // 
            this.chDay.Text = " Day";
            this.chDay.Width = 50;
            // 
            // chSA
            // 
            this.chSA.Text = "SR";
            this.chSA.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chSA.Width = 43;
            // 
            // chSU
            // 
            this.chSU.Text = "SS";
            this.chSU.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chSU.Width = 43;
            // 
            // chMA
            // 
            this.chMA.Text = "MR";
            this.chMA.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chMA.Width = 43;
            // 
            // chMU
            // 
            this.chMU.Text = "MS";
            this.chMU.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chMU.Width = 43;
            // 
            // chMDeg
            // 
            this.chMDeg.Text = "MoonDeg";
            this.chMDeg.Width = 60;
            // 
            // IML
            // 
            this.IML.ImageSize = new System.Drawing.Size(60, 16);
            // 
            // LMonth
            // 
            this.LMonth.Font = new System.Drawing.Font("Arial",8.25f,System.Drawing.FontStyle.Bold);
            this.LMonth.Location = new System.Drawing.Point(150, 5);
            this.LMonth.Size = new System.Drawing.Size(85, 20);
            this.LMonth.Text = "LMonth";
            this.LMonth.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 5);
            this.pictureBox1.Size = new System.Drawing.Size(20, 20);
            // 
            // LTitle
            // 
            this.LTitle.Font = new System.Drawing.Font("Arial",9F,System.Drawing.FontStyle.Bold);
            this.LTitle.Location = new System.Drawing.Point(25, 5);
            this.LTitle.Size = new System.Drawing.Size(120, 20);
            this.LTitle.Text = "Monthly List";
            // 
            // PanelBottom
            // 
            this.PanelBottom.BackColor = System.Drawing.Color.Gainsboro;
            this.PanelBottom.Controls.Add(this.BLegend);
            this.PanelBottom.Controls.Add(this.PB);
            this.PanelBottom.Controls.Add(this.LLocationName);
            this.PanelBottom.Location = new System.Drawing.Point(0, 295);
            this.PanelBottom.Size = new System.Drawing.Size(240, 18);
            // 
            // PB
            // 
            this.PB.Location = new System.Drawing.Point(150, 2);
            this.PB.Maximum = 31;
            this.PB.Size = new System.Drawing.Size(85, 10);
            this.PB.Value = 1;
            this.PB.Visible = false;
            // 
            // LLocationName
            // 
            this.LLocationName.Font = new System.Drawing.Font("Arial",8.25f,System.Drawing.FontStyle.Regular);
            this.LLocationName.Size = new System.Drawing.Size(145, 20);
            this.LLocationName.Text = "LLocationName";
            // 
            // BLegend
            // 
            this.BLegend.Font = new System.Drawing.Font("Arial",6.75F,System.Drawing.FontStyle.Regular);
            this.BLegend.Location = new System.Drawing.Point(165, 0);
            this.BLegend.Size = new System.Drawing.Size(65, 17);
            this.BLegend.Text = "Legend";
            this.BLegend.Visible = false;
            this.BLegend.Click += new System.EventHandler(this.BLegend_Click);
            // 
            // FMList
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(324, 345);
            this.Controls.Add(this.PanelBottom);
            this.Controls.Add(this.LMonth);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.LTitle);
            this.Controls.Add(this.LV);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Arial",6.75F,System.Drawing.FontStyle.Regular);
            this.Text = "SunMoon [Monthly List]";
            this.Load += new System.EventHandler(this.FMList_Load);
        }
        private void BClose_Click(object sender, System.EventArgs e)
        {
        }
        private void TimeToItem(DateTime d, int Tag, ListViewItem item)
        {
            // Converts the time with tz, so tz must be set before the form loads.
            d = tz.LocalTime(d);
            string s = d.ToString("HH:mm");
            // Tag is the row's day of month. If the local time lands on another day, the cell
            // shows "--:--": a moonrise for day 14 that converts to 00:40 on the 15th is blanked.
            if (d.Day == Tag)
                item.SubItems.Add(s);
            else item.SubItems.Add("--:--");
        }
        private void FMList_Load(object sender, System.EventArgs e)
        {
            // Repaints the form before the long loop, which blocks the UI until it ends.
            this.Refresh();
            LV.BeginUpdate();
            LV.Items.Clear();
            IML.Images.Clear();
            // True when the current culture's short time contains "m." past the first character,
            // as in "3:05 p.m.".
            HasAMPM = (DateTime.Now.ToString("t").IndexOf("m.")>0);
            Brush brush = new SolidBrush(Color.White);
            Brush BlackBrush = new SolidBrush(Color.Black);
            Pen pen = new Pen(Color.Black);
            Font font = new Font("Arial",8.25f);
            Astro.Calc Calc = new Astro.Calc();
            Astro.Moon moon = new Astro.Moon();
            BLegend.Visible=false;
            PB.Value=0;
            PB.Visible = true;
            // PB.Maximum is 31, so setting PB.Value to each day number stays in range for any
            // month.
            for (int i=0; i<DateTime.DaysInMonth(current.Year, current.Month); i++)
            {
                int day = i+1;
                PB.Value=day;
                DateTime refday = new DateTime(current.Year,current.Month,day);

                // The two calls with true fill the second and third columns (SR, SS), and the two
                // with false fill MR and MS, by order of SubItems.Add.
                DateTime rt = Calc.Calc_Set_Rise(refday,FLoc,true,Astro.Calc.T_RiseSet._rise);
                DateTime st = Calc.Calc_Set_Rise(refday,FLoc,true,Astro.Calc.T_RiseSet._set);
                DateTime lt = Calc.Calc_Set_Rise(refday,FLoc,false,Astro.Calc.T_RiseSet._rise);
                DateTime dt = Calc.Calc_Set_Rise(refday,FLoc,false,Astro.Calc.T_RiseSet._set);

                ListViewItem item= new ListViewItem("");
                //AddSun
                TimeToItem(rt,day,item);
                TimeToItem(st,day,item);
                TimeToItem(lt,day,item);
                TimeToItem(dt,day,item);
                //MoonDeg
                item.SubItems.Add(Calc.age_of_moon_degrees(refday).ToString());
                // IML
                Bitmap bitmap = new Bitmap(IML.ImageSize.Width, IML.ImageSize.Height);
                // Each 60x16 picture has a weekday-coloured background and a moon at 2..14 px. The
                // day number is right-aligned to x=30, then the weekday abbreviation follows at
                // x=32.
                Graphics g = Graphics.FromImage(bitmap);
                switch (refday.DayOfWeek)
                {
                    case DayOfWeek.Sunday: g.Clear(Color.Orange); break;
                    case DayOfWeek.Saturday: g.Clear(Color.Gainsboro); break;
                    default: g.Clear(Color.White); break;
                }
                g.FillEllipse(brush,2,2,12,12);
                moon.Angle = Calc.moon_phase_angle(refday);
                moon.Draw(g,8,8,6,Color.DimGray);
                g.DrawEllipse(pen,2,2,12,12);
                string S = day.ToString()+".";
                SizeF size = g.MeasureString(S,font);
                g.DrawString(S,font,BlackBrush,30-(int)size.Width,1);
                // DayOfWeek runs from Sunday=0, so WTAbk needs seven entries in that order.
                g.DrawString(WTAbk[(int)refday.DayOfWeek],font,BlackBrush,32,1);
                g.Dispose();
                IML.Images.Add(bitmap);
                // Images and Items were cleared together at the start, so the newest image's index
                // matches this row.
                item.ImageIndex = IML.Images.Count-1;
                LV.Items.Add(item);
            }
            LV.EndUpdate();
            PB.Visible = false;
            // The legend button is shown only after a full fill, and hidden again while the list
            // is rebuilt.
            BLegend.Visible=true;
            brush.Dispose(); BlackBrush.Dispose(); pen.Dispose(); font.Dispose();
        }

        private void BLegend_Click(object sender, System.EventArgs e)
        {
            // The legend text comes from the same "Dialogs" translator.
            FLegend dlg = new FLegend();
            dlg.Title = LocRM.GetString("FMList.szLegend");
            dlg.ClearInfo();
            dlg.Header = LocRM.GetString("FMList.szLegendHeader");
            dlg.AddInfo(LocRM.GetString("FMList.szLegend1"));
            dlg.AddInfo(LocRM.GetString("FMList.szLegend2"));
            dlg.AddInfo(LocRM.GetString("FMList.szLegend3"));
            dlg.AddInfo(LocRM.GetString("FMList.szLegend4"));
            dlg.ShowDialog();
            dlg.Dispose();
        }
    }
}
