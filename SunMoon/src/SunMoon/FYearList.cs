/*
 * Draws a whole year of moon phases into a ListView whose rows are bitmaps, one bitmap per row,
 * held in an ImageList. The caller sets CurrentYear and Decades before the form loads, and Load
 * then builds one of two layouts. The week layout gives one row per calendar week plus a separate
 * weekday header strip. The day layout gives one row per day of the month, with twelve month
 * columns and a month header row before each block of days. Every moon cell uses the phase angle
 * at 20:00 of its day, a progress bar is shown while drawing, and closing the form empties the
 * list and images.
 */
namespace SunMoon
{
	using System;
	using System.Text;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Globalization;

    public class FYearList : System.Windows.Forms.Form
	{
        #region UI Zeugs
        private System.Windows.Forms.ListView LV;
		/// <summary>
		/// Every row image has this list's size of 250 by 16 pixels; the ListView header is hidden,
		/// so these images are all it shows.
		/// </summary>
		private System.Windows.Forms.ImageList IML;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		
		public Astro.Calc.GeoLocation Loc;
		private System.Windows.Forms.Button BOK;
		private System.Windows.Forms.Label LTitle;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label LYear;
		/// <summary>
		/// Stands in for the hidden ListView header; UpdateLV draws weekday labels into its bitmap.
		/// </summary>
		private System.Windows.Forms.PictureBox PBLVHeader;
		private System.Windows.Forms.Panel PanelBottom;
		private System.Windows.Forms.ProgressBar PB;
		
        #endregion
        
        /// <summary>
        /// Index 0 is only a placeholder, so month numbers 1 to 12 index the split array directly.
        /// </summary>
        private string MonthAbbrev = ".,J,F,M,A,M,J,J,A,S,O,N,D";
        /// <summary>
        /// Indexed by (int)DayOfWeek, so the translated string needs seven comma-separated entries
        /// starting with Sunday.
        /// </summary>
        private string[] WTAbk;
		private string szWeek;
		/// <summary>
		/// Must be set before the form loads; both layouts and the year label read it.
		/// </summary>
		public int CurrentYear;
		/// <summary>
		/// True shows the year by day of month and month (UpdateLVDecades) instead of by week.
		/// </summary>
		public bool Decades;

        public FYearList()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            VCLClasses.Translator Str = new VCLClasses.Translator("Dialogs");
            this.Text = Str.GetString("FYearList.Text");
            LTitle.Text = Str.GetString("FYearList.LTitle.Text");

            szWeek = Str.GetString("szWeek");
            WTAbk = Str.GetString("szWTAbbrev").Split(',');

            // Gives the header strip a bitmap of its own size for UpdateLV to draw on.
            PBLVHeader.Image = new Bitmap(PBLVHeader.Width,PBLVHeader.Height); 
            // Fits the list to the screen, for example a working height of 294 puts the panel at
            // 279 and makes the list 294-50-15 = 229 pixels high.
            Rectangle Rect = Screen.PrimaryScreen.WorkingArea;
            PanelBottom.Top = Rect.Height-PanelBottom.Height;
            LV.Height = Rect.Height - LV.Top - PanelBottom.Height;
        }

        /// <summary>
        /// Only passes on to the base; the brushes, pens and fonts are disposed in the drawing
        /// methods.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FYearList));
            this.LTitle = new System.Windows.Forms.Label();
            this.BOK = new System.Windows.Forms.Button();
            this.LYear = new System.Windows.Forms.Label();
            this.LV = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.IML = new System.Windows.Forms.ImageList();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.PBLVHeader = new System.Windows.Forms.PictureBox();
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.PB = new System.Windows.Forms.ProgressBar();
            // 
            // LTitle
            // 
            this.LTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.LTitle.Location = new System.Drawing.Point(25, 5);
            this.LTitle.Size = new System.Drawing.Size(90, 30);
            this.LTitle.Text = "Moonphases";
            // 
            // BOK
            // 
            this.BOK.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
            this.BOK.Location = new System.Drawing.Point(180, 5);
            this.BOK.Size = new System.Drawing.Size(55, 25);
            this.BOK.Text = "&OK";
            this.BOK.Click += new System.EventHandler(this.BOK_Click);
            // 
            // LYear
            // 
            this.LYear.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.LYear.Location = new System.Drawing.Point(120, 5);
            this.LYear.Size = new System.Drawing.Size(55, 20);
            this.LYear.Text = "...";
            this.LYear.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // LV
            // 
            this.LV.Columns.Add(this.columnHeader1);
            this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.LV.Location = new System.Drawing.Point(0, 50);
            this.LV.Size = new System.Drawing.Size(240, 225);
            this.LV.SmallImageList = this.IML;
            this.LV.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Moon Phases";
            this.columnHeader1.Width = 225;
            // 
            // IML
            // 
            this.IML.ImageSize = new System.Drawing.Size(250, 16);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image) (resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 5);
            this.pictureBox1.Size = new System.Drawing.Size(15, 15);
            // 
            // PBLVHeader
            // 
            this.PBLVHeader.Location = new System.Drawing.Point(0, 35);
            this.PBLVHeader.Size = new System.Drawing.Size(240, 15);
            // 
            // PanelBottom
            // 
            this.PanelBottom.BackColor = System.Drawing.Color.Gainsboro;
            this.PanelBottom.Controls.Add(this.PB);
            this.PanelBottom.Location = new System.Drawing.Point(0, 295);
            this.PanelBottom.Size = new System.Drawing.Size(240, 15);
            // 
            // PB
            // 
            this.PB.Location = new System.Drawing.Point(120, 2);
            this.PB.Maximum = 31;
            this.PB.Size = new System.Drawing.Size(95, 10);
            this.PB.Value = 1;
            this.PB.Visible = false;
            // 
            // FYearList
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.PanelBottom);
            this.Controls.Add(this.PBLVHeader);
            this.Controls.Add(this.LYear);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.BOK);
            this.Controls.Add(this.LTitle);
            this.Controls.Add(this.LV);
            this.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular);
            this.Text = "SunMoon [Yearly Overview]";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FYearList_Closing);
            this.Load += new System.EventHandler(this.FYearList_Load);
            this.Closed += new System.EventHandler(this.FYearList_Closed);

        }

        /// <summary>
        /// Week numbers follow the current culture's week rule and first weekday, so the row count
        /// can vary by locale.
        /// </summary>
        private int GetWeek(DateTime date)
        {
            return  CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                    date, 
                    CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, 
                    CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
        }

        private void UpdateLV()
        {
            LV.BeginUpdate();
            LV.Items.Clear();
            IML.Images.Clear();
            Brush BW = new SolidBrush(Color.White);
            Brush BPG = new SolidBrush(Color.PaleGoldenrod);
            Pen PBlack = new Pen(Color.Black);
            Astro.Calc Calc = new Astro.Calc();
            Astro.Moon Moon = new Astro.Moon();

            PB.Value = 0;
            PB.Visible = true;

            string[] MonthAbbrev = this.MonthAbbrev.Split(',');
            Font F8 = new Font("Arial",8,FontStyle.Regular);
            Font F825 = new Font("Arial",8.25f,FontStyle.Regular);
            Pen PS = new Pen(Color.Silver);
            Pen PG = new Pen(Color.Gray);
            Brush BB = new SolidBrush(Color.Black);
            Brush BS = new SolidBrush(Color.LightGray);

            DateTime Start = new DateTime(CurrentYear,1,1);
            DateTime SDate = new DateTime(CurrentYear,1,1);
            int FirstKW = GetWeek(Start);
            // LastKW becomes the number of week rows and the progress bar maximum.
            int LastKW  = GetWeek(new DateTime(CurrentYear,12,31));
            // Where 1 January belongs to the last week of the year before, that week is one row more.
            if (FirstKW > 1) LastKW++;
            // Moves Start back to the culture's first weekday so every row starts on it; if 1
            // January is a Wednesday and weeks start on Monday, Start becomes 30 December of the
            // previous year.
            for (;Start.DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;Start = Start.AddDays(-1));

            // The 84-pixel first column holds the date range, then seven 19-pixel day cells end at
            // 84+7*19 = 217, inside the 250-pixel image.
            int wCol=4*21;
            int hCol=19;
            int hColHeader=16;
            Graphics GHeader = Graphics.FromImage(PBLVHeader.Image);
            GHeader.Clear(Color.Silver);
            GHeader.DrawString(szWeek,F825,BB,5,1);
            for (int i=0;i<7;i++)
            {
                int x=wCol+i*hCol+2;
                SDate = Start.AddDays(i);
                // Takes the labels from the days after Start, so the header order matches the day
                // order in each row.
                GHeader.DrawString(WTAbk[(int)SDate.DayOfWeek],F825,BB,x+3,1);
                GHeader.DrawLine(PBlack,x,0,x,hColHeader);
                GHeader.DrawLine(PBlack,x+hCol,0,x+hCol,hColHeader);
            }
            GHeader.Dispose();
            PBLVHeader.Refresh();

            PB.Maximum = LastKW;               
            SDate = Start;
            for (int N=1;N<=LastKW;N++)
            {
                // Every tenth row ends and restarts the batch update, so the list and the progress
                // bar repaint during the long drawing.
                if (N%10==0) 
                {
                    LV.EndUpdate();
                    this.Refresh();
                    LV.BeginUpdate();
                }

                PB.Value = N;
                ListViewItem LVItem = new ListViewItem("");

                Bitmap img = new Bitmap(IML.ImageSize.Width,IML.ImageSize.Height);
                Graphics G = Graphics.FromImage(img);
                G.Clear(Color.White);
    
                G.FillRectangle(BS,0,0,wCol,hColHeader);
                G.DrawRectangle(PG,0,0,wCol-1,hColHeader);
                // Labels the row with its first and last day, for example "29.12. - 04.01.".
                G.DrawString(SDate.ToString("dd.MM.") + " - " + SDate.AddDays(6).ToString("dd.MM."),F8,BB,5,2);
 
                for (int k=0;k<7;k++)
                {
                    // The phase is taken at 20:00 of each day.
                    Moon.Angle = Calc.moon_phase_angle(SDate.AddHours(20));

                    int x=wCol+k*hCol;
                    if (SDate.Month % 2 == 0) G.FillRectangle(BPG,x,0,hCol,hColHeader);
                    // Drawn after the month shading so that days of the neighbouring years come
                    // out gray.
                    if (SDate.Year != CurrentYear) G.FillRectangle(BS,x,0,hCol,hColHeader);
                    G.DrawRectangle(PS,x,0,hCol,hColHeader);
                    G.FillEllipse(BW,x+2,2,12,12);
                    Moon.Draw(G,x+2+6,8,6,Color.DimGray);
                    G.DrawEllipse(PBlack,x+2,2,12,12);
                    // SDate keeps advancing across rows, so after seven cells it holds the first
                    // day of the next week row.
                    SDate = SDate.AddDays(1);
                }

                G.Dispose();
                IML.Images.Add(img);
                LVItem.ImageIndex = IML.Images.Count - 1;
                LV.Items.Add(LVItem);
            }
            LV.EndUpdate();
            PB.Visible = false;
            this.Refresh();
            BW.Dispose(); BPG.Dispose(); PBlack.Dispose(); F8.Dispose(); F825.Dispose(); PS.Dispose(); PG.Dispose(); BB.Dispose(); BS.Dispose();
        }

        /// <summary>
        /// Builds three blocks of 11, 11 and 12 rows, 34 in all. In each block the row with i == 0
        /// is a month header, so headers sit at day values 0, 10 and 20, and the other rows cover
        /// days 1 to 31.
        /// </summary>
        private void UpdateLVDecades()
        {
            LV.BeginUpdate();
            LV.Items.Clear();
            IML.Images.Clear();
            Brush BW = new SolidBrush(Color.White);
            Brush BL = new SolidBrush(Color.LemonChiffon);
            Pen PBlack = new Pen(Color.Black);
            Astro.Calc Calc = new Astro.Calc();
            Astro.Moon Moon = new Astro.Moon();

            PB.Value = 0;
            PB.Visible = true;

            string[] MonthAbbrev = this.MonthAbbrev.Split(',');
            Font F8 = new Font("Arial",8,FontStyle.Regular);
            Font F9 = new Font("Arial",9,FontStyle.Regular);
            Pen PS = new Pen(Color.Silver);
            Pen PG = new Pen(Color.Gray);
            Brush BB = new SolidBrush(Color.Black);
            Brush BS = new SolidBrush(Color.LightGray);

            for (int dec=0;dec<3;dec++)
            {
                int lastDay = 11;
                // The last block needs one more row to reach day 31, since 20 + 11 = 31.
                if (dec==2) lastDay = 12;

                for (int i=0;i<lastDay;i++)
                {
                    int day = dec * 10 + i;
                    // day never exceeds 31, the progress bar maximum set in InitializeComponent.
                    PB.Value = day;
                    ListViewItem LVItem = new ListViewItem("");

                    Bitmap img = new Bitmap(IML.ImageSize.Width,IML.ImageSize.Height);
                    Graphics G = Graphics.FromImage(img);

                    int wCol=17;
                    int hCol=17;
                    G.Clear(Color.White);
                    G.FillRectangle(BS,0,0,wCol,16);
                    G.DrawRectangle(PG,0,0,wCol,16);

                    // Header rows leave the day column empty; other rows show the day, such as
                    // "21.".
                    if (i!=0) G.DrawString(day.ToString()+".",F8,BB,2,2);
                    for (int m=1;m<13;m++)
                    {
                        int x = wCol + (m-1) * hCol;

                        if (i==0)
                        {
                            // Monatsüberschrift
                            G.FillRectangle(BS,x,0,hCol,16);
                            G.DrawRectangle(PG,x,0,hCol,16);
                            G.DrawString(MonthAbbrev[m],F9,BB,x+3,0);
                        }
                        else
                        {
                            // Mondphasen
                            int lastMonthDay = DateTime.DaysInMonth(CurrentYear,m);
                            // Days past the end of a month, such as 30 and 31 in February, get a
                            // plain gray cell instead of a moon.
                            if (day <= lastMonthDay)
                            {
                                DateTime SD=new DateTime(CurrentYear,m,day).AddHours(20);
                                Moon.Angle = Calc.moon_phase_angle(SD);

                                // Even months are shaded so that the month columns alternate.
                                if (m % 2 == 0) G.FillRectangle(BL,x,0,hCol,16);
                                G.DrawRectangle(PS,x,0,hCol,16);
                                G.FillEllipse(BW,x+2,2,12,12);
                                Moon.Draw(G,x+2+6,8,6,Color.DimGray);
                                G.DrawEllipse(PBlack,x+2,2,12,12);
                            }
                            else
                            {
                                // unrelated
                                G.FillRectangle(BS,x,0,hCol,16);
                                G.DrawRectangle(PG,x,0,hCol,16);
                            }
                        }
                    }

                    G.Dispose();
                    IML.Images.Add(img);
                    LVItem.ImageIndex = IML.Images.Count - 1;
                    LV.Items.Add(LVItem);
                }

                // Repaints after each block so progress shows while the next block is drawn.
                LV.EndUpdate();
                this.Refresh();
                LV.BeginUpdate();
            }

            LV.EndUpdate();
            PB.Visible = false;
            BW.Dispose(); BL.Dispose(); PBlack.Dispose(); F8.Dispose(); F9.Dispose(); PS.Dispose(); PG.Dispose(); BB.Dispose(); BS.Dispose();
        }
        
        private void FYearList_Load(object sender, System.EventArgs e)
        {
            // Paints the empty form first, because building the rows takes a while.
            this.Refresh();
            LYear.Text = CurrentYear.ToString();
            if (Decades) UpdateLVDecades();
            else UpdateLV();
        }

        private void BOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void FYearList_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void FYearList_Closed(object sender, System.EventArgs e)
        {
            // Releases the row items and their bitmaps when the form closes.
            LV.Items.Clear();
            IML.Images.Clear();        
        }

	}
}
