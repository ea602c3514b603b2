using System.IO;

namespace VCLClasses
{
	/// <summary>
	/// Reads settings from name.ini beside the program: "[section]" lines, then "key=value" lines.
	/// </summary>
	public class TIniFile
	{
		private string FFileName;

		public TIniFile(string name)
		{
			FFileName = Path.Combine(Path.GetDirectoryName(typeof(TIniFile).Assembly.Location), name + ".ini");
		}

		/// <summary>
		/// Sections and keys are matched without regard to case; the default is returned where the
		/// file, the section or the key is missing.
		/// </summary>
		public string GetSetting(string section, string key, string defaultValue)
		{
			if (!File.Exists(FFileName)) return defaultValue;
			string current = "";
			foreach (string raw in File.ReadAllLines(FFileName))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
					current = line.Substring(1, line.Length - 2).Trim();
				else if (string.Compare(current, section, true) == 0 && line.IndexOf('=') > 0
					&& string.Compare(line.Substring(0, line.IndexOf('=')).Trim(), key, true) == 0)
					return line.Substring(line.IndexOf('=') + 1).Trim();
			}
			return defaultValue;
		}
	}
}
