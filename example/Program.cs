// The start: does Unity's part for the client. It registers the two scenes, loads MainMenu and runs
// the frame loop; between frames it reads commands from standard input, one a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    // Usage: Example [DATA_FOLDER]; the client's writable data (persistentDataPath) goes there.
    public static int Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "data");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (true)
        {
            Commands.Frames(1);
            if (lines.TryTake(out string command) && !Commands.Run(command))
                return 0;
            if (lines.IsCompleted)
                return 0;
        }
    }

    // Sets the data folder, registers the scenes and loads MainMenu, as Unity does at launch.
    public static void Start(string data_folder)
    {
        Directory.CreateDirectory(data_folder);
        Engine.DataPath = Path.GetFullPath(data_folder);
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
    }
}
