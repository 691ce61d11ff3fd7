// Stand-in for Unity's PlayerPrefs: key=value lines in one small file per program.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string _file;
		static readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		internal static void Open(string file)
		{
			_file = file;
			_values.Clear();
			if (!File.Exists(file)) return;
			foreach (var line in File.ReadAllLines(file))
			{
				int split = line.IndexOf('=');
				if (split > 0) _values[line.Substring(0, split)] = line.Substring(split + 1);
			}
		}

		public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var value) ? value : defaultValue;
		public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var value) && int.TryParse(value, out var number) ? number : defaultValue;
		/// <summary>
		/// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// PlayerPrefs.Save is called or the application quits.
		/// </summary>
		public static void SetString(string key, string value) { _values[key] = value; Save(); }
		public static void SetInt(string key, int value) => SetString(key, value.ToString());
		public static void DeleteAll() { _values.Clear(); Save(); }

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
			File.WriteAllLines(_file, _values.Select(kv => kv.Key + "=" + kv.Value));
		}
	}
}
