/*
 * Shows a month as list rows of drawn week images, with the moon's phase and zodiac sign for each
 * day. Setting current computes StartDate, firstKW, lastKW and the month label. Load then calls
 * UpdateLV. UpdateLV paints the weekday header into PBLVHeader's bitmap and builds one 220x40
 * bitmap per week. Each bitmap has seven cells holding the day number, a zodiac icon from IMLZ, a
 * phase disc, the sign name and a colour bar; it is added to IML27 and referenced by a list item.
 * current and tz are read by UpdateLV, so both must be assigned before the form loads.
 */
namespace SunMoon
{
	using System;
	using System.Text;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using System.Globalization;

    /// <summary>
    /// Week-by-week view of the moon's phase and zodiac sign, one list row per week.
    /// </summary>
    public class FZodiac : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel PanelBottom;
		private System.Windows.Forms.ProgressBar PB;
		private System.Windows.Forms.Panel PanelRightBorder;
		private System.Windows.Forms.PictureBox PBLVHeader;
		private System.Windows.Forms.Label LTitle;

		private System.Windows.Forms.ListView LV;
		private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ImageList IML27;
		private System.Windows.Forms.Label LMonth;
		
        /// <summary>
        /// WTAbk is indexed by DayOfWeek (Sunday = 0), so szWTAbbrev needs seven entries starting
        /// with Sunday.
        /// </summary>
        private string[] WTAbk;
        /// <summary>
        /// MAbk is indexed by the month number 1 to 12 in the current setter, so szMonthAbbrev
        /// needs at least thirteen entries; this code never reads index 0.
        /// </summary>
        private string[] MAbk;
        private string[] SternZ;
		
		public Astro.TTimeZone tz;
		/// <summary>
		/// The culture's first weekday on or before the first day of the shown month; every cell's
		/// date is an offset in days from it.
		/// </summary>
		private System.DateTime StartDate;
		private System.Windows.Forms.PictureBox PBLogo;
		private System.Windows.Forms.ImageList IMLZ;

        private int GetWeek(DateTime date)
        {
            return  CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, 
                CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, 
                CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
        }

        private DateTime FCurrent;
        /// <summary>
        /// The month shown: rows start with the week that holds its first day.
        /// </summary>
        public DateTime current
        {
            get { return FCurrent; }
            set
            {
                FCurrent = value;
                DateTime first = new DateTime(value.Year, value.Month, 1);
                // Walks back at most six days. For example, with Monday as first weekday and a
                // month starting on a Thursday, StartDate lands three days earlier.
                for (StartDate = first; StartDate.DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek; StartDate = StartDate.AddDays(-1));
                firstKW = GetWeek(first);
                // Both are week-of-year numbers of the dates' own years. A month from week 10 to
                // week 14 gives firstKW = 10 and lastKW = 14, so UpdateLV builds five rows with
                // PB.Value 0 to 4.
                lastKW = GetWeek(first.AddMonths(1).AddDays(-1));
                LMonth.Text = MAbk[value.Month] + " " + value.Year.ToString();
            }
        }
        /// <summary>
        /// Indexed by the zodiac number ZNr, just like IMLZ (13 images) and SternZ, so ZNr must
        /// stay in 0 to 12 and szSternZ needs an entry for every number used.
        /// </summary>
        private Color[] ZColor = new Color[] {
                                        Color.White,
                                        Color.Maroon,
                                        Color.Navy,
                                        Color.Green,
                                        Color.Gray,
                                        Color.Yellow,
                                        Color.Olive,
                                        Color.Purple,
                                        Color.Red,
                                        Color.Teal,
                                        Color.Lime,
                                        Color.Blue,
                                        Color.Fuchsia
                                              };

        /// <summary>
        /// Cells are 31x40. Seven cells plus the 2 px offset give 219 px, within the 220x40 row
        /// image.
        /// </summary>
        private int wCol=31;
		private int hCol=40;
		int firstKW = 1;
		int lastKW  = 1;

        public FZodiac()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Title, label, month, weekday and sign names all come from the "Dialogs" translation
            // strings, split on commas.
            VCLClasses.Translator Str = new VCLClasses.Translator("Dialogs");
            this.Text = Str.GetString("FZodiak.Text");
            LTitle.Text = Str.GetString("FZodiak.LTitle.Text");

            MAbk = Str.GetString("szMonthAbbrev").Split(',');
            WTAbk = Str.GetString("szWTAbbrev").Split(',');
            SternZ = Str.GetString("szSternZ").Split(',');

            // Allocated once at the picture box's size and repainted on each UpdateLV, so the
            // header must not be resized afterwards.
            PBLVHeader.Image = new Bitmap(PBLVHeader.Width,PBLVHeader.Height);

            // Pins the bottom panel to the primary screen's working area and lets the list fill
            // the height between its top and that panel.
            Rectangle Rect = Screen.PrimaryScreen.WorkingArea;
            PanelBottom.Top = Rect.Height-PanelBottom.Height;
            LV.Height = Rect.Height - LV.Top - PanelBottom.Height;
        }

        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FZodiac));
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.PB = new System.Windows.Forms.ProgressBar();
            this.PanelRightBorder = new System.Windows.Forms.Panel();
            this.PBLVHeader = new System.Windows.Forms.PictureBox();
            this.LV = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.IML27 = new System.Windows.Forms.ImageList();
            this.LTitle = new System.Windows.Forms.Label();
            this.LMonth = new System.Windows.Forms.Label();
            this.IMLZ = new System.Windows.Forms.ImageList();
            this.PBLogo = new System.Windows.Forms.PictureBox();
            // 
            // PanelBottom
            // 
            this.PanelBottom.BackColor = System.Drawing.Color.Gainsboro;
            this.PanelBottom.Controls.Add(this.PB);
            this.PanelBottom.Location = new System.Drawing.Point(0, 270);
            this.PanelBottom.Size = new System.Drawing.Size(240, 15);
            // 
            // PB
            // 
            this.PB.Location = new System.Drawing.Point(144, 2);
            this.PB.Maximum = 7;
            this.PB.Size = new System.Drawing.Size(88, 10);
            this.PB.Value = 1;
            this.PB.Visible = false;
            // 
            // PanelRightBorder
            // 
            this.PanelRightBorder.BackColor = System.Drawing.Color.Gray;
            this.PanelRightBorder.Location = new System.Drawing.Point(240, 0);
            this.PanelRightBorder.Size = new System.Drawing.Size(5, 320);
            // 
            // PBLVHeader
            // 
            this.PBLVHeader.Location = new System.Drawing.Point(0, 40);
            this.PBLVHeader.Size = new System.Drawing.Size(240, 15);
            // 
            // LV
            // 
            this.LV.Columns.Add(this.columnHeader1);
            this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.LV.Location = new System.Drawing.Point(0, 55);
            this.LV.Size = new System.Drawing.Size(240, 195);
            this.LV.SmallImageList = this.IML27;
            this.LV.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ColumnHeader";
            this.columnHeader1.Width = 220;
            // 
            // IML27
            // 
            this.IML27.ImageSize = new System.Drawing.Size(220, 40);
            // 
            // LTitle
            // 
            this.LTitle.Font = new System.Drawing.Font("Arial", 9F, (System.Drawing.FontStyle.Bold));
            this.LTitle.Location = new System.Drawing.Point(55, 20);
            this.LTitle.Size = new System.Drawing.Size(180, 20);
            this.LTitle.Text = "Moon in the Circle of Zodiac";
            // 
            // LMonth
            // 
            this.LMonth.Font= new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold);
            this.LMonth.Location = new System.Drawing.Point(140, 0);
            this.LMonth.Size = new System.Drawing.Size(95, 20);
            this.LMonth.Text = "LMonth";
            this.LMonth.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // IMLZ
            // 
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource1"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource2"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource3"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource4"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource5"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource6"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource7"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource8"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource9"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource10"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource11"))));
            this.IMLZ.Images.Add(((System.Drawing.Image) (resources.GetObject("resource12"))));
            this.IMLZ.ImageSize = new System.Drawing.Size(16,16);
            // 
            // PBLogo
            // 
            this.PBLogo.Image = ((System.Drawing.Image) (resources.GetObject("PBLogo.Image")));
            this.PBLogo.Location = new System.Drawing.Point(5, 5);
            this.PBLogo.Size = new System.Drawing.Size(40, 35);
            // 
            // FZodiac
            // 
            this.ClientSize = new System.Drawing.Size(319, 340);
            this.Controls.Add(this.PBLogo);
            this.Controls.Add(this.LTitle);
            this.Controls.Add(this.LMonth);
            this.Controls.Add(this.PBLVHeader);
            this.Controls.Add(this.LV);
            this.Controls.Add(this.PanelRightBorder);
            this.Controls.Add(this.PanelBottom);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular);
            this.Text = "Dr. Norvivel SunMoon [Zodiac]";
            this.Load += new System.EventHandler(this.FZodiac_Load);

        }

        /// <summary>
        /// The top-left pixel is taken as the icon's background colour.
        /// </summary>
        private Color BackgroundImageColor(Image image)
        {
            // Copies the image into a Bitmap so GetPixel can read it, then disposes the copy; this
            // runs once per day cell, seven times per row.
            Bitmap b = new Bitmap(image);
            Color Cleft = b.GetPixel(0,0);
            b.Dispose();
            return Cleft;
        }

        private void UpdateLV()
        {
            // Brushes, pens and fonts are created outside the try so the finally block can dispose
            // them on both normal and failing exits.
            Brush BW  = new SolidBrush(Color.White);
            Brush BS  = new SolidBrush(Color.Silver);
            Brush BWS = new SolidBrush(Color.WhiteSmoke);
            Brush BB  = new SolidBrush(Color.Black);
            Pen PBlack = new Pen(Color.Black);
            Pen PW    = new Pen(Color.White);
            Pen PS    = new Pen(Color.Silver);

            Font F7   = new Font("Arial",7,FontStyle.Regular);
            Font F825 = new Font("Arial",8.25f,FontStyle.Regular);
            Font F9   = new Font("Arial",9f,FontStyle.Bold);

            // EndUpdate and hiding the progress bar run even if drawing throws.
            try{
            LV.BeginUpdate();

            LV.Items.Clear();
            IML27.Images.Clear();
            Graphics GHeader = Graphics.FromImage(PBLVHeader.Image);
            GHeader.Clear(Color.Silver);
            for (int i=0;i<7;i++)
            {
                // Header cells use the same i*wCol + 2 positions as the row cells. For example, i
                // = 6 gives x = 188, with its right line at 219.
                int x=i*wCol+2;
                DateTime SDate = StartDate.AddDays(i);
                GHeader.DrawString(WTAbk[(int)SDate.DayOfWeek],F9,BB,x+5,1);
                GHeader.DrawLine(PBlack,x,0,x,hCol);
                GHeader.DrawLine(PBlack,x+wCol,0,x+wCol,hCol);
            }
            GHeader.Dispose();
            PBLVHeader.Refresh();

            Astro.Calc Calc = new Astro.Calc();
            Astro.Moon Moon = new Astro.Moon();

            // Matches the 2 px shift used for the header cells, so header and day columns line up.
            int offset=2;

            // A single ImageAttributes serves every cell; its colour key is replaced before each
            // icon is drawn and it is disposed after the loop.
            ImageAttributes ia = new ImageAttributes();
            PB.Value = 0;
            PB.Visible = true;

            // If the week range is inverted, rows run from 0 to lastKW. The default 1..1 builds
            // one row.
            if (firstKW>lastKW) firstKW=0;
            for (int N=firstKW;N<lastKW+1;N++)
            {
                // PB.Maximum is 7, so this value stays in range only while at most eight rows are
                // built.
                PB.Value = N-firstKW;
                ListViewItem LVItem = new ListViewItem("");

                // After Add, IML27 owns this bitmap; the bitmaps are released when Images.Clear
                // runs at the start of the next build.
                Bitmap img = new Bitmap(IML27.ImageSize.Width,IML27.ImageSize.Height);
                Graphics Gr = Graphics.FromImage(img);
                Gr.Clear(Color.White);
                // The height of "W" in F7 is used as the text height for placing the sign name
                // above the colour bar.
                SizeF SZ = Gr.MeasureString("W",F7);
            
                for (int i=0;i<7;i++)
                {
                    // Rows are consecutive weeks counted from StartDate. N only counts rows and
                    // picks no calendar week itself.
                    DateTime SD=StartDate.AddDays((N-firstKW)*7+i);
                    int x=i*wCol+offset;
                    
                    // Only the month is compared, so the same month of another year is also shaded
                    // as current.
                    if (SD.Month==FCurrent.Month) Gr.FillRectangle(BWS,x,0,wCol,hCol);
                    else Gr.FillRectangle(BS,x,0,wCol,hCol);
                    Gr.DrawString(SD.Day.ToString(),F7,BB,x+2,0);

                    // Noon local time, converted to UTC through tz, drives both the sign and the
                    // phase. tz must be assigned before Load.
                    DateTime Moonphase = tz.UTC(SD.AddDays(0.5));
                    // ZNr indexes IMLZ, ZColor and SternZ alike, so all three must cover every
                    // value MoonZodiacNr returns.
                    int ZNr = Calc.MoonZodiacNr(Moonphase);
                    int wE = 13; int hE=13;
                    // The 16x16 source icon is scaled to 13x13 at the cell's top right, 31 - 16 =
                    // 15 px in.
                    Rectangle R = new Rectangle(x+wCol-16,2,wE,hE);
                    Color C = BackgroundImageColor(IMLZ.Images[ZNr]);
                    // Equal low and high keys make only the icon's top-left colour transparent.
                    ia.SetColorKey(C,C);
                    // The source rectangle 0,0,16,16 takes the whole icon and scales it into the
                    // 13x13 target R.
                    Gr.DrawImage(IMLZ.Images[ZNr],R,0,0,16,16,GraphicsUnit.Pixel,ia);

                    // The 12 px disc at (x+2, 12) has its centre at xP+6, yP+6, which is where
                    // Moon.Draw paints the phase with radius 6.
                    int xP = x+2; int yP=12;
                    Gr.FillEllipse(BW,xP,yP,12,12);
                    Moon.Angle = Calc.moon_phase_angle(Moonphase);
                    Moon.Draw(Gr,xP+6,yP+6,6,Color.DimGray);
                    Gr.DrawEllipse(PBlack,xP,yP,12,12);

                    // The name sits just above the 3 px colour bar: y = 40 - 3 - height of "W".
                    Gr.DrawString(SternZ[ZNr],F7,BB,x+2,hCol-3-(int)SZ.Height);
                    using (Brush BZ = new SolidBrush(ZColor[ZNr])) Gr.FillRectangle(BZ,x+1,hCol-3,wCol-2,3);
                    
                    Gr.DrawRectangle(PS,x,0,wCol,hCol);
                    if (i==6) Gr.DrawLine(PS,x+wCol-1,0,x+wCol-1,hCol);
                }

                Gr.Dispose();
                IML27.Images.Add(img);
                // Each item uses the image added just before it. This holds because IML27 was
                // cleared together with the items at the start.
                LVItem.ImageIndex = IML27.Images.Count - 1;
                LV.Items.Add(LVItem);
            }
            ia.Dispose();

            }
            finally
            {
            LV.EndUpdate();
            PB.Visible = false;
            BW.Dispose(); BS.Dispose(); BWS.Dispose(); BB.Dispose(); PBlack.Dispose(); PW.Dispose(); PS.Dispose();
            F7.Dispose(); F825.Dispose(); F9.Dispose();
            }
        }     

              
        private void FZodiac_Load(object sender, System.EventArgs e)
        {
            // Paints the form before the row build, which may take a while.
            this.Refresh();
            UpdateLV();
		}

	}
}
