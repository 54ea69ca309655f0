/*
 * Looks up INI values by rescanning the whole file on each call: it tracks the current [section]
 * header line by line and returns the trimmed value of the first matching key. Section and key
 * names match case-insensitively.
 */
using System;
using System.IO;

namespace Ini
{
	public class IniFile
	{
		String path;

		public IniFile(String path)
		{
			this.path = path;
		}

		// Reads key in [section]; a missing file, section or key reads as an empty string.
		public String IniReadValue(String section, String key)
		{
			if (!File.Exists(path))
				return "";

			// Keys above any header have no section, so they never match a non-null section.
			String current = null;
			foreach (String raw in File.ReadAllLines(path))
			{
				String line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
					current = line.Substring(1, line.Length - 2).Trim();
				else if (line.Contains("=") && String.Equals(current, section, StringComparison.OrdinalIgnoreCase))
				{
					// Splits at the first '=', so "a=b=c" reads key "a" as "b=c".
					int equals = line.IndexOf('=');
					if (String.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
						return line.Substring(equals + 1).Trim();
				}
			}
			return "";
		}
	}
}
