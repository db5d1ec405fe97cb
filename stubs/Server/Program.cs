// Part of the game server stand-in: the console entry point.
using System;
using System.IO;
using System.Threading;

internal static class Program
{
    static void Main()
    {
        new GameServer(Path.Combine(AppContext.BaseDirectory, "data")).Start(13327);
        Console.WriteLine("Server stand-in listening on 127.0.0.1:13327");
        Thread.Sleep(Timeout.Infinite);
    }
}
