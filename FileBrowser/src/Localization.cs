using System.Collections.Generic;
using System.IO;

namespace FileBrowser
{
	/// <summary>
	/// The texts of the chosen language. A key with no loaded text shows as itself.
	/// </summary>
	public static class Localization
	{
		private static Dictionary<string, string> texts = new Dictionary<string, string>();

		public static string Text(string key)
		{
			return texts.TryGetValue(key, out string text) ? text : key;
		}

		/// <summary>
		/// Switches to the language whose file, "key=text" lines, is named by the key in the folder;
		/// with no such file every key shows as itself.
		/// </summary>
		public static void Load(string language, string folder)
		{
			Dictionary<string, string> loaded = new Dictionary<string, string>();
			string file = Path.Combine(folder, language);
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					int equals = line.IndexOf('=');
					if (equals > 0)
					{
						loaded[line.Substring(0, equals)] = line.Substring(equals + 1);
					}
				}
			}
			texts = loaded;
		}
	}
}
