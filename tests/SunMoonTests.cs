using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Astro;
using InTheHand.Data.Adoce;
using SunMoon;
using VCLClasses;
using Xunit;

namespace Tests
{
	// The program as a user meets it: the start, the dialogs and each view as the main menu opens it.
	public class SunMoonTests : IDisposable
	{
		private static readonly string Dir = Path.GetDirectoryName(typeof(FMain).Assembly.Location);
		private FMain main = new FMain();

		public SunMoonTests()
		{
			// Weeks start on Sunday, as the views' week rows below expect.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		// Disposed, so that no finalizer of a form runs at the runner's exit.
		public void Dispose()
		{
			main.Dispose();
		}

		private static T Get<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private static void Click(object form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}

		private static void Menu(FMain main, string item, string handler = null)
		{
			typeof(FMain).GetMethod((handler ?? item) + "_Click", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(main, new object[] { Get<MenuItem>(main, item), EventArgs.Empty });
		}

		// Runs body; each modal form that opens meanwhile is handed to the next step. A failing step
		// closes every form still open, so that body returns, and is thrown afterwards.
		private static void WithDialogs(Action body, params Action<Form>[] steps)
		{
			int next = 0;
			Form last = null;
			Exception error = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Modal);
				if (f == null || f == last) return;
				last = f;
				if (error != null || next == steps.Length) { f.Close(); return; }
				// Posted, not run in the tick: Mono ticks no timer while its own tick runs, and a
				// step may open the next dialog.
				Action<Form> step = steps[next++];
				f.BeginInvoke((MethodInvoker)delegate {
					try { step(f); }
					catch (Exception ex) { error = ex; f.Close(); }
				});
			};
			timer.Start();
			try { body(); } finally { timer.Stop(); }
			if (error != null) throw error;
			Assert.Equal(steps.Length, next);
		}

		// A user database with the given town chosen and first started daysAgo.
		private static void User(string land, string ort, int daysAgo)
		{
			File.Delete(Path.Combine(Dir, "User.cdb"));
			AdoceConnection cn = new AdoceConnection();
			cn.Open(Path.Combine(Dir, "User.cdb"));
			cn.Execute(File.ReadAllText(Path.Combine(Dir, "User.sql")));
			Recordset rs = new Recordset();
			rs.Open("config", cn, LockType.Optimistic, CommandType.TableDirect);
			rs.Fields["land"].Value = land;
			rs.Fields["ort"].Value = ort;
			rs.Fields["firststart"].Value = DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd");
			rs.Update();
			cn.Close();
		}

		// The main form started for Berlin, the Register screen cancelled within the trial.
		private void Berlin(DateTime date)
		{
			User("DE", "Berlin", 0);
			WithDialogs(() => Assert.True(main.Start()), reg => Click(reg, "BCancel"));
			Get<DateTimePicker>(main, "DTDate").Value = date;
		}

		[Fact]
		public void NewUserChoosesTownThenSeesItsClock()
		{
			foreach (string f in new[] { "Geo.cdb", "User.cdb" }) File.Delete(Path.Combine(Dir, f));
			bool started = false;
			WithDialogs(() => started = main.Start(),
				hint => { Assert.IsType<FHint>(hint); Click(hint, "BOK"); },
				loc => {
					ComboBox continent = Get<ComboBox>(loc, "CBContinent"), land = Get<ComboBox>(loc, "CBLand"), ort = Get<ComboBox>(loc, "CBOrt");
					continent.SelectedItem = "Europe";
					Assert.Equal(new[] { "Europe", "France", "Lyon" }, new[] { continent.Text, land.Text, ort.Text });
					land.SelectedItem = "Germany";
					Assert.Equal("Berlin", ort.Text);
					// Back on Europe, the country last chosen there comes back, and its town.
					continent.SelectedItem = "Asia";
					Assert.Equal("India", land.Text);
					AdoceConnection geo = new AdoceConnection();
					geo.Open(Path.Combine(Dir, "Geo.cdb"));
					geo.Execute("INSERT INTO Laender VALUES ('LI', 'Liechtenstein', 1, '', '')");
					geo.Close();
					continent.SelectedItem = "Europe";
					Assert.Equal(new[] { "Germany", "Berlin" }, new[] { land.Text, ort.Text });
					// A country with no towns leaves the town empty.
					land.SelectedItem = "Liechtenstein";
					Assert.Equal("", ort.Text);
					land.SelectedItem = "Germany";
					Click(loc, "BOK");
				},
				reg => {
					Assert.Equal(new Coder().FullSerial(), Get<TextBox>(reg, "ESerial").Text);
					Assert.Equal("0 of 10 days", Get<Label>(reg, "LDays").Text);
					Click(reg, "BCancel");
				});
			Assert.True(started);
			Assert.Equal("Berlin", Get<Label>(main, "LLocationName").Text);
			Assert.Equal("GMT +01:00", Get<Label>(main, "LGMT").Text);
			DateTime local = DateTime.UtcNow.AddHours(main.tz.IsSummerTime(DateTime.UtcNow) ? 2 : 1);
			Assert.InRange((Get<Clock>(main, "clock").Time - local).TotalSeconds, -5, 5);
			Assert.True(main.tz.IsSummerTime(new DateTime(2021, 10, 30, 12, 0, 0)));
			Assert.Equal(new[] { "1", "DE", "Berlin" }, new[] { "continent", "land", "ort" }.Select(n => main.rsCfg.Fields[n].ToString()));
		}

		[Fact]
		public void ThreeWrongCodesEndWithNoAndASoundEach()
		{
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("WINCE_SOUND_LOG", log);
			FRegister reg = new FRegister();
			Coder coder = new Coder();
			reg.coder = coder;
			DialogResult result = DialogResult.None;
			using (reg) try {
				WithDialogs(() => result = reg.ShowDialog(),
					f => {
						Get<TextBox>(f, "EUser").Text = coder.FullAppName();
						Get<TextBox>(f, "EPWD").Text = "12345-67890";
						Click(f, "BOK");
						Assert.Equal("1. try", Get<Label>(f, "LTry").Text);
						Click(f, "BOK");
						Click(f, "BOK");
					},
					maxTries => maxTries.Close());
			} finally {
				Environment.SetEnvironmentVariable("WINCE_SOUND_LOG", null);
			}
			Assert.Equal(DialogResult.No, result);
			Assert.Equal(3, coder.Tries);
			string[] played = File.ReadAllLines(log);
			File.Delete(log);
			Assert.Equal(3, played.Length);
			Assert.Contains("Next.wav", played[0]);
			Assert.Contains("LetsNotDoThatAgain.wav", played[2]);
			Assert.False(coder.Registered());
		}

		[Fact]
		public void ClosingRegisterPastTheTrialEndsTheProgram()
		{
			User("DE", "Berlin", 11);
			bool started = true;
			WithDialogs(() => started = main.Start(), reg => {
				Assert.Equal("11 of 10 days", Get<Label>(reg, "LDays").Text);
				Click(reg, "BCancel");
			});
			Assert.False(started);
		}

		[Fact]
		public void MonthlyListShowsTheMonthsRisesAndSets()
		{
			Berlin(new DateTime(2024, 6, 15));
			WithDialogs(() => Menu(main, "miMList"),
				f => {
					ListView lv = Get<ListView>(f, "LV");
					Assert.Equal(30, lv.Items.Count);
					ListViewItem day21 = lv.Items[20];
					Assert.Equal(new[] { "04:43", "21:33", "21:55", "03:21" }, day21.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Take(4).Select(i => i.Text));
					// The moon rises late on the 24th and next after midnight: none on the 25th.
					Assert.Equal(new[] { "23:57", "--:--" }, new[] { lv.Items[23].SubItems[3].Text, lv.Items[24].SubItems[3].Text });
					Click(f, "BLegend");
					f.Close();
				},
				legend => { Assert.Equal(4, Get<ListView>(legend, "LV").Items.Count); legend.Close(); });
		}

		[Fact]
		public void MoonBrightnessDrawsBothModesAndKeepsTheChoice()
		{
			Berlin(new DateTime(2024, 1, 20));
			Calc calc = new Calc();
			DateTime newMoon = new DateTime(2024, 1, 11);
			Func<int, int> rowsBefore = day => Enumerable.Range(0, day).Count(d => calc.current_phase(newMoon.AddDays(d)) >= 0.2);
			int rows = rowsBefore(28);
			// Full moon night 25/26 January at 22:30, left of the cell's number: a brown level
			// inverted, moonlit grey realistic.
			Func<Form, Color> fullMoon22 = f => ((Bitmap)Get<ImageList>(f, "IML").Images[rowsBefore(14)]).GetPixel(50 + 3 * 17 + 3, 8);
			WithDialogs(() => Menu(main, "miMH"),
				f => {
					Assert.Equal("Jan/Feb 2024", Get<Label>(f, "LMonth").Text);
					Assert.Equal(rows, Get<ListView>(f, "LV").Items.Count);
					Color inverted = fullMoon22(f);
					Assert.True(inverted.R > inverted.G && inverted.G > inverted.B);
					Get<RadioButton>(f, "RBReal").Checked = true;
					Color real = fullMoon22(f);
					Assert.True(real.R == real.G && real.G == real.B && real.R > 0);
					f.Close();
				});
			Assert.True(main.Cfg.MoonBrightnessReal);
			WithDialogs(() => Menu(main, "miMH"), f => { Assert.True(Get<RadioButton>(f, "RBReal").Checked); f.Close(); });
		}

		[Fact]
		public void YearOverviewByWeekAndByDay()
		{
			Berlin(new DateTime(2024, 3, 1));
			WithDialogs(() => Menu(main, "miYearList"), f => { Assert.Equal(53, Get<ListView>(f, "LV").Items.Count); f.Close(); });
			WithDialogs(() => Menu(main, "miYearDays", "miYearList"), f => { Assert.Equal(34, Get<ListView>(f, "LV").Items.Count); f.Close(); });
			// Weeks by the four-day rule from Monday: 2021 begins in the 53rd week of 2020 and ends in
			// its own 52nd, so 53 rows reach 31 December.
			CultureInfo fourDay = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			fourDay.DateTimeFormat.CalendarWeekRule = CalendarWeekRule.FirstFourDayWeek;
			fourDay.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
			Thread.CurrentThread.CurrentCulture = fourDay;
			Get<DateTimePicker>(main, "DTDate").Value = new DateTime(2021, 3, 1);
			WithDialogs(() => Menu(main, "miYearList"), f => { Assert.Equal(53, Get<ListView>(f, "LV").Items.Count); f.Close(); });
		}

		[Fact]
		public void ZodiacShowsTheMonthsWeeksAndTheMoonsSign()
		{
			Berlin(new DateTime(2024, 1, 10));
			WithDialogs(() => Menu(main, "miZodiac"),
				f => {
					Assert.Equal("Jan 2024", Get<Label>(f, "LMonth").Text);
					Assert.Equal(5, Get<ListView>(f, "LV").Items.Count);
					// Rows start on Sunday 31 December; the 25th is row 3, column 4, in Leo's yellow.
					Bitmap week4 = (Bitmap)Get<ImageList>(f, "IML27").Images[3];
					Assert.Equal(Color.Yellow.ToArgb(), week4.GetPixel(4 * 31 + 2 + 15, 38).ToArgb());
					f.Close();
				});
		}
	}
}
