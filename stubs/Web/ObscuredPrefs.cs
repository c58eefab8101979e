// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: keeps values in a plain JSON file under
// Application.persistentDataPath, written on every change, read back on first use after a start or Engine.Reset.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.Storage
{
    public static class ObscuredPrefs
    {
        static Dictionary<string, string> values;

        static ObscuredPrefs() => Engine.resetting += () => values = null;

        static string FilePath => Path.Combine(Application.persistentDataPath, "ObscuredPrefs.json");

        static Dictionary<string, string> Values => values ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        static void Set(string key, string value)
        {
            Values[key] = value;
            Write();
        }

        static void Write()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static bool GetBool(string key, bool defaultValue = false) => Values.TryGetValue(key, out var v) && bool.TryParse(v, out bool b) ? b : defaultValue;
        public static void SetBool(string key, bool value) => Set(key, value.ToString());
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Write();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Write();
        }
    }
}
