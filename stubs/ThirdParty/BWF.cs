// Stand-in for the Bad Word Filter asset (Crosstales.BWF): finds the words of a word list shipped with it
// (the embedded source "english"), whole words without regard to case, and replaces each letter with '*'.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.BWF.Model.Enum;
using UnityEngine;

namespace Crosstales.BWF
{
    public class BWFManager : MonoBehaviour
    {
        static BWFManager instance;
        static readonly Dictionary<string, Regex> sources = new Dictionary<string, Regex>();

        /// <summary>The manager, made on first use on an object kept across scenes.</summary>
        public static BWFManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("BWFManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<BWFManager>();
                }
                return instance;
            }
        }

        public string ReplaceAll(string text, ManagerMask mask = ManagerMask.BadWord, params string[] sources)
        {
            if (string.IsNullOrEmpty(text) || (mask & ManagerMask.BadWord) == 0) return text;
            foreach (var name in sources.Length == 0 ? new[] { "english" } : sources)
            {
                var words = Source(name);
                if (words != null) text = words.Replace(text, m => new string('*', m.Length));
            }
            return text;
        }

        static Regex Source(string name)
        {
            if (sources.TryGetValue(name, out var regex)) return regex;
            using (var stream = typeof(BWFManager).Assembly.GetManifestResourceStream("bwf." + name))
            {
                if (stream != null)
                {
                    var words = new StreamReader(stream).ReadToEnd().Split('\n').Select(w => w.Trim()).Where(w => w.Length > 0);
                    regex = new Regex(@"\b(" + string.Join("|", words.Select(Regex.Escape)) + @")\b", RegexOptions.IgnoreCase);
                }
            }
            return sources[name] = regex;
        }
    }
}

namespace Crosstales.BWF.Model.Enum
{
    [System.Flags]
    public enum ManagerMask { BadWord = 1 }
}
