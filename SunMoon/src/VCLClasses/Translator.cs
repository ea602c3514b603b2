using System.Resources;

namespace VCLClasses
{
	/// <summary>
	/// Gives the program's texts by key from its string resources ("Dialogs", "Register").
	/// </summary>
	public class Translator
	{
		private ResourceManager rm;

		public Translator(string name)
		{
			rm = new ResourceManager("VCLClasses." + name, typeof(Translator).Assembly);
		}

		public string GetString(string key)
		{
			return rm.GetString(key);
		}
	}
}
