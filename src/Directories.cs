using UnityEngine;
using System.IO;
using UnityEngine.Networking;
public static class Directories
{
    /// <summary>
    /// Per-user writable folder; the cache, database, settings and asset paths below are built
    /// under it.
    /// </summary>
    public static string AppData = Application.persistentDataPath;
    public static string Facepack = Path.Combine(Application.streamingAssetsPath, "sprites_default");
    public static string Cache = Path.Combine(AppData, "cache");
    public static string BmapsPath = Path.Combine(AppData, "bmaps.txt");
    public static string DBPath = Path.Combine(AppData, "sqlite.db");
    public static string ClientSettingsPath = Path.Combine(AppData, "client_settings.txt");
    public static string AnimsPath = Path.Combine(AppData, "anims.txt");
    public static string SpellsPath = Path.Combine(AppData, "spells.txt");
    /// <summary>
    /// Built from the process working directory at class load, not from the Unity data folders.
    /// </summary>
    public static string UserGfx = Path.Combine(Path.GetFullPath("."), "gfx_user");
    public static string UIPath = Path.Combine(Path.GetFullPath("."), "ui");
    public static string IconPath = Path.Combine(UIPath, "icons");
    public static string MessagePath = Path.Combine(Application.streamingAssetsPath, "Messages");
    public static string AssetDB = Path.Combine(AppData, "asset_db");

    public static void LoadFile(string path, FileResult<string> text)
    {
        if(!path.StartsWith("file://"))
            path = "file://" + path;

        using (UnityWebRequest req = UnityWebRequest.Get(path))
        {
            req.SendWebRequest();
            while(!req.isDone);
            if(req.result == UnityWebRequest.Result.Success)
            {
                text.Populate(req.downloadHandler.text);
            }
            else
            {
                Debug.Log("Failed to fetch file: " + path);
            }
        }
    }

    public static void WriteFile(string path, string data)
    {
        // Creates any missing parent folders first, so WriteAllText does not throw on a path whose
        // folder does not exist yet.
        if(!Directory.Exists(Path.GetDirectoryName(path)))
            Directory.CreateDirectory(Path.GetDirectoryName(path));

        File.WriteAllText(path, data);
    }

    public static void LoadBinary(string path, FileResult<byte[]> data)
    {
        // A missing file returns at once without logging, leaving data.Data as it was.
        if (!File.Exists(path))
            return;

        if(!path.StartsWith("file://"))
            path = "file://" + path;

        using (UnityWebRequest req = UnityWebRequest.Get(path))
        {
            req.SendWebRequest();
            while(!req.isDone);
            if(req.result == UnityWebRequest.Result.Success)
            {
                data.Populate(req.downloadHandler.data);
            }
            else
            {
                Debug.Log("Failed to fetch file: " + path);
            }
        }
    }
}
/// <summary>
/// Passed into the loaders so they can hand back their result through Data, which keeps its default
/// until Populate runs.
/// </summary>
public class FileResult<T> {
    public T Data;
    public void Populate(T data){
        Data = data;
    }
}
