namespace Astro
{
	using System;


	//############################################################
	// DST
	//############################################################
	public struct DSTRec
	{
	
		public enum TSearchDayOfWeek
		{dowFirst,dowLast};
		public TSearchDayOfWeek SearchDoW;
		public DayOfWeek  WT;
		public enum TBeforeAfter
		{dayBefore,dayAfter};
		public TBeforeAfter BeforeAfter;
		public int Monat,Tag; 
		public int validYear;
		public bool valid;

	}


	public class TDSTRule {
		private DSTRec FStart;
		private DSTRec FEnd;
		//commonly is the daylight saving time one hour 
		private double FDSTOffset ;
	
		public TDSTRule()
		{
			FDSTOffset = 1.0/24.0;
			//(* Standard-Regel EU: *)
			FStart.SearchDoW = DSTRec.TSearchDayOfWeek.dowLast;
			FStart.WT = DayOfWeek.Sunday;
			FStart.BeforeAfter = DSTRec.TBeforeAfter.dayBefore;
			FStart.Tag = 31;
			FStart.Monat = 3;
			FStart.valid = false;
			//
			FEnd.SearchDoW = DSTRec.TSearchDayOfWeek.dowLast;
			FEnd.WT = DayOfWeek.Sunday;
			FEnd.BeforeAfter = DSTRec.TBeforeAfter.dayBefore;
			FEnd.Tag = 31;
			FEnd.Monat = 10;
			FEnd.valid = false;
		}

		//Sommerzeit-Offset
		public double CommonDSTOffs
		{
			get
			{
				return FDSTOffset;
			}
		}

		//Gibt die aktuelle Datums-Zeit Differenz zurück
		//Returns the current daylight saving time offset
		public double CurrentDSTOffs(DateTime D){
	
			if (IsSummerTime(D)) {
				return FDSTOffset;
			} else {
				return 0;
			}
		}


		/// <summary>
		/// True, wenn Start- und Endregel gültig sind
		/// </summary>
		public bool Valid{
			get{ return (FStart.valid && FEnd.valid); }
		}
		/* ******************************************************************
		 * private Methoden
		 * ******************************************************************/
		private void SetRule(string value,ref DSTRec result){
			char c=' ';
			// Cleared first so that any early return leaves the rule invalid, and IsSummerTime
			// then returns false.
			result.valid=false;
			if (value == "") return;
			value=value.ToLower();
			string[] tmpS = value.Split(c);
			string S1 = tmpS[0];
			string S2 = tmpS[1];
			string S3 = tmpS[2];
			string tmp = tmpS[3];
			string S4 = "";
			string S5 = "";
			// The fourth word is day.month, so "31.03." splits into "31", "03" and an empty
			// trailing part; the first becomes Tag and the second Monat.
			string[] tmpIntS = tmp.Split('.');
			S5 = tmpIntS[0];
			S4 = tmpIntS[1];
			

			if (S1=="last") result.SearchDoW = DSTRec.TSearchDayOfWeek.dowLast;
			else if (S1=="first") result.SearchDoW = DSTRec.TSearchDayOfWeek.dowFirst;
			else return;
			if (S2=="so") result.WT = DayOfWeek.Sunday;
			else return;

			if (S3=="before") result.BeforeAfter = DSTRec.TBeforeAfter.dayBefore;
			else if (S3=="after") result.BeforeAfter = DSTRec.TBeforeAfter.dayAfter;
			else return;

			try{
					result.Tag = Convert.ToInt32(S5);
				}
				catch{return;}
	
		
				try {
					result.Monat = Convert.ToInt32(S4);
				}
				catch{return;}
	
			result.valid = true;

		}
		public string StartRule{
			set{ SetRule(value,ref FStart); }
		}
		public string EndRule{
			set{SetRule(value,ref FEnd); }
		}
		/// <summary>
		/// Check if Date is inside the day light saving time
		/// </summary>
		/// <param name="Dat">Date</param>
		public bool IsSummerTime(DateTime Dat)
		{
				bool result;
				if (!Valid) {return false;}
				if (Dat.Year<1996) {
					//'Tag der ersten SZ-Änderungen: 1996-03-31'
					return false;
				}
	
				try{	//General:
					// A day that does not exist in that month throws here, is caught, and gives
					// false.
					DateTime DTStart = new DateTime(Dat.Year,FStart.Monat,FStart.Tag);
					while (DTStart.DayOfWeek != FStart.WT) {
						if (FStart.BeforeAfter == DSTRec.TBeforeAfter.dayBefore) {
							DTStart=DTStart.AddDays(-1);
						} else {
							DTStart=DTStart.AddDays(1);
						}
					}
		
					// Example for 2024: 31.10. is a Thursday, so stepping back gives Sunday
					// 27.10.; 31.03. is already a Sunday and stays.
					DateTime DTEnd = new DateTime(Dat.Year,FEnd.Monat,FEnd.Tag);
					while (DTEnd.DayOfWeek != FEnd.WT)
						if (FEnd.BeforeAfter == DSTRec.TBeforeAfter.dayBefore) 
						{
							DTEnd=DTEnd.AddDays(-1);
						}
						else {
							DTEnd=DTEnd.AddDays(1);
						}
				
		
	
					// When the start date lies after the end date, summer time wraps the year end
					// and holds everywhere outside [end, start).
					if (DTStart.Ticks > DTEnd.Ticks) {
						if (Dat.Ticks >= DTEnd.Ticks && Dat.Ticks < DTStart.Ticks) {
							result = false;
						} else {
							result = true;
						}
					} else {
						// Start is inclusive and end exclusive, both at midnight of the found
						// Sunday, compared with the full time of Dat.
						result = (Dat.Ticks >= DTStart.Ticks && Dat.Ticks < DTEnd.Ticks);
					}
				}
				catch{ result = false; }
				return result;
		}



	}


	/// <summary>
	/// Zeitzone für zeitabhängige Berechnungen,
	/// damit werden Zeitpunkte von GMT nach lokaler Zeit und zurückgerechnet.
	/// </summary>
	public class TTimeZone
	{
		private TDSTRule FRule ;
		/// <summary>
		/// GMT-Offset (in Tagen, TDateTime), 
		/// nur üblich: (1/24/60/60)*N Sekunden, 
		/// (1/24/60)*N Minuten, 
		/// (1/24)*N Stunden, 
		/// (1)*N ganze Tage.
		/// </summary>
		private double FUTCOffset;
		public TDSTRule Rule{
			get{return  FRule;}
		}
		public double UTCOffset{
			get{ return FUTCOffset; }
			set{ FUTCOffset = value; }
		}
		//GMT-Zone (Name)
		private	string FName;
		private	string FDSTName;
	
			
		public TTimeZone(){
			FRule = new TDSTRule();
			// These parse to the constructor defaults and mark both rules valid.
			FRule.StartRule = "last so before 31.03.";
			FRule.EndRule = "last so before 31.10.";
			FUTCOffset = 0;
			FName="";
			FDSTName="";
		}
	
	
		public DateTime LocalTime(DateTime UTCDateTime){
			// Offsets are fractions of a day; with UTCOffset 1/24 in summer this adds two hours.
			// The summer test uses the UTC time.
			return UTCDateTime.AddDays(FUTCOffset + FRule.CurrentDSTOffs(UTCDateTime));
		}
		public double WholeTimeOffset(DateTime UTCDateTime){
			return FUTCOffset + FRule.CurrentDSTOffs(UTCDateTime);
		}
		public bool IsSummerTime(DateTime D){
			return FRule.IsSummerTime(D);
		}
		public DateTime UTC(DateTime LocalDateTime){
			// Here the summer test uses the local time.
			return LocalDateTime.AddDays(-FUTCOffset - FRule.CurrentDSTOffs(LocalDateTime));
		}
		public string GMTInfo(){
			// Only the time of day is formatted, so a whole day or more does not show; zero gives
			// "+".
			DateTime tmpD = new DateTime(0);
			tmpD = tmpD.AddDays(Math.Abs(FUTCOffset));
			if (Math.Sign(FUTCOffset) == -1)
				return "-" + tmpD.ToString("t");
			else
				return "+" + tmpD.ToString("t");
		}
	}
}
