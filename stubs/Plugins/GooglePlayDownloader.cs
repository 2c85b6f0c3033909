// Stand-in for GooglePlayDownloader, Google's expansion-file (OBB) plug-in for Unity: the stand-in
// device keeps its expansion files in Application.persistentDataPath + "/obb".
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static string GetExpansionFilePath()
    {
        string path = Application.persistentDataPath + "/obb";
        Directory.CreateDirectory(path);
        return path;
    }

    public static string GetMainOBBPathString(string expansionFilePath)
    {
        return expansionFilePath + "/main.obb";
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        string path = GetMainOBBPathString(expansionFilePath);
        return File.Exists(path) ? path : null;
    }

    public static void FetchOBB()
    {
        Debug.Log("GooglePlayDownloader.FetchOBB: Google Play's download is not there on this device");
    }
}
