/*
 * Shows one list row for each of the 28 days from the most recent new moon whose phase value
 * reaches 0.2, each row a picture of the hours from 19:00 onward. Setting current finds that new
 * moon, stores it as StartDate and labels the month. Loc, tz and Cfg must also be set before the
 * form loads, because the load handler reads Cfg and builds rows that need the location and time
 * zone. UpdateLV paints one fresh bitmap per row into the image list. Each row shows either a moon
 * brightness scale after dusk or the sky colours, chosen by two radio buttons whose state is saved
 * back to Cfg on close.
 */
using System;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using VCLClasses;

using Astro;

namespace SunMoon {
  public class FMH: Form {
    private ListView LV;
    private ColumnHeader columnHeader1;
    private ImageList IML;
    private Panel PanelRightBorder;
    private PictureBox PBSkyBlack;
    private PictureBox PBLVHeader;
    private Label LMonth;
    private Panel PanelBottom;
    private ProgressBar PB;
    private Label LTitle;
    private Label LLocationName;
    /// <summary>
    /// Pixel x where the first hour column starts; the date and moon symbol sit to the left of it.
    /// </summary>
    private int wFirstCol = 50;  //second column
    /// <summary>
    /// Pixel width of one hour column; 50 + 10 × 17 = 220 fits inside the 230 px row images.
    /// </summary>
    private int wCol = 17;       //width of a day

    public TTimeZone tz;
    public Config Cfg;
    private Moon moon;

    private string[] MAbk;
    /// <summary>
    /// Index 0 is a placeholder so month numbers 1–12 index directly, and index 13 lets December's
    /// following month be read as manr+1. The localized list loaded in the constructor replaces
    /// this one and needs the same layout.
    /// </summary>
    private string MonthAbbrev = "*,Jan.,Feb.,Mrc.,Apr.,May.,Juny,July,Aug.,Sep.,Oct.,Nov.,Dec.,Jan.";

    /// <summary>
    /// The ten hour columns cover hstart to hstart+9, that is 19 through 04, wrapping past
    /// midnight.
    /// </summary>
    private const int hstart = 19;  //Startstunde

    private string szDayHour;

    private DateTime FCurrent;
    private DateTime StartDate;

    private bool Inverted{
      get{ return RBInverted.Checked; }
    }

    /// <summary>
    /// Setting this recomputes StartDate and the month label but does not redraw the list; rows
    /// change only on the next UpdateLV.
    /// </summary>
    public DateTime current{
      get{ return FCurrent; }
      set{
        FCurrent = value;
        DateTime Dt;
        int manr, wnr;
        string hlp;

        Dt = moon.last_phase(value, Moon.TMoonPhase.Newmoon);  //Next new moon excluded, but start of current month
        StartDate = Dt.Date;

        //Monat des Neumondes bestimmen
        manr = StartDate.Month;
        // Days 1–6 give week 1, 7–13 week 2, 14–20 week 3, 21–27 week 4 and 28–31 week 5. For
        // example, a new moon on 24 December gives 24/7+1 = 4, so MAbk[13] and the following year
        // are shown.
        wnr = Dt.Day / 7 + 1;
        switch(wnr){
          case 1: LMonth.Text = MAbk[manr]; break;
          case 2: LMonth.Text = MAbk[manr]+"/"+MAbk[manr+1]; break;
          case 3: LMonth.Text = MAbk[manr]+"/"+MAbk[manr+1]; break;
          case 4: LMonth.Text = MAbk[manr+1]; break;
          case 5: LMonth.Text = MAbk[manr+1]; break;
        }
        // Weeks 4 and 5 name the next month alone, so the year is that month's.
        LMonth.Text = LMonth.Text + " " + (wnr > 3 ? StartDate.AddMonths(1).Year : value.Year);
      }//set
    }//current

    private Calc.GeoLocation FLoc;
    public Calc.GeoLocation Loc{
      get{ return FLoc; }
      set{
        FLoc = value;
        // Only the label changes here; rows pick up the new location on the next UpdateLV.
        LLocationName.Text = value.name;
      }//ste
    }//Loc

    private PictureBox pictureBox2;
    private PictureBox pictureBox1;
    private PictureBox pictureBox3;
    private RadioButton RBReal;
    private RadioButton RBInverted;
    private VCLClasses.Translator LocRM;

    private bool FLoading; //Not loading form, but preventing OnChange to raise a event while loading
    private Button BLegend;

    public FMH():base(){
      InitializeComponent();

      LocRM = new VCLClasses.Translator("Dialogs");
      this.Text = LocRM.GetString("FMH.Text");
      LTitle.Text = LocRM.GetString("FMH.LTitle.Caption");
      BLegend.Text = LocRM.GetString("FMH.BLegend.Text");
      MonthAbbrev = LocRM.GetString("szMonthAbbrev");
      szDayHour = LocRM.GetString("FMH.szDayHour");
      RBReal.Text = LocRM.GetString("FMH.RBReal.Text");
      RBInverted.Text = LocRM.GetString("FMH.RBInverted.Text");

      // moon must exist before current is set, because that setter calls moon.last_phase.
      moon = new Moon();
      MAbk = MonthAbbrev.Split(new char[]{','});

      //Space for ColumnHeader
      PBLVHeader.Image = new Bitmap(PBLVHeader.Width, PBLVHeader.Height);

      //Set form height to the working area of the screen
      Rectangle Rc;
      Rc = Screen.PrimaryScreen.WorkingArea;
      // Pins the bottom panel to the bottom of the primary screen's working area and stretches the
      // list to fill the space above it.
      PanelBottom.Top = Rc.Height - PanelBottom.Height;
      LV.Height = Rc.Height - LV.Top - PanelBottom.Height;
    }//ctor

    protected override void Dispose(bool disposing){
      base.Dispose (disposing);
    }

    private void InitializeComponent() {
        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FMH));
        this.IML = new System.Windows.Forms.ImageList();
        this.LV = new System.Windows.Forms.ListView();
        this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        this.PanelRightBorder = new System.Windows.Forms.Panel();
        this.PBSkyBlack = new System.Windows.Forms.PictureBox();
        this.PBLVHeader = new System.Windows.Forms.PictureBox();
        this.LMonth = new System.Windows.Forms.Label();
        this.PanelBottom = new System.Windows.Forms.Panel();
        this.PB = new System.Windows.Forms.ProgressBar();
        this.LLocationName = new System.Windows.Forms.Label();
        this.pictureBox1 = new System.Windows.Forms.PictureBox();
        this.LTitle = new System.Windows.Forms.Label();
        this.pictureBox2 = new System.Windows.Forms.PictureBox();
        this.RBReal = new System.Windows.Forms.RadioButton();
        this.RBInverted = new System.Windows.Forms.RadioButton();
        this.pictureBox3 = new System.Windows.Forms.PictureBox();
        this.BLegend = new System.Windows.Forms.Button();

        // 
        // IML
        // 
        this.IML.ImageSize = new System.Drawing.Size(230, 16);
        // 
        // LV
        // 
        this.LV.Columns.Add(this.columnHeader1);
        this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        this.LV.Location = new System.Drawing.Point(0, 65);
        this.LV.Size = new System.Drawing.Size(240, 190);
        this.LV.SmallImageList = this.IML;
        this.LV.View = System.Windows.Forms.View.Details;
        // 
        // columnHeader1
        // 
        this.columnHeader1.Text = "ColumnHeader";
        this.columnHeader1.Width = 220;
        // 
        // PanelRightBorder
        // 
        this.PanelRightBorder.BackColor = System.Drawing.Color.Gray;
        this.PanelRightBorder.Location = new System.Drawing.Point(240, 0);
        this.PanelRightBorder.Size = new System.Drawing.Size(5, 320);
        // 
        // PBSkyBlack
        // 
        this.PBSkyBlack.Image = ((System.Drawing.Image)(resources.GetObject("PBSkyBlack.Image")));
        this.PBSkyBlack.Location = new System.Drawing.Point(260, 10);
        this.PBSkyBlack.Size = new System.Drawing.Size(210, 210);
        // 
        // PBLVHeader
        // 
        this.PBLVHeader.Location = new System.Drawing.Point(0, 50);
        this.PBLVHeader.Size = new System.Drawing.Size(240, 15);
        // 
        // LMonth
        // 
        this.LMonth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
        this.LMonth.Location = new System.Drawing.Point(160, 0);
        this.LMonth.Size = new System.Drawing.Size(80, 25);
        this.LMonth.Text = "LMonth";
        this.LMonth.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // PanelBottom
        // 
        this.PanelBottom.BackColor = System.Drawing.Color.Gainsboro;
        this.PanelBottom.Controls.Add(this.BLegend);
        this.PanelBottom.Controls.Add(this.PB);
        this.PanelBottom.Controls.Add(this.LLocationName);
        this.PanelBottom.Location = new System.Drawing.Point(0, 260);
        this.PanelBottom.Size = new System.Drawing.Size(240, 18);
        // 
        // PB
        // 
        this.PB.Location = new System.Drawing.Point(144, 2);
        this.PB.Maximum = 31;
        this.PB.Size = new System.Drawing.Size(88, 10);
        this.PB.Value = 1;
        this.PB.Visible = false;
        // 
        // LLocationName
        // 
        this.LLocationName.Font = new System.Drawing.Font("Arial", 8.25F);
        this.LLocationName.Location = new System.Drawing.Point(5, 0);
        this.LLocationName.Size = new System.Drawing.Size(128, 20);
        this.LLocationName.Text = "LLocationName";
        // 
        // pictureBox1
        // 
        this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
        this.pictureBox1.Location = new System.Drawing.Point(145, 25);
        this.pictureBox1.Size = new System.Drawing.Size(20, 20);
        this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        // 
        // LTitle
        // 
        this.LTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
        this.LTitle.Location = new System.Drawing.Point(45, 0);
        this.LTitle.Size = new System.Drawing.Size(115, 20);
        this.LTitle.Text = "Moon Brightness";
        // 
        // pictureBox2
        // 
        this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
        this.pictureBox2.Size = new System.Drawing.Size(40, 40);
        this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        // 
        // RBReal
        // 
        this.RBReal.Font = new System.Drawing.Font("Arial", 8.25F);
        this.RBReal.Location = new System.Drawing.Point(65, 25);
        this.RBReal.Size = new System.Drawing.Size(75, 20);
        this.RBReal.Text = "Realicstic";
        this.RBReal.CheckedChanged += new System.EventHandler(this.RBReal_CheckedChanged);
        // 
        // RBInverted
        // 
        this.RBInverted.Checked = true;
        this.RBInverted.Font = new System.Drawing.Font("Arial", 8.25F);
        this.RBInverted.Location = new System.Drawing.Point(165, 25);
        this.RBInverted.Size = new System.Drawing.Size(75, 20);
        this.RBInverted.Text = "Inverted";
        // 
        // pictureBox3
        // 
        this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
        this.pictureBox3.Location = new System.Drawing.Point(45, 25);
        this.pictureBox3.Size = new System.Drawing.Size(20, 20);
        this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        // 
        // BLegend
        // 
        this.BLegend.Font = new System.Drawing.Font("Arial", 6.75F);
        this.BLegend.Location = new System.Drawing.Point(168, 0);
        this.BLegend.Size = new System.Drawing.Size(65, 17);
        this.BLegend.Text = "Legend";
        this.BLegend.Visible = false;
        this.BLegend.Click += new System.EventHandler(this.BLegend_Click);
        // 
        // FMH
        // 
        this.ClientSize = new System.Drawing.Size(484, 295);
        this.Controls.Add(this.pictureBox3);
        this.Controls.Add(this.RBInverted);
        this.Controls.Add(this.RBReal);
        this.Controls.Add(this.pictureBox2);
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.LTitle);
        this.Controls.Add(this.PanelBottom);
        this.Controls.Add(this.LMonth);
        this.Controls.Add(this.PBLVHeader);
        this.Controls.Add(this.PBSkyBlack);
        this.Controls.Add(this.PanelRightBorder);
        this.Controls.Add(this.LV);
        this.Text = "SunMoon [Moonbrightness]";
        this.Load += new System.EventHandler(this.FMH_Load);
        this.Closed += new System.EventHandler(this.FMH_Closed);

    }

    /// <summary>
    /// Rebuilds the whole list: it redraws the hour header, then for each kept day adds one row
    /// bitmap to IML and an item pointing at it. The radio buttons stay disabled while it runs. The
    /// finally block re-enables them and disposes the brushes, pens and font even if drawing
    /// throws.
    /// </summary>
    private void UpdateLV(){
      SizeF Sz;
      Brush bWhite = new SolidBrush(Color.White);
      Brush bGray = new SolidBrush(Color.LightGray);
      Brush bBlack = new SolidBrush(Color.Black);
      Pen penHour = new Pen(Color.Black);
      Pen penStyleBrighnessBorder = new Pen(Color.White);
      Pen penGrayBorder = new Pen(Color.Silver);
      Font fnt = new Font("Arial", 8.25F);

      try{
        LV.BeginUpdate();
        LV.Items.Clear();
        IML.Images.Clear();

        BLegend.Visible = false;
        RBReal.Enabled = false;
        RBInverted.Enabled = false;

        ///Fill ColumnHeader that contained the hour
        Graphics GB = Graphics.FromImage(PBLVHeader.Image);
        GB.Clear(Color.Silver);
        GB.DrawString(szDayHour, fnt, bBlack, 2, 1);

        int i, x, y;
        for (i = 0; i < 10; i++){   //hstart to hstart+10
          x = hstart + i;
          // For example, i = 6 gives 25, which is shown as 01.
          if (x > 23){   //Next day
            x = x - 24;
          }

          // Header columns sit 2 px right of the row columns, which have no +2; for i = 0, hour 19
          // spans x 52 to 69.
          y = wFirstCol + i * wCol + 2;
          GB.DrawString(x.ToString("00"), fnt, bBlack, y + 3, 1);
          GB.DrawLine(penHour, y, 0, y, 16);
          GB.DrawLine(penHour, y + wCol, 0, y + wCol, 16);
        }//for
        GB.Dispose();
        PBLVHeader.Refresh();

        //Fill items
        Calc calc = new Calc();
        PB.Value = 0;
        PB.Visible = true;
        
        //Die 28 Tage ab dem Neumond
        for (int d = 0; d < 28; d++){
          PB.Value = d;

          DateTime R1 = StartDate.AddDays(d);
          DateTime R2 = R1.AddDays(1);

          // Skipped days get neither an item nor an image, so item and image counts stay equal.
          if (calc.current_phase(R1) < 0.2) continue;

          ListViewItem LVI = new ListViewItem("");
          Bitmap Bm = new Bitmap(IML.ImageSize.Width, IML.ImageSize.Height);
          GB = Graphics.FromImage(Bm);
          GB.Clear(Color.White);

          //Markiere Samstag/Sonntag
          switch(R1.DayOfWeek){
            case DayOfWeek.Saturday:
              using (Brush bDay = new SolidBrush(Color.Gainsboro)) GB.FillRectangle(bDay, 0, 0, wFirstCol, Bm.Height);
              break;
            case DayOfWeek.Sunday:
              using (Brush bDay = new SolidBrush(Color.Orange)) GB.FillRectangle(bDay, 0, 0, wFirstCol, Bm.Height);
              break;
            default:
              break;
          }

          //Mondphase
          int xsymbol = 34;
          GB.FillEllipse(bWhite, xsymbol, 2, 12, 12);
          moon.Angle = calc.moon_phase_angle(R1);
          moon.Draw(GB, xsymbol+6, 8, 6, Color.DimGray);
          GB.DrawEllipse(penHour, xsymbol, 2, 12, 12);

          //Datum
          string szDatum = R1.Day.ToString() + "./" + R2.Day.ToString() + ".";
          // Single-digit days print as "5./6.", while from day 10 on the dots are dropped, as in
          // "12/13". The text is right-aligned to x = 30 so it ends before the moon symbol at 34.
          if (R1.Day > 9){
            szDatum = R1.Day.ToString() + "/" + R2.Day.ToString();
          }
          Sz = GB.MeasureString(szDatum, fnt);
          GB.DrawString(szDatum, fnt, bBlack, 30-(int)Sz.Width, 1);

          int roty;
          if (!Inverted){
            // Shifts the sky picture up by a different offset per day; d = 6 gives 102 % 90 = 12
            // px.
            roty = (d*17) % 90;
            GB.DrawImage(PBSkyBlack.Image, wFirstCol, -roty);
          }

          for (i = 0; i < 10; i++){    //hstart to hstart+10
            int h = hstart + i;        //Stunde
            int x1 = wFirstCol + i * wCol;
            // Samples the middle of each hour; h of 24 or more rolls into the next day, and tz.UTC
            // converts the time before the sun and moon calculations.
            DateTime R3 = R1.Date.AddHours(h + 0.5);
            DateTime R4 = tz.UTC(R3);

            if (Inverted){
              //Wenn hell, nichts machen
              int iAlt = (int)Math.Round(calc.HSonne(Loc, R4));
              // Only hours whose rounded sun altitude is below Calc.TwyLightAngle are shaded; the
              // other hours stay white.
              if (iAlt < Calc.TwyLightAngle){
                moon.Calc(Loc, R4);
                int iBri = (int)(moon.Helligkeit * 100.0);
                if (iBri > 5){
                  int iStufe = Colors.MHStufe(iBri);
                  if (iStufe > 0){
                    Color c1 = Color.FromArgb(128, 64, 0);
                    Color r = Colors.InterColor(Color.White, c1, iStufe, 7);
                    using (Brush bStufe = new SolidBrush(r)) GB.FillRectangle(bStufe, x1, 0, wCol, Bm.Height);

                    // The cell shows brightness in tenths, with the text colour picked for
                    // contrast. For example, 63 percent rounds to 6 and is drawn gray; above 6 is
                    // white and 4 or less is black.
                    int imond = (int)Math.Round(iBri/10.0);
                    if (imond > 6){
                      GB.DrawString(imond.ToString(), fnt, bWhite, x1+6, 1);
                    }else if (imond > 4){
                      GB.DrawString(imond.ToString(), fnt, bGray, x1+6, 1);
                    }else{
                      GB.DrawString(imond.ToString(), fnt, bBlack, x1+6, 1);
                    }
                    GB.DrawLine(penGrayBorder, x1, 0, x1, 16);
                    GB.DrawLine(penGrayBorder, x1+wCol, 0, x1+wCol, 16);
                  }//Wenn Stufe <> 0
                }//Wenn > 5 % Hell
              }//Wenn Sonne nicht hell
            }else{//normal
              Color cSky = calc.SkyColor(FLoc, R4);
              // Black and aqua are left unfilled, so the sky picture drawn earlier shows through.
              if ((cSky != Color.Black) && (cSky != Color.Aqua)){
                using (Brush bSky = new SolidBrush(cSky)) GB.FillRectangle(bSky, x1, 0, wCol, Bm.Height);
              }
            }//if (Inverted)


            //Change day
            if (h == 24){
              // Marks midnight at the sixth column (i = 5, x1 = 135) with a white and a black line
              // side by side.
              GB.DrawLine(penStyleBrighnessBorder, x1, 0, x1, 16);
              GB.DrawLine(penHour, x1+1, 0, x1+1, 16);
            }
          }//for (i)

          GB.Dispose();

          IML.Images.Add(Bm);
          // The bitmap was just appended, so its index is the last one.
          LVI.ImageIndex = IML.Images.Count - 1;
          LV.Items.Add(LVI);
        }//for(day)


      }finally{
        LV.EndUpdate();
        PB.Visible = false;
        BLegend.Visible = true;
        RBReal.Enabled = true;
        RBInverted.Enabled = true;
        bWhite.Dispose(); bGray.Dispose(); bBlack.Dispose();
        penHour.Dispose(); penStyleBrighnessBorder.Dispose(); penGrayBorder.Dispose(); fnt.Dispose();
      }

    }//UpdateLV

    private void FMH_Load(object sender, System.EventArgs e){
      this.Refresh();
      // Setting RBReal.Checked can fire RBReal_CheckedChanged; the flag stops that from running
      // UpdateLV before the explicit call below.
      FLoading = true;
      RBReal.Checked = Cfg.MoonBrightnessReal;
      UpdateLV();
      FLoading = false;
    }

    private void RBReal_CheckedChanged(object sender, System.EventArgs e){
      // The legend belongs to the inverted brightness view, so it is enabled only while the
      // realistic view is off; this line runs even during loading.
      BLegend.Enabled = !RBReal.Checked;
      if (FLoading) return;  //Ignore when loading form
      UpdateLV();
    }

    private void FMH_Closed(object sender, System.EventArgs e){
      // Saves the view choice that FMH_Load restores next time.
      Cfg.MoonBrightnessReal = RBReal.Checked;
    }

    private void BLegend_Click(object sender, System.EventArgs e){
      // Fills the legend dialog with seven localized lines, FMH.szLegend0 to FMH.szLegend6, shows
      // it modally and disposes it afterwards.
      FLegend F = new FLegend();

      F.Title = LocRM.GetString("FMH.szLegendTitle");
      F.ClearInfo();
      F.Header = LocRM.GetString("FMH.szLegendHeader");
      for (int i = 0; i < 7; i++){
          F.AddInfo(LocRM.GetString("FMH.szLegend"+i.ToString()));
      }
      F.ShowDialog();
      F.Dispose();
    }

  }
}
