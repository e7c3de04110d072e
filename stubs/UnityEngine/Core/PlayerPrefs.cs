/* Stand-in for Unity's PlayerPrefs: ints and strings by key, kept in a text file (one "type<TAB>key<TAB>value" line
 * each, backslash-escaped). The file is the environment variable UNITY_PLAYERPREFS_PATH, else playerprefs.txt in a
 * "UnityStandIn" folder of the user's local application data; it is written by Save and when the program exits. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static string loadedPath;
        private static bool dirty;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Save();
        }

        private static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH");
                if (!string.IsNullOrEmpty(path))
                    return path;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                    "UnityStandIn", "playerprefs.txt");
            }
        }

        /// <summary>Loads the file when first used, or again when UNITY_PLAYERPREFS_PATH names another one.</summary>
        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (path == loadedPath)
                    return values;
                // When UNITY_PLAYERPREFS_PATH changes, the dictionary is cleared before the new
                // file is read. Values set since the last Save are lost and are never written to
                // the old file, unlike Unity, where they stay in memory until written.
                values.Clear();
                dirty = false;
                loadedPath = path;
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3)
                            continue;
                        string key = Unescape(parts[1]), text = Unescape(parts[2]);
                        if (parts[0] == "i" && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                            values[key] = i;
                        else if (parts[0] == "s")
                            values[key] = text;
                    }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => Values.TryGetValue(key, out object v) && v is int i ? i : 0;

        public static string GetString(string key) => Values.TryGetValue(key, out object v) && v is string s ? s : "";

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                dirty = true;
        }

        public static void Save()
        {
            if (!dirty || loadedPath == null)
                return;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in values)
            {
                string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(pair.Value is int ? "i" : "s").Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            string directory = Path.GetDirectoryName(loadedPath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(loadedPath, sb.ToString(), Encoding.UTF8);
            dirty = false;
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            dirty = true;
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char next = s[++i];
                    sb.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
