// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept as JSON in <data>/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_Values = new Dictionary<string, string>();
        private static string s_File;

        internal static void Load(string dataDirectory)
        {
            s_File = Path.Combine(dataDirectory, "PlayerPrefs.json");
            s_Values = File.Exists(s_File)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(s_File)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return s_Values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            s_Values[key] = value;
            if (s_File is not null)
            {
                // The file is rewritten on every set; Unity waits for Save or quit.
                File.WriteAllText(s_File, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
            }
        }
    }
}
