using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VCLClasses
{
	/// <summary>
	/// Registration of the program: the serial of this device, the code that belongs to it, and the
	/// code the user entered, kept in a file beside the program.
	/// </summary>
	public class Coder
	{
		/// <summary>
		/// Wrong codes entered in this run; FRegister counts them.
		/// </summary>
		public int Tries;
		private string FCodeFile = Path.Combine(Path.GetDirectoryName(typeof(Coder).Assembly.Location), "SunMoon.reg");

		public string FullAppName()
		{
			return "SunMoon";
		}

		/// <summary>
		/// The device's serial. Here it is derived from the machine's name, standing in for the
		/// device id of a Pocket PC.
		/// </summary>
		public string FullSerial()
		{
			string h = Hash(Environment.MachineName);
			return h.Substring(0, 4) + "-" + h.Substring(4, 4);
		}

		/// <summary>
		/// The code that belongs to FullAppName and FullSerial.
		/// </summary>
		public string RightPWD()
		{
			string h = Hash(FullAppName() + "|" + FullSerial());
			return h.Substring(0, 5) + "-" + h.Substring(5, 5);
		}

		/// <summary>
		/// Keeps the entered code where the next start finds it.
		/// </summary>
		public void Load(string code)
		{
			File.WriteAllText(FCodeFile, code);
		}

		public bool Registered()
		{
			return File.Exists(FCodeFile) && File.ReadAllText(FCodeFile) == RightPWD();
		}

		private static string Hash(string s)
		{
			using (SHA256 sha = SHA256.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "");
		}
	}
}
