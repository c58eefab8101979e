/*
 * Loads and saves XML-serialized objects of type T in the persistent data folder, and reads XML
 * from streaming assets. A missing file gives null rather than an exception, and results come back
 * as object, so callers cast them to T.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;


public class FileHelper
{
    public static object loadFileToXML <T>(string filePath) where T : class, new()  {
        // filePath is relative and joined with '/' to persistentDataPath.
        if (File.Exists(Application.persistentDataPath + "/" + filePath))
        {
            var serializer = new XmlSerializer(typeof(T));
            using var stream = new FileStream(Application.persistentDataPath +  "/" + filePath, FileMode.Open);
            // The 'as T' cast gives null if the data is not a T.
            var result = serializer.Deserialize(stream) as T;
            stream.Close();

            return result;    
        }
        else
        {
            return null;
        }
    }

    public static void saveXMLToFile <T>(string filePath, object dataObject) where T : class, new(){
        var serializer = new XmlSerializer(typeof(T));
        // FileMode.Create overwrites any existing file.
        var stream = new FileStream(Application.persistentDataPath + "/" + filePath, FileMode.Create);
        serializer.Serialize(stream, dataObject);
        stream.Close();
    }

    public static object GetStreamingAsset<T>(string sAFilePath) where T : class, new()
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, sAFilePath);
        if (!File.Exists(filePath))
        {
            // Only logs; the branches below decide what is returned.
            GARRANEXDebug.LogError("No file at path");
        }

        // On Android, streaming assets sit inside the package and File cannot read them, so
        // BetterStreamingAssets opens them by relative path; Windows players take the same route
        // here.
        if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            var relPath = sAFilePath;
            if (!BetterStreamingAssets.FileExists(relPath))
            {
                GARRANEXDebug.LogErrorFormat("Streaming asset not found: {0}", relPath);
                return null;
            }

            using (var stream = BetterStreamingAssets.OpenRead(relPath))
            {
                var serializer = new XmlSerializer(typeof(T));
                return serializer.Deserialize(stream) as T;
            }
        }
        else if (!File.Exists(filePath))
        {
            return null;
        }
        else
        {
            var serializer = new XmlSerializer(typeof(T));
            using var stream = new FileStream(filePath, FileMode.Open);
            var result = serializer.Deserialize(stream) as T;
            stream.Close();
            return result;
        }
    }
}
