// Stand-in for BetterStreamingAssets: reads files under Application.streamingAssetsPath.
using System.IO;
using UnityEngine;

public static class BetterStreamingAssets
{
    public static bool FileExists(string path) => File.Exists(Path.Combine(Application.streamingAssetsPath, path));
    public static Stream OpenRead(string path) => File.OpenRead(Path.Combine(Application.streamingAssetsPath, path));
}
