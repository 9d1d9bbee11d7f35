// Stand-in for the third-party save store AdvancedPlayerPrefs: keys and values kept in memory, Flush writes them all to one file in Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace PreviewLabs {
	public static class AdvancedPlayerPrefs {
		private const string FileName = "AdvancedPlayerPrefs.dat";
		private static Dictionary<string, string> values;

		// Values as read on first use; the file is: entry count, then per entry the key and the value, each as length and UTF-16 units.
		private static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					string path = Path.Combine(Application.persistentDataPath, FileName);
					if (File.Exists(path)) {
						using (var reader = new BinaryReader(File.OpenRead(path))) {
							int count = reader.ReadInt32();
							for (int i = 0; i < count; i++) {
								string key = Read(reader);
								values[key] = Read(reader);
							}
						}
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key) {
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key) {
			Values.Remove(key);
		}

		public static void DeleteAll() {
			Values.Clear();
		}

		public static string GetString(string key, string defaultValue = "") {
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int value;
			return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static bool GetBool(string key, bool defaultValue = false) {
			bool value;
			return bool.TryParse(GetString(key, null), out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value) {
			Values[key] = value ?? string.Empty;
		}

		public static void SetInt(string key, int value) {
			Values[key] = value.ToString(CultureInfo.InvariantCulture);
		}

		public static void SetBool(string key, bool value) {
			Values[key] = value.ToString();
		}

		public static void Flush() {
			Directory.CreateDirectory(Application.persistentDataPath);
			using (var writer = new BinaryWriter(File.Create(Path.Combine(Application.persistentDataPath, FileName)))) {
				writer.Write(Values.Count);
				foreach (var pair in Values) {
					Write(writer, pair.Key);
					Write(writer, pair.Value);
				}
			}
		}

		private static void Write(BinaryWriter writer, string text) {
			writer.Write(text.Length);
			foreach (char c in text) {
				writer.Write((ushort)c);
			}
		}

		private static string Read(BinaryReader reader) {
			var chars = new char[reader.ReadInt32()];
			for (int i = 0; i < chars.Length; i++) {
				chars[i] = (char)reader.ReadUInt16();
			}
			return new string(chars);
		}
	}
}
