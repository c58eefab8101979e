// Stand-in for the File Browser asset (Crosstales.FB): no dialog opens; a save dialog is answered at once
// with the path the host set beforehand, or else with the suggested file name in the data folder.
using System;
using System.IO;
using UnityEngine;

namespace Crosstales.FB
{
    public class FileBrowser
    {
        /// <summary>Set by the host: the path the visitor picks in the next save dialog (empty: cancelled; null: the suggested one).</summary>
        public static string SavePath { get; set; }
        public static FileBrowser Instance { get; } = new FileBrowser();

        static FileBrowser() { Engine.resetting += () => SavePath = null; }

        public void SaveFileAsync(Action<string> cb, string defaultName = "MySaveFile", params string[] extensions) =>
            cb?.Invoke(SavePath ?? Path.Combine(Application.persistentDataPath, defaultName + "." + extensions[0]));
    }
}
